namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// Picks the one summary figure shown for each measured channel.
    /// </summary>
    internal enum SummaryStatistic
    {
        Min,
        Max,
        Mean,
        Average,
        Total,
        TotalTimes
    }

    /* This is used for display formatting only. */
    public enum LayoutMode
    {
        Horizontal
      , Vertical
    }
}
