using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Qualefen.Infrastructure;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Models;
using Qualefen.Toolbox.ViewModels;
using Qualefen.UI.Controls;

namespace Qualefen.Toolbox.Controls
{
    /// <summary>
    /// A list box for displaying time regions.
    /// </summary>
    public class TimeRegionsListBox : SelectableCollectionListBox<TimeRegionViewModel>
    {
        public static readonly DependencyProperty TimeRegionsModelProperty = DependencyProperty.Register("TimeRegionsModel", typeof(ITimeRegionsModel), typeof(TimeRegionsListBox), new PropertyMetadata(OnTimeRegionsModelChanged));

        public static readonly DependencyProperty MinimumItemWidthProperty = DependencyProperty.Register("MinimumItemWidth", typeof(double), typeof(TimeRegionsListBox), new PropertyMetadata(65.0));

        /// <summary>
        /// Kept so the handler can be detached from the old collection when the model is replaced.
        /// </summary>
        private ObservableCollection<ITimeRegion> m_modelTimeRegions;
        private bool m_timeRegionsUpdatePending;


        static TimeRegionsListBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeRegionsListBox), new FrameworkPropertyMetadata(typeof(TimeRegionsListBox)));
        }


        public TimeRegionsListBox()
        {
        }


        public ITimeRegionsModel TimeRegionsModel
        {
            get { return (ITimeRegionsModel)GetValue(TimeRegionsModelProperty); }
            set { SetValue(TimeRegionsModelProperty, value); }
        }


        private static void OnTimeRegionsModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listBox = d as TimeRegionsListBox;
            listBox.OnTimeRegionsModelChanged();
        }


        private void OnTimeRegionsModelChanged()
        {
            if (m_modelTimeRegions != null)
            {
                m_modelTimeRegions.CollectionChanged -= new NotifyCollectionChangedEventHandler(m_modelTimeRegions_CollectionChanged);
            }

            m_modelTimeRegions = (this.TimeRegionsModel != null) ? this.TimeRegionsModel.TimeRegions : null;

            if (m_modelTimeRegions != null)
            {
                m_modelTimeRegions.CollectionChanged += new NotifyCollectionChangedEventHandler(m_modelTimeRegions_CollectionChanged);
            }

            this.UpdateSelectableCollection();
        }


        /// <summary>
        /// The minimum width for each item in the list box.
        /// </summary>
        public double MinimumItemWidth
        {
            get { return (double)GetValue(MinimumItemWidthProperty); }
            set { SetValue(MinimumItemWidthProperty, value); }
        }


        /// <summary>
        /// Marking the event handled stops touch panning past the end from making the window
        /// bounce.
        /// </summary>
        protected override void OnManipulationBoundaryFeedback(ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
            base.OnManipulationBoundaryFeedback(e);
        }


        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            this.UpdateTimeRegionTargetSizes();
        }


        private void m_modelTimeRegions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateSelectableCollection();
        }


        /// <summary>
        /// Updates the view models in the selectable collection to wrap the model time regions.
        /// </summary>
        private void UpdateSelectableCollection()
        {
            // Coalesces bursts of collection changes into one rebuild on the next dispatcher pass;
            // the flag is cleared before the rebuild so changes made during it queue another.
            if (!m_timeRegionsUpdatePending)
            {
                m_timeRegionsUpdatePending = true;
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        m_timeRegionsUpdatePending = false;
                        this.OnUpdateSelectableCollection();
                    }));
            }
        }


        /// <summary>
        /// Called when the selectable collection is to be updated with new time region view models.
        /// </summary>
        protected virtual void OnUpdateSelectableCollection()
        {
            // A model cleared before the queued rebuild runs leaves no collection to show.
            if (this.m_modelTimeRegions == null)
            {
                this.SelectableCollection = null;
                return;
            }

            this.SelectableCollection = new TimeRegionViewModelCollection(this.m_modelTimeRegions.Select(region => new TimeRegionViewModel(region)), this.TimeRegionsModel);
            
            // Sizes depend on the new items, so they are recomputed straight after the collection
            // is replaced.
            this.UpdateTimeRegionTargetSizes();
        }


        private void UpdateTimeRegionTargetSizes()
        {
            if ((this.SelectableCollection != null) && (this.SelectableCollection.Items != null))
            {
                // Calculate the desired widths of all items in the collection.
                var timeRegionViewModels = this.SelectableCollection.Items;
                double minimumRegionWidth = this.MinimumItemWidth;

                // When the minimums alone overflow, proportional sizing cannot fit; e.g. 10
                // regions at 65 need 650, more than 600 available.
                if (timeRegionViewModels.Count() * minimumRegionWidth > this.AvailableWidth)
                {
                    // Simple approach if we have more regions than we can fix exactly to the available width - just set 
                    // all widths to the minimum value and use a scroll viewer for navigation across the display.
                    foreach (var regionVM in timeRegionViewModels)
                    {
                        regionVM.DesiredWidth = minimumRegionWidth;
                    }
                }
                else
                {
                    // A total of zero makes every proportion 0 rather than dividing by zero.
                    double totalRegionSeconds = timeRegionViewModels.Sum(regionVM => regionVM.TimeRegion.Duration.TotalSeconds);

                    // Normalise the time regions durations to proportions of the entire outing.
                    foreach (var regionVM in timeRegionViewModels)
                    {
                        regionVM.ProportionOfOuting = (totalRegionSeconds > 0) ? regionVM.TimeRegion.Duration.TotalSeconds / totalRegionSeconds : 0;
                    }

                    // After we've accommodated at least the minimum item width for each time region, we want to apportion the
                    // remaining width based on the remaining proportions, smallest proportion first. We do this by sorting the
                    // time region view models by their proportions.
                    double remainingOveralWidth = this.AvailableWidth;
                    double remainingOutingProportion = 1.0;

                    // Smallest first so regions raised to the minimum take their width out before
                    // larger regions share what remains. E.g. 400 wide, shares 0.05 and 0.95 with
                    // minimum 65: the first wants 20 and gets 65, then the second gets 0.95 / 0.95
                    // × 335 = 335.
                    foreach (var regionVM in timeRegionViewModels.OrderBy(region => region.ProportionOfOuting))
                    {
                        // Each region's share is scaled against the proportion not yet placed, so
                        // the widths add up to the available width.
                        double desiredWidth = (regionVM.ProportionOfOuting / remainingOutingProportion) * remainingOveralWidth;

                        // We always want at least the minimum item width for each region.
                        if (desiredWidth < minimumRegionWidth)
                        {
                            regionVM.DesiredWidth = minimumRegionWidth;
                            remainingOveralWidth -= minimumRegionWidth;
                            remainingOutingProportion -= regionVM.ProportionOfOuting;
                        }
                        else
                        {
                            regionVM.DesiredWidth = desiredWidth;
                            remainingOveralWidth -= desiredWidth;
                            remainingOutingProportion -= regionVM.ProportionOfOuting;
                        }
                    }
                }
            }
        }
    }
}
