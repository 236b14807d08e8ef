/*
 * Exposes segment view models as an observable list and hands range and default selection to the
 * map model, which holds the selection.
 */
using Qualefen.Infrastructure;
using Qualefen.Toolbox.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Qualefen.Toolbox.ViewModels
{
    public class MapSegmentViewModelCollection : ISelectableCollection<MapSegmentViewModel>
    {
        /// <summary>
        /// Receives both selection calls; this class keeps no selection state itself.
        /// </summary>
        IMapModel m_map;

        public MapSegmentViewModelCollection(IEnumerable<MapSegmentViewModel> segments, IMapModel map)
        {
            this.Items = new ObservableCollection<MapSegmentViewModel>(segments);
            this.m_map = map;
        }

        public ObservableCollection<MapSegmentViewModel> Items
        {
            get;
            private set;
        }

        public void SelectRange(MapSegmentViewModel from, MapSegmentViewModel to)
        {
            // Only the underlying segment models are passed, so the map resolves the range.
            m_map.SelectRange(from.MapSegment, to.MapSegment);
        }

        public void SelectDefault()
        {
            m_map.SelectDefault();
        }
    }
}
