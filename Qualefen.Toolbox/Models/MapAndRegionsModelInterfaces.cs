using Qualefen.Infrastructure;
using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox.Models
{
    /// <summary>
    /// The laps of the datum (reference) outing.
    /// </summary>
    public interface IDatumTimeRegionsModel : ITimeRegionsModel, ISelectableCollection<ITimeRegion>
    {
    }

    /// <summary>
    /// The map of the current lap.
    /// </summary>
    public interface ICurrentMapModel : IMapModel
    {
    }

    /// <summary>
    /// The map of the datum (reference) lap.
    /// </summary>
    public interface IDatumMapModel : IMapModel
    {
    }
}
