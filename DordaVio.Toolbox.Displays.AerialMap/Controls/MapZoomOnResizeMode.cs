namespace DordaVio.Toolbox.Displays.AerialMap.Controls
{
    /// <summary>
    /// Defines how the map zooms when it is resized.
    /// </summary>
    public enum MapZoomOnResizeMode
    {
        /// <summary>
        /// Stops the map from being zoomed when re-sized. The map size will not auto-scale.
        /// </summary>
        None = 0,
        /// <summary>
        /// The map will zoom out (to fit the map) when the user shrinks the map, and not zoom
        /// in when the user grows the map.
        /// </summary>
        ZoomOut = 1,
        /// <summary>
        /// The map will zoom in, or out, to fit the map when the user grows (or shrinks) the
        /// map.
        /// </summary>
        ZoomInAndOut = 2
    }
}
