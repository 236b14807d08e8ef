namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// Metric lap cut off options.
    /// </summary>
    [System.Obsolete]
    internal enum MetricLapCutOff
    {
        /// <summary>
        /// Include laps that are above average time.
        /// </summary>
        AboveAverage = -1,
        /// <summary>
        /// No cut off.
        /// </summary>
        None = 0,
        /// <summary>
        /// 20 seconds.
        /// </summary>
        Seconds20 = 20,
        /// <summary>
        /// 40 seconds.
        /// </summary>
        Seconds40 = 40,
        /// <summary>
        /// 60 seconds.
        /// </summary>
        Seconds60 = 60,
    }
}
