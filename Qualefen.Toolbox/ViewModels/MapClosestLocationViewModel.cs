/*
 * Wraps one map location model for binding; the location is fixed at construction.
 */
using Qualefen.Toolbox.Models;

namespace Qualefen.Toolbox.ViewModels
{
    public class MapClosestLocationViewModel
    {
        public MapClosestLocationViewModel(MapLocationModel location)
        {
            this.Location = location;
        }

        public MapLocationModel Location { get; private set; }
    }
}
