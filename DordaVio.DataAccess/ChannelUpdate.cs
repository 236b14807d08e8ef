namespace DordaVio.DataAccess
{
    /// <summary>
    /// Tells that new data of a channel arrived between StartTime and EndTime; the data itself is
    /// read from the reader, as for <see cref="EventChange"/>.
    /// </summary>
    public sealed class ChannelUpdate
    {
        public ChannelUpdate(string name, long startTime, long endTime)
        {
            Name = name;
            StartTime = startTime;
            EndTime = endTime;
        }

        public string Name { get; }

        public long StartTime { get; }

        public long EndTime { get; }
    }
}
