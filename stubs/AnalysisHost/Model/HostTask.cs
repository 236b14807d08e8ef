// Part of the stand-in for the native analysis host: a task and its data selections, with the
// cursor (a time from the start of each data selection), the datum and the active selection.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using DordaVio.DataAnalysis;

namespace AnalysisHost.Model
{
	/// <summary>
	/// A task of the analysis host stand-in.
	/// </summary>
	public sealed class HostTask : Task
	{
		private readonly HostADM m_adm;
		private readonly List<HostDataSelection> m_list = new List<HostDataSelection>();
		private readonly HostDataSelections m_dataSelections;
		private string m_name;
		private string m_description = string.Empty;
		private Color m_color;
		private HostDataSelection m_active;
		private int m_datumIndex = -1;
		private long m_cursor;
		private bool m_autoMove;
		private bool m_autoUpdate;
		private AutoUpdateAction m_autoUpdateAction = AutoUpdateAction.AddNew;
		private int m_autoUpdateTargetIndex;
		private string m_autoUpdateSearchLocation;
		private bool m_isComparisonTask;
		private DefaultTimeRegion m_defaultTimeRegion = DefaultTimeRegion.TaskOutingArc;

		internal HostTask(HostADM adm, string name, Color color)
		{
			m_adm = adm;
			m_name = name;
			m_color = color;
			m_dataSelections = new HostDataSelections(m_list);
		}

		public override ADM ADM { get { return m_adm; } }
		public override DataSelections DataSelections { get { return m_dataSelections; } }
		public override bool CanAddDataSelections { get { return true; } }
		public override int MaximumNumberOfDataSelections { get { return int.MaxValue; } }

		/// <summary>
		/// The stand-in does not sort its data selections: they stay in the order they were added.
		/// </summary>
		public override ReadOnlyCollection<int> SortOrder
		{
			get
			{
				int[] order = new int[m_list.Count];
				for (int i = 0; i < order.Length; i++)
				{
					order[i] = i;
				}
				return Array.AsReadOnly(order);
			}
		}

		public override string Name { get { return m_name; } set { HostADM.Change(ref m_name, value, OnNameChanged); } }
		public override string Description { get { return m_description; } set { HostADM.Change(ref m_description, value, OnDescriptionChanged); } }
		public override Color Color { get { return m_color; } set { HostADM.Change(ref m_color, value, OnColorChanged); } }
		public override long Cursor { get { return m_cursor; } set { HostADM.Change(ref m_cursor, value, OnCursorTimeChanged); } }
		public override bool AutoMove { get { return m_autoMove; } set { HostADM.Change(ref m_autoMove, value, OnAutoMoveChanged); } }
		public override bool AutoUpdate { get { return m_autoUpdate; } set { HostADM.Change(ref m_autoUpdate, value, OnAutoUpdateChanged); } }
		public override AutoUpdateAction AutoUpdateAction { get { return m_autoUpdateAction; } set { m_autoUpdateAction = value; } }
		public override int AutoUpdateTargetIndex { get { return m_autoUpdateTargetIndex; } set { m_autoUpdateTargetIndex = value; } }
		public override string AutoUpdateSearchLocation { get { return m_autoUpdateSearchLocation; } set { m_autoUpdateSearchLocation = value; } }
		public override bool IsComparisonTask { get { return m_isComparisonTask; } set { HostADM.Change(ref m_isComparisonTask, value, OnIsComparisonTaskChanged); } }
		public override DefaultTimeRegion DefaultTimeRegion { get { return m_defaultTimeRegion; } set { HostADM.Change(ref m_defaultTimeRegion, value, OnDefaultTimeRegionChanged); } }

		public override DataSelection ActiveDataSelection
		{
			get { return m_active; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				if (!m_list.Contains(value as HostDataSelection))
				{
					throw new ArgumentOutOfRangeException("value");
				}
				HostADM.Change(ref m_active, (HostDataSelection)value, OnActiveDataSelectionChanged);
			}
		}

		public override int DatumIndex
		{
			get { return m_datumIndex; }
			set
			{
				if (value < -1 || value >= m_list.Count)
				{
					throw new ArgumentOutOfRangeException("value");
				}
				HostADM.Change(ref m_datumIndex, value, OnDatumChanged);
			}
		}

		/// <summary>
		/// Adds an empty data selection; the first one becomes the datum and the active one.
		/// </summary>
		public override DataSelection AddDataSelection()
		{
			HostDataSelection dataSelection = new HostDataSelection(this, m_adm.Colors[m_list.Count % m_adm.Colors.Count]);
			m_list.Add(dataSelection);
			if (m_datumIndex < 0)
			{
				DatumIndex = m_list.Count - 1;
			}
			if (m_active == null)
			{
				ActiveDataSelection = dataSelection;
			}
			OnDataSelectionsChanged(EventArgs.Empty);
			return dataSelection;
		}

		/// <summary>
		/// Removes and ends a data selection; the datum and the active selection move to the first
		/// one left when they were the one removed.
		/// </summary>
		public override bool RemoveDataSelection(int nIndex)
		{
			if (nIndex < 0 || nIndex >= m_list.Count)
			{
				return false;
			}
			HostDataSelection removed = m_list[nIndex];
			m_list.RemoveAt(nIndex);
			if (nIndex < m_datumIndex || (nIndex == m_datumIndex && m_list.Count == 0))
			{
				HostADM.Change(ref m_datumIndex, m_datumIndex - 1, OnDatumChanged);
			}
			else if (nIndex == m_datumIndex)
			{
				HostADM.Change(ref m_datumIndex, 0, OnDatumChanged);
			}
			if (ReferenceEquals(removed, m_active))
			{
				HostADM.Change(ref m_active, m_list.Count > 0 ? m_list[0] : null, OnActiveDataSelectionChanged);
			}
			removed.Dispose();
			OnDataSelectionsChanged(EventArgs.Empty);
			return true;
		}

		#region Not part of the stand-in: no display, page or tool reaches these

		public override ZoomStack ZoomStack { get { throw new NotSupportedException(); } }
		public override PlaybackController PlaybackController { get { throw new NotSupportedException(); } }
		public override TimeRegionFinders RegionFinders { get { throw new NotSupportedException(); } }
		public override TaskExtensions Extensions { get { throw new NotSupportedException(); } }

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				OnTerminating(EventArgs.Empty);
				foreach (HostDataSelection dataSelection in m_list)
				{
					dataSelection.Dispose();
				}
				m_list.Clear();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// The data selections of a task.
	/// </summary>
	public sealed class HostDataSelections : DataSelections
	{
		private readonly List<HostDataSelection> m_list;

		internal HostDataSelections(List<HostDataSelection> list)
		{
			m_list = list;
		}

		public override int Count { get { return m_list.Count; } }
		public override DataSelection this[int index] { get { return m_list[index]; } }
	}
}
