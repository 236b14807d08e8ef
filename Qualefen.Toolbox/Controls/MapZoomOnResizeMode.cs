namespace Qualefen.Toolbox.Controls
{
    /// <summary>
    /// How a map resize should trigger its zoom behaviour.
    /// </summary>
    /// <remarks>
    /// When a map resizes, it is possible to do so in a way that leaves the map
    /// area unchanged. However, many maps have visible controls in them as an overlay,
    /// such as map direction, and shrinking a map can lead to those controls overflowing
    /// the edge of the map. In such cases, it may be better to trigger a zoom out
    /// of the map using the size change as a trigger.
    /// </remarks>
    public enum MapZoomOnResizeMode
    {
        /// <summary>
        /// Nothing happens on an explicit resize.
        /// </summary>
        None,
        /// <summary>
        /// The map should zoom out if its size reduces.
        /// </summary>
        ZoomOut,
        /// <summary>
        /// Whether the map grows or shrinks, it should zoom.
        /// </summary>
        ZoomInAndOut
    }
}
