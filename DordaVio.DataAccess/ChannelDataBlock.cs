namespace DordaVio.DataAccess
{
    /// <summary>
    /// One block of channel samples, returned as doubles whatever the stored data type. A periodic
    /// block puts sample i at StartTime + i * Interval.
    /// </summary>
    public sealed class ChannelDataBlock
    {
        public ChannelDataBlock(long startTime, long interval, bool periodic, bool continuous, double[] data)
        {
            StartTime = startTime;
            Interval = interval;
            Periodic = periodic;
            Continuous = continuous;
            Data = data;
        }

        public long StartTime { get; }

        public long Interval { get; }

        public bool Periodic { get; }

        public bool Continuous { get; }

        public double[] Data { get; }
    }
}
