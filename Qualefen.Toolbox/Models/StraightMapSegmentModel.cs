using Microsoft.Maps.MapControl.WPF;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.Models
{
    /// <summary>
    /// Straight map segment model class.
    /// </summary>
    public class StraightMapSegmentModel : MapSegmentModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StraightMapSegmentModel"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="locations">The locations.</param>
        public StraightMapSegmentModel(string name, LocationCollection locations)
            : base(null, MapSegmentType.Straight, name, locations)
        {
        }
    }
}
