using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.Models
{
    /// <summary>
    /// Describes map segment models that have specialised types.
    /// </summary>
    public interface IMapSegmentModel
    {
        /// <summary>
        /// The specialised type of the segment.
        /// </summary>
        MapSegmentType Type { get; }
    }
}
