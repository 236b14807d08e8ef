/*
 * Exposes the GPS circuit map's length, point list and validity flags to the data-analysis layer,
 * returning 0, null or false while no map is set. The map can be replaced at any time through
 * GPSCircuitMapSetEvent. DataChanged is raised on each replacement and on every points change of
 * the current map, so consumers know to re-read.
 */
using Qualefen.Toolbox.Events;
using Qualefen.Toolbox.Models;
using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.Generic;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox
{
	public class MapDataProvider : DataProvider
	{
		IEventAggregator m_eventAggregator;

		GPSCircuitMap m_map;

		public MapDataProvider(IEventAggregator eventAggregator)
			: this(null, eventAggregator)
		{
		}

		public MapDataProvider(GPSCircuitMap map, IEventAggregator eventAggregator)
		{
			m_eventAggregator = eventAggregator;
			// Subscribes before any map is known, so a map published later still reaches this
			// instance.
			eventAggregator.GetEvent<GPSCircuitMapSetEvent>().Subscribe(OnMapSet);
			m_map = map;
			if (m_map != null)
			{
				m_map.PointsChanged += m_map_PointsChanged;
			}
		}

		public double Length
		{
			get
			{
				return m_map == null
							? 0
							: m_map.Length;
			}
		}

		public List<MapPointModel> Points
		{
			get
			{
				// This is the map's own list, not a copy, and it is refilled in place on each
				// rebuild.
				return m_map == null
							? null
							: m_map.MapPointModels;
			}
		}

		public bool TrackMapValid
		{
			get
			{
				return m_map == null
							? false
							: m_map.TrackMapValid;
			}
		}

		public bool DatumMapValid
		{
			get
			{
				return m_map == null
							? false
							: m_map.DatumMapValid;
			}
		}

		private void OnMapSet(GPSCircuitMap map)
		{
			// Detaches from the old map before swapping, so only the current map can raise
			// DataChanged here.
			if (m_map != null)
			{
				m_map.PointsChanged -= m_map_PointsChanged;
			}

			m_map = map;
			// Raised even when the new map is null.
			OnDataChanged(DataChangedEventArgsHelper.GetDataChangedEventArgs(this));

		    if (m_map != null)
		    {
		        m_map.PointsChanged += m_map_PointsChanged;
		    }
		}

		void m_map_PointsChanged(object sender, EventArgs e)
		{
			OnDataChanged(DataChangedEventArgsHelper.GetDataChangedEventArgs(this));
		}

		/// <summary>
		/// The clone shares the map and the aggregator but makes its own subscriptions to both.
		/// </summary>
		public override object Clone()
		{
			MapDataProvider clone;

			if (m_map != null)
			{
				clone = new MapDataProvider(m_map, m_eventAggregator);
			}
			else
			{
				clone = new MapDataProvider(m_eventAggregator);
			}

			return clone;
		}

		public override DataState State
		{
			get { return DataState.Ready; }
		}

		protected override void OnTerminating(EventArgs e)
		{
			if (m_map != null)
			{
				m_map.PointsChanged -= m_map_PointsChanged;
				m_map = null;
			}

			base.OnTerminating(e);
		}
	}
}
