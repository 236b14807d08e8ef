/*
 * Wraps a TimeRegion with selection state, a fastest flag, a ranking-inclusion flag and a
 * formatted duration for display. When the region or the selection actually changes,
 * PropertyChanged is raised first and then the matching specific event. The fastest and ranking
 * flags are set only in the constructor and stay fixed after that. The duration is recomputed from
 * the region on every read.
 */
using System;
using System.ComponentModel;

using Qualefen.Infrastructure;
using Qualefen.Toolbox.Assets;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.UI;

using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.Models
{
    public class TimeRegionModel : ITimeRegion, ISelectable, INotifyPropertyChanged
    {
        public TimeRegionModel(TimeRegion region, bool isSelected = false, bool isFastest = false, bool includeInPerformanceRanking = true)
        {
            // Enforces the non-null region that the Region property documents.
            if (region == null)
                throw new ArgumentNullException(nameof(region));
            // Assigns the backing fields directly, so construction raises no change events.
            m_region = region;
            m_isSelected = isSelected;
            this.IsFastest = isFastest;
            this.IncludeInPerformanceRanking = includeInPerformanceRanking;
        }

        #region ITimeRegion Members

        /// <summary>
        /// The underlying <see cref="TimeRegion"/> to be decorated with <see cref="ISelectable"/> features.
        /// </summary>
        /// <value>This will never be null.</value>
        public TimeRegion Region
        {
            get
            {
                return m_region;
            }
            protected set
            {
                // Compares references, so assigning the same region instance raises nothing.
                if (value != m_region)
                {
                    m_region = value;
                    OnRegionChanged();
                }
            }
        }

        public event EventHandler RegionChanged;
        void OnRegionChanged()
        {
            // Listeners to PropertyChanged are notified before RegionChanged subscribers.
            this.RaisePropertyChanged(this, s_regionPropertyChangedEventArgs);
            if (this.RegionChanged != null)
                this.RegionChanged(this, EventArgs.Empty);
        }

        #endregion // ITimeRegion Members

        #region ISelectable Members

        public bool IsSelected
        {
            get
            {
                return m_isSelected;
            }
            set
            {
                // Setting an unchanged value is a no-op, so bindings do not see redundant
                // notifications.
                if (m_isSelected != value)
                {
                    m_isSelected = value;
                    OnIsSelectedChanged();
                }
            }
        }

        public event EventHandler IsSelectedChanged;
        void OnIsSelectedChanged()
        {
            this.RaisePropertyChanged(this, s_isSelectedPropertyChangedEventArgs);
            if (this.IsSelectedChanged != null)
                this.IsSelectedChanged(this, EventArgs.Empty);
        }

        #endregion // ISelectable Members

        #region Time properties

        public bool IsFastest
        {
            get;
            private set;
        }

        public Boolean IncludeInPerformanceRanking { get; private set; }

        public TimeSpan Duration
        {
            get
            {
                // Reads End minus Start as a tick count (100 ns per tick). For example, a
                // difference of 600,000,000 gives one minute, and an End before Start gives a
                // negative span.
                return new TimeSpan(this.Region.End - this.Region.Start);
            }
        }

        public string DurationString
        {
            get
            {
                var span = this.Duration;
                // Formats the duration as minutes and seconds, with the precision taken from
                // ToolboxAssets.
                String durationString = span.ToMinutesAndSecondsString((int)ToolboxAssets.TimeSecondsPrecision);
                // An appended asterisk marks the fastest region in the text shown to the user.
                if (IsFastest)
                    durationString += "*";
                return durationString;
            }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Does nothing when there are no subscribers. The sender parameter is ignored, and the
            // event is always raised with this instance as sender.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, e);
        }

        /// <summary>
        /// Shared across all instances, so raising a notification allocates no new event args.
        /// </summary>
        private static readonly PropertyChangedEventArgs s_isSelectedPropertyChangedEventArgs = new PropertyChangedEventArgs("IsSelected");
        private static readonly PropertyChangedEventArgs s_regionPropertyChangedEventArgs = new PropertyChangedEventArgs("Region");
        #endregion // INotifyPropertyChanged

        #region Data

        bool m_isSelected;
        TimeRegion m_region;

        #endregion // Data
    }
}
