/*
 * Time regions model built on the datum data selection; it adds nothing to TimeRegionsModel beyond
 * implementing IDatumTimeRegionsModel.
 */
using Qualefen.Toolbox.Infrastructure;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.Models
{
    public class DatumTimeRegionsModel : TimeRegionsModel, IDatumTimeRegionsModel
    {
        #region Constructors

        public DatumTimeRegionsModel(DataSelection datumDataSelection, IComparisonTaskSource taskSource)
            : base(datumDataSelection, taskSource)
        {
            
        }

        #endregion
    }
}
