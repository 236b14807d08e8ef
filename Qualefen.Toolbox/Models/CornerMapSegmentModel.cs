using Microsoft.Maps.MapControl.WPF;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.Models
{
    /// <summary>
    /// Corner map segment model class.
    /// </summary>
    public class CornerMapSegmentModel : MapSegmentModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CornerMapSegmentModel"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="locations">The locations.</param>
        public CornerMapSegmentModel(string name, LocationCollection locations)
            : base(null, MapSegmentType.Corner, name, locations)
        {
        }
    }
}
