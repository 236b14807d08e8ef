/*
 * Switches two templated list boxes between single and extended selection according to the state
 * of three bound models. Each dependency property's change callback routes to a hookup method.
 * That method detaches handlers from the model held in a private field, stores the new value
 * there, attaches handlers to it and recomputes the selection mode. Region, multi-select and
 * segment events from the models all lead back to the same recomputation. The list boxes are
 * located in OnApplyTemplate, and until both are found the recomputation does nothing, so models
 * set earlier take effect when OnApplyTemplate calls it.
 */
using System;
using System.Linq;
using Qualefen.Toolbox.Models;
using System.Windows;
using System.Windows.Controls;

namespace Qualefen.Toolbox.Controls
{
    [TemplatePart(Name = TimeRegionsNavigatorControl.PART_CurrentTimeRegionsListBox, Type = typeof(ListBox))]
    [TemplatePart(Name = TimeRegionsNavigatorControl.PART_DatumTimeRegionsListBox, Type = typeof(ListBox))]
    public class TimeRegionsNavigatorControl : Control
    {
        /// <summary>
        /// These names must match the part names in the control template; FindName looks the parts
        /// up by these exact strings.
        /// </summary>
        private const string PART_CurrentTimeRegionsListBox = "PART_CurrentTimeRegionsListBox";
        private const string PART_DatumTimeRegionsListBox = "PART_DatumTimeRegionsListBox";

        /// <summary>
        /// Null until OnApplyTemplate finds the part; UpdateSelectionMode checks both fields before
        /// touching either list box.
        /// </summary>
        private ListBox m_currentTimeRegionsListBox;
        private ListBox m_datumTimeRegionsListBox;

        /// <summary>
        /// Registers all three properties with null defaults and one change callback each. It then
        /// points the default style key at this type so the theme style declared for it is applied.
        /// </summary>
        static TimeRegionsNavigatorControl()
        {
            CurrentTimeRegionsProperty = DependencyProperty.Register("CurrentTimeRegions",
                                                                     typeof(ICurrentTimeRegionsModel),
                                                                     typeof(TimeRegionsNavigatorControl),
                                                                     new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnCurrentTimeRegionsChanged)));
            DatumTimeRegionsProperty = DependencyProperty.Register("DatumTimeRegions",
                                                                   typeof(IDatumTimeRegionsModel),
                                                                   typeof(TimeRegionsNavigatorControl),
                                                                   new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnDatumTimeRegionsChanged)));
            TrackMapModelProperty = DependencyProperty.Register("TrackMapModel",
                                                                typeof(ITrackMapModel),
                                                                typeof(TimeRegionsNavigatorControl),
                                                                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnTrackMapModelChanged)));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeRegionsNavigatorControl), 
                                                     new FrameworkPropertyMetadata(typeof(TimeRegionsNavigatorControl)));
        }

        public TimeRegionsNavigatorControl()
        {
            
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A missing part leaves the field null, which silently disables selection-mode
            // updates. A part of another type makes the direct cast throw InvalidCastException.
            m_currentTimeRegionsListBox = (ListBox)Template.FindName(PART_CurrentTimeRegionsListBox, 
                                                                     this);
            m_datumTimeRegionsListBox = (ListBox)Template.FindName(PART_DatumTimeRegionsListBox, 
                                                                   this);

            // Needed here because model changes that arrived before the template existed were
            // ignored while the list boxes were still null.
            UpdateSelectionMode();
        }

        #region CurrentTimeRegions

        public static readonly DependencyProperty CurrentTimeRegionsProperty;
        /// <summary>
        /// Last model hooked up, kept apart from the dependency property value so that handlers can
        /// be detached from it after the property has already changed.
        /// </summary>
        private ICurrentTimeRegionsModel m_currentTimeRegions;

        public ICurrentTimeRegionsModel CurrentTimeRegions
        {
            get { return GetValue(CurrentTimeRegionsProperty) as ICurrentTimeRegionsModel; }
            set { SetValue(CurrentTimeRegionsProperty, value); }
        }

        private static void OnCurrentTimeRegionsChanged(DependencyObject d,
                                                        DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so it recovers the instance and forwards to it; the event
            // args are unused because the hookup reads the current property value itself.
            var navigatorControl = ((TimeRegionsNavigatorControl)d);
            navigatorControl.OnCurrentTimeRegionsChanged();
        }

        private void OnCurrentTimeRegionsChanged()
        {
            HookupCurrentTimeRegion(ref m_currentTimeRegions, 
                                    CurrentTimeRegions);
        }

        #endregion

        #region DatumTimeRegions

        public static readonly DependencyProperty DatumTimeRegionsProperty;
        private IDatumTimeRegionsModel m_datumTimeRegions;

        public IDatumTimeRegionsModel DatumTimeRegions
        {
            get { return GetValue(DatumTimeRegionsProperty) as IDatumTimeRegionsModel; }
            set { SetValue(DatumTimeRegionsProperty, value); }
        }

        private static void OnDatumTimeRegionsChanged(DependencyObject d,
                                                      DependencyPropertyChangedEventArgs e)
        {
            var navigatorControl = ((TimeRegionsNavigatorControl)d);
            navigatorControl.OnDatumTimeRegionsChanged();
        }

        private void OnDatumTimeRegionsChanged()
        {
            HookupDatumTimeRegion(ref m_datumTimeRegions, 
                                  DatumTimeRegions);
        }

        #endregion

        #region TrackMapModel

        public static readonly DependencyProperty TrackMapModelProperty;
        private ITrackMapModel m_trackMapModel;

        public ITrackMapModel TrackMapModel
        {
            get { return GetValue(TrackMapModelProperty) as ITrackMapModel; }
            set { SetValue(TrackMapModelProperty, value); }
        }

        private static void OnTrackMapModelChanged(DependencyObject d,
                                                   DependencyPropertyChangedEventArgs e)
        {
            var navigatorControl = ((TimeRegionsNavigatorControl)d);
            navigatorControl.OnTrackMapModelChanged();
        }

        private void OnTrackMapModelChanged()
        {
            HookupTrackMapModel();
        }

        #endregion

        #region Record Hookup

        private void HookupCurrentTimeRegion(ref ICurrentTimeRegionsModel timeRegions,
                                             ICurrentTimeRegionsModel newTimeRegions)
        {
            if (timeRegions != null)
            {
                // Handlers come off the outgoing model first so it stops driving this control once
                // replaced.
                timeRegions.TimeRegionsChanged -= timeRegions_TimeRegionsChanged;
                timeRegions.AllowMultiSelectChanged -= timeRegions_AllowMultiSelectChanged;
            }

            timeRegions = newTimeRegions;
            
            if (timeRegions != null)
            {
                timeRegions.TimeRegionsChanged += timeRegions_TimeRegionsChanged;
                timeRegions.AllowMultiSelectChanged += timeRegions_AllowMultiSelectChanged;
            }

            UpdateSelectionMode();
        }

        private void HookupDatumTimeRegion(ref IDatumTimeRegionsModel timeRegions,
                                           IDatumTimeRegionsModel newTimeRegions)
        {
            if (timeRegions != null)
            {
                // Only the region-changed event is tracked for the datum model; multi-select is
                // read from the current model alone.
                timeRegions.TimeRegionsChanged -= timeRegions_TimeRegionsChanged;
            }

            timeRegions = newTimeRegions;

            if (timeRegions != null)
            {
                timeRegions.TimeRegionsChanged += timeRegions_TimeRegionsChanged;
            }

            UpdateSelectionMode();
        }

        /// <summary>
        /// Shared by both region models; the sender is ignored because the recomputation reads
        /// every hooked model anyway.
        /// </summary>
        private void timeRegions_TimeRegionsChanged(object sender,
                                                    EventArgs e)
        {
            UpdateSelectionMode();
        }

        private void timeRegions_AllowMultiSelectChanged(object sender,
                                                         EventArgs e)
        {
            UpdateSelectionMode();
        }

        private void UnhookTrackMapModel()
        {
            if (m_trackMapModel != null)
            {
                m_trackMapModel.SegmentsChanged -= m_trackMapModel_SegmentsChanged;
            }
        }

        private void HookupTrackMapModel()
        {
            // The field still references the old model at this point, which is what lets the
            // unhook detach from it before it is overwritten.
            UnhookTrackMapModel();

            m_trackMapModel = TrackMapModel;

            if (m_trackMapModel != null)
            {
                m_trackMapModel.SegmentsChanged += m_trackMapModel_SegmentsChanged;
            }

            UpdateSelectionMode();
        }

        #endregion

        #region Wiring

        void m_trackMapModel_SegmentsChanged(object sender,
                                             EventArgs e)
        {
            UpdateSelectionMode();
        }

        #endregion

        #region Update

        /// <summary>
        /// Single selection is forced when the track has any segments, or when multi-select is not
        /// allowed (including when no current model is set), or when both region lists already hold
        /// regions. Only otherwise are both boxes set to Extended. For example, with no segments,
        /// multi-select allowed, two current regions and an empty datum list, the result is
        /// Extended; adding one datum region flips both boxes to Single.
        /// </summary>
        private void UpdateSelectionMode()
        {
            if (m_currentTimeRegionsListBox != null &&
                m_datumTimeRegionsListBox != null)
            {
                // The tests short-circuit in order, so the region lists are not enumerated once an
                // earlier test is already true.
                if (HasPopulatedTrack(m_trackMapModel) ||
                    !HasMultiSelectAllowed(m_currentTimeRegions) ||
                    (HasPopulatedTimeRegions(m_currentTimeRegions) && 
                     HasPopulatedTimeRegions(m_datumTimeRegions)))
                {
                    m_currentTimeRegionsListBox.SelectionMode = SelectionMode.Single;
                    m_datumTimeRegionsListBox.SelectionMode = SelectionMode.Single;
                }
                else
                {
                    m_currentTimeRegionsListBox.SelectionMode = SelectionMode.Extended;
                    m_datumTimeRegionsListBox.SelectionMode = SelectionMode.Extended;
                }
            }
        }

        private static bool HasPopulatedTrack(ITrackMapModel trackModel)
        {
            // A null model counts as unpopulated, and Any stops at the first segment; a null
            // Segments collection on a set model would make Any throw.
            return trackModel != null && trackModel.Segments.Any();
        }

        private bool HasMultiSelectAllowed(ICurrentTimeRegionsModel timeRegionsModel)
        {
            // A null model yields false, which UpdateSelectionMode turns into single selection.
            return timeRegionsModel != null && timeRegionsModel.AllowMultiSelect;
        }

        private static bool HasPopulatedTimeRegions(ITimeRegionsModel timeRegionsModel)
        {
            // Takes the common interface so that the same emptiness test serves both the current
            // and the datum models.
            return timeRegionsModel != null && timeRegionsModel.TimeRegions.Any();
        }

        #endregion
    }
}
