namespace DordaVio
{
    /// <summary>
    /// Handles executing commands
    /// </summary>
    /// <returns>True if the command succeeds, false otherwise</returns>
    public delegate bool ExecuteCommandHandler();
}
