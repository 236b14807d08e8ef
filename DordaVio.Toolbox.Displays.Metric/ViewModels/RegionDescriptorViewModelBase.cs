namespace DordaVio.Toolbox.Displays.ViewModels
{
    /// <summary>
    /// The heading of one region column (or row) of a metrics table.
    /// </summary>
    public abstract class RegionDescriptorViewModelBase
    {
        protected RegionDescriptorViewModelBase(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// A lap, time region or segment: its name and, for laps, the lap performance text.
    /// </summary>
    public class TimeRegionDescriptorViewModel : RegionDescriptorViewModelBase
    {
        public TimeRegionDescriptorViewModel(string name)
            : this(name, null)
        {
        }

        public TimeRegionDescriptorViewModel(string name, string performance)
            : base(name)
        {
            Performance = performance;
        }

        public string Performance { get; }
    }

    /// <summary>
    /// A region between two events: the times of its start and end events.
    /// </summary>
    public class BetweenEventsRegionDescriptorViewModel : RegionDescriptorViewModelBase
    {
        public BetweenEventsRegionDescriptorViewModel(string start, string end)
            : base(start)
        {
            Start = start;
            End = end;
        }

        public string Start { get; }

        public string End { get; }
    }
}
