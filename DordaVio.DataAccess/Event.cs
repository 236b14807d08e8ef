namespace DordaVio.DataAccess
{
    /// <summary>
    /// One occurrence of an event, with the arguments of <see cref="IPdsDataWriter{T}.AddEvent"/>.
    /// </summary>
    public sealed class Event
    {
        public Event(string name, long time, string message, string sourceName, int priority, byte[] infoData, byte[] data)
        {
            Name = name;
            Time = time;
            Message = message;
            SourceName = sourceName;
            Priority = priority;
            InfoData = infoData;
            Data = data;
        }

        public string Name { get; }

        public long Time { get; }

        public string Message { get; }

        public string SourceName { get; }

        public int Priority { get; }

        public byte[] InfoData { get; }

        public byte[] Data { get; }
    }

    /// <summary>
    /// Describes an event name of a data set.
    /// </summary>
    public sealed class EventInfo
    {
        public EventInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
