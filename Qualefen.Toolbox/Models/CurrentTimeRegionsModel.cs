/*
 * Keeps a multi-select flag that is true only while the start/finish line extension reports an
 * open track. The constructor seeds the flag from the current track type and subscribes to
 * TrackTypeChanged, whose handler re-evaluates it through the setter. Dispose removes that
 * subscription.
 */
using Qualefen.Infrastructure;
using Qualefen.Toolbox.Infrastructure;
using System;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;

namespace Qualefen.Toolbox.Models
{
    public class CurrentTimeRegionsModel : TimeRegionsModel, ICurrentTimeRegionsModel
    {
        public CurrentTimeRegionsModel(DataSelection currentDataSelection, IComparisonTaskSource taskSource)
            : base(currentDataSelection, taskSource)
        {
            // Sets the field directly, so construction raises no change notifications.
            m_allowMultiSelect = TaskSource.StartFinishLineTaskExtension.TrackType == TrackType.Open;
            TaskSource.StartFinishLineTaskExtension.TrackTypeChanged += TaskSource_StartFinishLineTaskExtension_TrackTypeChanged;
        }
        #region public bool AllowMultiSelect

        bool m_allowMultiSelect;

        public bool AllowMultiSelect
        {
            get { return m_allowMultiSelect; }
            private set
            {
                // Notifications fire only on a real change, so repeated events with the same track
                // type stay silent.
                if (m_allowMultiSelect != value)
                {
                    m_allowMultiSelect = value;
                    OnAllowMultiSelectChanged();
                }
            }
        }

        public event EventHandler AllowMultiSelectChanged;

        protected virtual void OnAllowMultiSelectChanged()
        {
            RaisePropertyChanged(() => AllowMultiSelect);
            if (AllowMultiSelectChanged != null)
                AllowMultiSelectChanged(this, EventArgs.Empty);
        }

        #endregion
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (TaskSource != null)
                {
                    // Removing the handler stops the extension's event from referencing and
                    // calling this disposed model.
                    TaskSource.StartFinishLineTaskExtension.TrackTypeChanged -= TaskSource_StartFinishLineTaskExtension_TrackTypeChanged;
                }
            }
            base.Dispose(disposing);
        }

        private void TaskSource_StartFinishLineTaskExtension_TrackTypeChanged(object sender, EventArgs e)
        {
            // Going through the property setter raises notifications when the value changes.
            AllowMultiSelect = TaskSource.StartFinishLineTaskExtension.TrackType == TrackType.Open;
        }
    }
}
