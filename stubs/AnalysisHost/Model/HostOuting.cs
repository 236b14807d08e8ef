// Part of the stand-in for the native analysis host: outings loaded from the host's outing text
// file (see OutingFile.cs), their properties and lap markers, and the factory that opens them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using DordaVio.DataAnalysis;

namespace AnalysisHost.Model
{
	/// <summary>
	/// Opens outing text files.
	/// </summary>
	public sealed class HostOutingFactory : OutingFactory
	{
		/// <summary>
		/// The type of the outing text file.
		/// </summary>
		public static readonly OutingFileType TextOuting = new OutingFileType("txt", "Outing text file", new Guid("5d0b7a5e-4c1f-4a3e-9a61-0b8e2f6c9d14"));

		public override ReadOnlyCollection<OutingFileType> Types
		{
			get { return Array.AsReadOnly(new[] { TextOuting }); }
		}

		public override Outing GetOuting(string fileName)
		{
			return GetOuting(fileName, TextOuting.Guid, false);
		}

		public override Outing GetOuting(string fileName, bool replaceProperties)
		{
			return GetOuting(fileName, TextOuting.Guid, replaceProperties);
		}

		public override Outing GetOuting(string source, Guid type)
		{
			return GetOuting(source, type, false);
		}

		public override Outing GetOuting(string source, Guid type, bool replaceProperties)
		{
			if (type != TextOuting.Guid)
			{
				throw new ArgumentException("The analysis host stand-in opens outing text files only", "type");
			}
			return new HostOuting(Path.GetFullPath(source), replaceProperties);
		}
	}

	/// <summary>
	/// An outing read from an outing text file.
	/// </summary>
	public sealed class HostOuting : Outing
	{
		private static readonly ReadOnlyCollection<string> s_none = new ReadOnlyCollection<string>(new string[0]);
		private readonly string m_source;
		private readonly bool m_replaceProperties;
		private readonly HostOutingProperties m_properties = new HostOutingProperties();
		private readonly HostLapMarkers m_lapMarkers = new HostLapMarkers();
		private OutingFile m_file;
		private HostDataSelection m_dataSelection;

		internal HostOuting(string source, bool replaceProperties)
		{
			m_source = source;
			m_replaceProperties = replaceProperties;
			Read();
		}

		public override string Source { get { return m_source; } }
		public override Guid Type { get { return HostOutingFactory.TextOuting.Guid; } }
		public override string Caption { get { return Path.GetFileNameWithoutExtension(m_source); } }
		public override bool ReplaceProperties { get { return m_replaceProperties; } }
		public override OutingProperties Properties { get { return m_properties; } }
		public override LapMarkers LapMarkers { get { return m_lapMarkers; } }

		/// <summary>
		/// The text file has no status channels.
		/// </summary>
		public override StatusChannelDefinitions StatusChannelDefinitions { get { return null; } }

		/// <summary>
		/// The data selection showing the outing; an outing is in one data selection at a time.
		/// </summary>
		public override DataSelection DataSelection
		{
			get { return m_dataSelection; }
			set
			{
				if (value != null && !(value is HostDataSelection))
				{
					throw new ArgumentException("The data selection must be one of the analysis host stand-in", "value");
				}
				if (ReferenceEquals(value, m_dataSelection))
				{
					return;
				}
				HostDataSelection previous = m_dataSelection;
				m_dataSelection = (HostDataSelection)value;
				if (previous != null && ReferenceEquals(previous.Outing, this))
				{
					previous.Outing = null;
				}
				if (m_dataSelection != null)
				{
					m_dataSelection.Outing = this;
				}
			}
		}

		/// <summary>
		/// Reads the file again; the data selection showing the outing follows.
		/// </summary>
		public override void Refresh()
		{
			Read();
			OnInformationChanged(EventArgs.Empty);
			if (m_dataSelection != null)
			{
				m_dataSelection.UpdateFromOuting();
			}
		}

		private void Read()
		{
			m_file = OutingFile.Read(m_source);
			m_properties.Set(m_file.Properties);
			m_lapMarkers.Set(m_file.Laps, m_file.StartTime, m_file.EndTime);
		}

		internal IEnumerable<OutingChannel> Channels { get { return m_file.Channels; } }

		internal IList<string> EventNames { get { return m_file.EventNames; } }

		internal List<MathDataBlock> GetBlocks(QuantifiedName name)
		{
			OutingChannel channel = m_file.Channels.Find(c => c.Name == name);
			return channel == null ? null : channel.Blocks;
		}

		internal List<Event> GetEventList(string name)
		{
			List<Event> events;
			return m_file.Events.TryGetValue(name, out events) ? events : null;
		}

		/// <summary>
		/// The laps: from the outing start to the first marker, between markers, and from the last
		/// marker to the end.
		/// </summary>
		internal IEnumerable<TimeRegion> Laps()
		{
			List<long> bounds = new List<long> { m_file.StartTime };
			bounds.AddRange(m_file.Laps);
			bounds.Add(m_file.EndTime);
			for (int i = 1; i < bounds.Count; i++)
			{
				if (bounds[i] > bounds[i - 1])
				{
					yield return new TimeRegion(bounds[i - 1], bounds[i], "Lap " + i, false, i);
				}
			}
		}

		#region The text file holds no blobs and no constants

		protected override ReadOnlyCollection<string> BlobNames { get { return s_none; } }
		protected override ReadOnlyCollection<string> ConstantNames { get { return s_none; } }
		protected override Blob GetBlob(string key) { return null; }
		protected override Constant GetConstant(string key) { return null; }
		protected override bool ContainsBlob(string key) { return false; }
		protected override bool ContainsConstant(string key) { return false; }
		protected override DataState GetBlobState(string key) { return DataState.NoData; }
		protected override DataState GetConstantState(string key) { return DataState.NoData; }
		protected override DataAvailability GetBlobAvailability(string key) { return DataAvailability.NotAvailable; }
		protected override DataAvailability GetConstantAvailability(string key) { return DataAvailability.NotAvailable; }
		protected override Icon GetBlobIcon(string key) { return null; }
		protected override Icon GetConstantIcon(string key) { return null; }

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				OnTerminating(EventArgs.Empty);
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// The properties of an outing, or those of the outing a data selection shows.
	/// </summary>
	public sealed class HostOutingProperties : OutingProperties
	{
		private readonly Dictionary<StandardOutingProperty, object> m_values = new Dictionary<StandardOutingProperty, object>();

		public override int Count { get { return m_values.Count; } }
		public override ICollection<StandardOutingProperty> Keys { get { return m_values.Keys; } }
		public override ICollection<object> Values { get { return m_values.Values; } }
		public override bool ContainsKey(StandardOutingProperty key) { return m_values.ContainsKey(key); }
		public override bool TryGetValue(StandardOutingProperty key, out object value) { return m_values.TryGetValue(key, out value); }

		internal void Set(IDictionary<StandardOutingProperty, object> values)
		{
			m_values.Clear();
			foreach (KeyValuePair<StandardOutingProperty, object> pair in values)
			{
				m_values.Add(pair.Key, pair.Value);
			}
			OnPropertiesChanged(EventArgs.Empty);
		}
	}

	/// <summary>
	/// The lap markers of an outing; the text file's markers are beacon crossings, numbered from 1.
	/// </summary>
	public sealed class HostLapMarkers : LapMarkers
	{
		private readonly List<LapMarker> m_markers = new List<LapMarker>();
		private long m_start;
		private long m_end;

		public override int Count { get { return m_markers.Count; } }
		public override LapMarker this[int index] { get { return m_markers[index]; } }
		public override long OutingStartTime { get { return m_start; } }
		public override long OutingEndTime { get { return m_end; } }
		public override long ChannelDataStartTime { get { return m_start; } }
		public override long ChannelDataEndTime { get { return m_end; } }
		public override double ShiftedDistance { get { return 0; } }

		internal void Set(IList<long> times, long start, long end)
		{
			bool timesChanged = start != m_start || end != m_end;
			m_start = start;
			m_end = end;
			m_markers.Clear();
			for (int i = 0; i < times.Count; i++)
			{
				m_markers.Add(new LapMarker(times[i], LapMarkerType.Lap, LapBeaconType.Beacon, i + 1, (i + 1).ToString()));
			}
			OnMarkersChanged();
			if (timesChanged)
			{
				OnOutingTimesChanged(new TimesChangedEventArgs(new TimeRegion(start, end)));
				OnChannelDataTimesChanged(new TimesChangedEventArgs(new TimeRegion(start, end)));
			}
		}
	}
}
