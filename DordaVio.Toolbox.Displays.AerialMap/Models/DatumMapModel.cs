/*
 * Map model for the datum run's data selection that adds nothing to MapModel; the internal
 * constructor keeps its creation inside this assembly.
 */
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays.AerialMap.Models
{
    public class DatumMapModel : MapModel
    {
        #region Constructors
        internal DatumMapModel(DataSelection datumDataSelection, IDistanceMode distanceMode, MapModelSource mapModelSource, TrackMapSource trackMapSource)
            : base(datumDataSelection, distanceMode, mapModelSource, trackMapSource)
        {
        }
        #endregion
    }
}
