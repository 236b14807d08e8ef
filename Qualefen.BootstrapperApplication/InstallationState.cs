namespace Qualefen.BootstrapperApplication
{
    /// <summary>
    /// The states the Model moves through: detection, then the user's choice, then applying.
    /// </summary>
    public enum InstallationState
    {
        Initializing,
        DetectedAbsent,
        DetectedPresent,
        DetectedNewer,
        LaunchConditionsFailed,
        Applying,
        Applied,
        Failed,
        Canceled
    }
}
