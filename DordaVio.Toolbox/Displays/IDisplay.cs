namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// An interface that describes a single toolbox plot display.
    /// </summary>
    public interface IDisplay
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is display visible.
        /// </summary>
        /// <value><c>true</c> if this instance is display visible; otherwise, <c>false</c>.</value>
        bool IsDisplayVisible { get; set; }
    }
}
