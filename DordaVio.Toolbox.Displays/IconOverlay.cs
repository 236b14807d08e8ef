namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// The marks a configuration tree draws over an item's icon.
    /// </summary>
    public enum IconOverlay
    {
        None,
        Undefined,
        Cyclic,
        Partial,
        NotDisplayed,
        Overrridden
    }
}
