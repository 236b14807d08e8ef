namespace Qualefen.Toolbox.Infrastructure
{
    /// <summary>
    /// What the current lap is compared against.
    /// </summary>
    public enum ComparisonMode
    {
        SameLap,
    }
}
