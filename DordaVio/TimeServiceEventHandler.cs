namespace DordaVio
{
    /// <summary>
    /// Called by <see cref="TimeService"/> for a client whose interval has passed, with the system time in ticks.
    /// </summary>
    public delegate void TimeServiceEventHandler(long systemTime);

    /// <summary>
    /// Takes the local system time in ticks and returns it adjusted to the upstream time source.
    /// </summary>
    public delegate long SynchronizedTimeProvider(long localSystemTime);
}
