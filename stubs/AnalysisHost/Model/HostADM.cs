// Part of the stand-in for the native analysis host: the ADM (the root of tasks, property
// factories and host settings) held in memory. The host has no licence: its dongle is absent, so
// the licensing state is unlicensed and no feature is licensed.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using DordaVio;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration;
using DordaVio.Toolbox.Integration.Native;

namespace AnalysisHost.Model
{
	/// <summary>
	/// The ADM of the analysis host stand-in.
	/// </summary>
	public sealed class HostADM : ADM
	{
		private static MetricPropertyFactory s_metricProperties;
		private readonly List<Color> m_colors = new List<Color> { Color.Red, Color.Blue, Color.Green, Color.DarkOrange, Color.Purple, Color.Teal, Color.Brown, Color.Magenta };
		private readonly List<CaptionFormatField> m_captionFormat = new List<CaptionFormatField> { CaptionFormatField.Default };
		private readonly List<Favorite> m_favorites = new List<Favorite>();
		private readonly HostTasks m_tasks;
		private readonly ChannelPropertyFactoryClass m_channelStore;
		private readonly TbxChannelPropertyFactory m_channelProperties;
		private readonly HostEventPropertyFactory m_eventProperties;
		private readonly HostConstantFactory m_constants = new HostConstantFactory();
		private readonly HostCommonChannels m_commonChannels = new HostCommonChannels();
		private CircuitMap m_circuitMap;
		private TimeFormat m_timeFormat = TimeFormat.MinutesSeconds;
		private short m_timePrecision = 3;
		private Unit m_speedUnit = UnitsDatabase.Instance.DefaultUnit(Quantity.Velocity);
		private short m_speedPrecision = 1;
		private PerformanceFormat m_performanceFormat = PerformanceFormat.LapTime;
		private OutingSortField m_outingSortField = OutingSortField.EventDateTime;
		private SortOrder m_outingSortOrder = SortOrder.Ascending;
		private bool m_useDataSelectionNameInCaption;
		private DataSelectionNameInitialization m_dataSelectionNameInitialization = DataSelectionNameInitialization.Filename;
		private bool m_slowLapFilterEnabled;
		private SlowLapMode m_slowLapMode = SlowLapMode.Disabled;
		private long m_slowLapMaximumTime;
		private double m_slowLapAverageSpeed;
		private double m_slowLapSpeedProportion;
		private double m_slowLapTimeProportion;

		public HostADM()
		{
			m_tasks = new HostTasks(this);
			m_channelStore = new ChannelPropertyFactoryClass { Colors = m_colors };
			m_channelProperties = new TbxChannelPropertyFactory(m_channelStore);
			m_eventProperties = new HostEventPropertyFactory(m_colors);
			// As the native host's ADM does, the metric properties are the plug-in library's global
			// factory, made by name so this model needs no reference to it.
			if (s_metricProperties == null)
			{
				try
				{
					s_metricProperties = AppDomain.CurrentDomain.CreateInstanceAndUnwrap("DordaVio.Toolbox", "DordaVio.Toolbox.MetricPropertyFactory") as MetricPropertyFactory;
				}
				catch (System.IO.FileNotFoundException)
				{
				}
			}
		}

		public override Tasks Tasks { get { return m_tasks; } }
		public override ChannelPropertyFactory ChannelProperties { get { return m_channelProperties; } }
		public override EventPropertyFactory EventProperties { get { return m_eventProperties; } }
		public override MetricPropertyFactory MetricProperties { get { return s_metricProperties; } }
		public override ConstantFactory Constants { get { return m_constants; } }
		public override CommonChannels CommonChannels { get { return m_commonChannels; } }
		public override IList<CaptionFormatField> CaptionFormat { get { return m_captionFormat; } }

		/// <summary>
		/// The colour table: new data selections and new property sets take its colours in turn.
		/// </summary>
		public override IList<Color> Colors { get { return m_colors; } }

		public override IList<Favorite> Favorites { get { return m_favorites; } }

		public override CircuitMap CircuitMap
		{
			get { return m_circuitMap; }
			set { Change(ref m_circuitMap, value, OnCircuitMapChanged); }
		}

		public override TimeFormat TimeFormat { get { return m_timeFormat; } set { Change(ref m_timeFormat, value, OnTimeFormatChanged); } }
		public override short TimePrecision { get { return m_timePrecision; } set { Change(ref m_timePrecision, value, OnTimePrecisionChanged); } }
		public override Unit SpeedUnit { get { return m_speedUnit; } set { Change(ref m_speedUnit, value, OnSpeedUnitChanged); } }
		public override short SpeedPrecision { get { return m_speedPrecision; } set { Change(ref m_speedPrecision, value, OnSpeedPrecisionChanged); } }
		public override PerformanceFormat PerformanceFormat { get { return m_performanceFormat; } set { Change(ref m_performanceFormat, value, OnPerformanceFormatChanged); } }
		public override OutingSortField OutingSortField { get { return m_outingSortField; } set { Change(ref m_outingSortField, value, OnOutingSortFieldChanged); } }
		public override SortOrder OutingSortOrder { get { return m_outingSortOrder; } set { Change(ref m_outingSortOrder, value, OnOutingSortOrderChanged); } }
		public override bool UseDataSelectionNameInCaption { get { return m_useDataSelectionNameInCaption; } set { Change(ref m_useDataSelectionNameInCaption, value, OnUseDataSelectionNameInCaptionChanged); } }
		public override DataSelectionNameInitialization DataSelectionNameInitialization { get { return m_dataSelectionNameInitialization; } set { Change(ref m_dataSelectionNameInitialization, value, OnDataSelectionNameInitializationChanged); } }
		public override bool SlowLapFilterEnabled { get { return m_slowLapFilterEnabled; } set { Change(ref m_slowLapFilterEnabled, value, OnSlowLapFilterEnabledChanged); } }
		public override SlowLapMode SlowLapMode { get { return m_slowLapMode; } set { Change(ref m_slowLapMode, value, OnSlowLapModeChanged); } }
		public override long SlowLapMaximumTime { get { return m_slowLapMaximumTime; } set { Change(ref m_slowLapMaximumTime, value, OnSlowLapMaximumTimeChanged); } }
		public override double SlowLapAverageSpeed { get { return m_slowLapAverageSpeed; } set { Change(ref m_slowLapAverageSpeed, value, OnSlowLapAverageSpeedChanged); } }
		public override double SlowLapSpeedProportion { get { return m_slowLapSpeedProportion; } set { Change(ref m_slowLapSpeedProportion, value, OnSlowLapSpeedProportionChanged); } }
		public override double SlowLapTimeProportion { get { return m_slowLapTimeProportion; } set { Change(ref m_slowLapTimeProportion, value, OnSlowLapTimeProportionChanged); } }

		#region Licensing: no dongle, no licence

		public override LicensingState LicensingState { get { return LicensingState.Unlicensed; } }
		public override IEnumerable<LicensedFeature> LicensedFeatures { get { return new LicensedFeature[0]; } }
		public override bool IsRealTimeDataLicensed { get { return false; } }
		public override string ProductName { get { return null; } }
		public override string ProductKey { get { return null; } }
		public override string StatusMessage { get { return "No licence"; } }

		/// <summary>
		/// There is no licence whose expiry a tolerance could stretch.
		/// </summary>
		public override bool UpdateLicenseCheckTolerance(TimeSpan tolerance)
		{
			return false;
		}

		public override void ResetLicenseCheckTolerance()
		{
		}

		#endregion

		#region Not part of the stand-in: no display, page or tool reaches these

		public override GroupFactory Groups { get { throw new NotSupportedException(); } }
		public override Priorities Priorities { get { throw new NotSupportedException(); } }
		public override QuantityToColorMapping QuantityToColorMapping { get { throw new NotSupportedException(); } }
		public override RealTimeSettings RealTimeSettings { get { throw new NotSupportedException(); } }

		#endregion

		public override Constant GetGlobalConstant(string constantName)
		{
			return Constants.GetData(constantName);
		}

		/// <summary>
		/// The channel property store under ChannelProperties, which loaded outings fill.
		/// </summary>
		internal ChannelPropertyFactoryClass ChannelStore { get { return m_channelStore; } }

		internal void NotifyTasksChanged()
		{
			OnTasksChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Sets a setting and reports the change when the value differs.
		/// </summary>
		internal static void Change<T>(ref T field, T value, Action<EventArgs> changed)
		{
			if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value))
			{
				field = value;
				changed(EventArgs.Empty);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				OnTerminating(EventArgs.Empty);
				m_tasks.Dispose();
				m_channelProperties.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// The tasks of the ADM.
	/// </summary>
	public sealed class HostTasks : Tasks
	{
		private readonly HostADM m_adm;
		private readonly List<HostTask> m_tasks = new List<HostTask>();

		internal HostTasks(HostADM adm)
		{
			m_adm = adm;
		}

		public override int Count { get { return m_tasks.Count; } }
		public override Task this[int index] { get { return m_tasks[index]; } }

		public override Task AddNew()
		{
			HostTask task = new HostTask(m_adm, "Task " + (m_tasks.Count + 1), m_adm.Colors[m_tasks.Count % m_adm.Colors.Count]);
			m_tasks.Add(task);
			m_adm.NotifyTasksChanged();
			return task;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (HostTask task in m_tasks)
				{
					task.Dispose();
				}
				m_tasks.Clear();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// The global constants of the ADM: the host stand-in defines none.
	/// </summary>
	public sealed class HostConstantFactory : ConstantFactory
	{
		public override ReadOnlyCollection<string> Keys { get { return new ReadOnlyCollection<string>(new string[0]); } }
		public override bool Contains(string key) { return false; }
		public override Constant GetData(string key) { return null; }
		public override Icon GetIcon(string key) { return null; }
		public override DataState GetState(string key) { return DataState.NoData; }
		public override DataAvailability GetAvailability(string key) { return DataAvailability.NotAvailable; }
	}

	/// <summary>
	/// The channels that play the common roles; none until they are set.
	/// </summary>
	public sealed class HostCommonChannels : CommonChannels
	{
		public override QuantifiedName Distance { get; set; }
		public override QuantifiedName CorrectedDistance { get; set; }
		public override QuantifiedName LapDistance { get; set; }
		public override QuantifiedName Speed { get; set; }
		public override QuantifiedName CorrectedSpeed { get; set; }
		public override QuantifiedName LateralAcceleration { get; set; }
		public override QuantifiedName FuelUsed { get; set; }
		public override QuantifiedName MapPositionD { get; set; }
		public override QuantifiedName MapPositionX { get; set; }
		public override QuantifiedName MapPositionY { get; set; }
		public override QuantifiedName MapPositionZ { get; set; }
		public override QuantifiedName GlobalTime { get; set; }
		public override QuantifiedName Latitude { get; set; }
		public override QuantifiedName Longitude { get; set; }
		public override QuantifiedName Altitude { get; set; }
		public override QuantifiedName Heading { get; set; }
	}
}
