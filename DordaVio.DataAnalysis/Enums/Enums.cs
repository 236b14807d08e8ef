namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// The state of a data item. Several callers name the same state differently; those names are
	/// aliases of one value.
	/// </summary>
	public enum DataState
	{
		Unknown,
		Undefined,
		NoData,
		Valid,
		Invalid,
		NotAvailable,
		Renovating,
		Processed,
		Open,
		Error,
		/// <summary>The item depends on itself.</summary>
		Cyclic,
		Available = Valid,
		Defined = Valid,
		HasData = Valid,
		Ready = Valid,
		Resolved = Valid,
		NotValid = Invalid
	}

	/// <summary>
	/// How soon the data of an item can be had.
	/// </summary>
	public enum DataAvailability
	{
		Unknown,
		Immediate,
		NotAvailable,
		NotPermitted,
		Error,
		Unavailable = NotAvailable
	}

	public enum SearchMode
	{
		Previous,
		Next,
		Nearest
	}

	/// <summary>
	/// How a value between two samples is worked out.
	/// </summary>
	public enum InterpolationMode
	{
		/// <summary>Straight line between the samples either side.</summary>
		Linear,
		/// <summary>Linear, also across a discontinuity between blocks.</summary>
		Connected,
		/// <summary>Zero order hold: the previous sample's value.</summary>
		Zoh,
		/// <summary>The nearer sample, the next one on a tie.</summary>
		NearPreferNext,
		/// <summary>The nearer sample, the previous one on a tie.</summary>
		ClosestSample,
		/// <summary>An exact sample at the time, else the next sample's value.</summary>
		AbsoluteAccuracyValueThenStart
	}

	public enum TimeFormat
	{
		Seconds,
		MinutesSeconds,
		HoursMinutesSeconds,
		Decimal,
		Hours,
		Minutes,
		MinuteSeconds = MinutesSeconds,
		HourMinuteSeconds = HoursMinutesSeconds,
		MinutesAndSeconds = MinutesSeconds,
		HoursMinutesAndSeconds = HoursMinutesSeconds,
		SS = Seconds,
		MM_SS = MinutesSeconds,
		HH_MM_SS = HoursMinutesSeconds,
		ToDecimalSeconds = Decimal,
		Fractional = Decimal,
		LapTime = MinutesSeconds
	}

	public enum PerformanceFormat
	{
		Time,
		LapTime
	}

	public enum SortOrder
	{
		Ascending,
		Descending,
		Alphabetical
	}

	public enum OutingSortField
	{
		EventDateTime,
		VehicleOutingSequence
	}

	public enum ChannelMetricType
	{
		Min,
		Max,
		Mean,
		Initial,
		Final,
		Difference,
		StandardDeviation,
		ValueAtMinimum,
		ValueAtMaximum
	}

	public enum ChannelMetricRegionMode
	{
		Entire,
		Individual
	}

	/// <summary>
	/// The regions over which a scalar is shown as a channel.
	/// </summary>
	public enum ScalarAsChannelRegionMode
	{
		EntireOuting,
		TimeRegions,
		MetricCalculationRegion,
		Periodic,
		Entire = EntireOuting,
		Individual = TimeRegions
	}

	/// <summary>
	/// The region of data over which a data provider calculates.
	/// </summary>
	public enum CalculationRegionMode
	{
		Region,
		EntireOuting,
		BetweenCursors,
		IncludeClipRegionData,
		WholeData = EntireOuting,
		Outing = EntireOuting
	}

	public enum MapSegmentType
	{
		Straight,
		Corner,
		Left,
		Arc,
		Inner,
		InCorner = Inner
	}

	public enum CaptionFormatField
	{
		Unspecified,
		Default,
		VehicleName,
		Driver,
		Track,
		Session,
		Outing,
		Date,
		FileName,
		FirstLap,
		FastestLap,
		FastestLapTime,
		EngineTest
	}

	/// <summary>
	/// The region a task selects when an outing is loaded. The values match the host's
	/// TDefaultTimeRegion (1 to 4).
	/// </summary>
	public enum DefaultTimeRegion
	{
		Unchanged = 1,
		LastRegion,
		TaskOutingArc,
		EntireOuting
	}

	/// <summary>
	/// The values match the host's TAutoupdateAction.
	/// </summary>
	public enum AutoUpdateAction
	{
		AddNew = 1,
		AddReplace
	}

	/// <summary>
	/// The values match the host's PlaybackRate: the sign is the direction and there is no 0.
	/// </summary>
	public enum PlaybackRate
	{
		BackwardEightTimes = -5,
		BackwardFourTimes,
		BackwardTwoTimes,
		BackwardRealtime,
		BackwardHalf,
		ForwardHalf = 1,
		ForwardRealtime,
		ForwardTwoTimes,
		ForwardFourTimes,
		ForwardEightTimes
	}

	/// <summary>
	/// The values match the host's PlaybackState.
	/// </summary>
	public enum PlaybackState
	{
		Playing,
		Stopped,
		Paused,
		Running = Playing
	}

	/// <summary>
	/// The values match the host's ZoomType.
	/// </summary>
	public enum ZoomType
	{
		Time,
		Distance
	}

	/// <summary>
	/// Whether a property set may be removed.
	/// </summary>
	public enum RemoveOption
	{
		Remove,
		DoNotRemove,
		Protected,
		Ok = Remove,
		RemoveProhibited = DoNotRemove
	}

	public enum DataSelectionNameInitialization
	{
		Filename,
		Caption
	}

	public enum SlowLapMode
	{
		Disabled,
		Automatic,
		Manual
	}

	public enum DongleState
	{
		NotPresent,
		Valid,
		Expired
	}

	public enum LicensingState
	{
		Unlicensed,
		Licensed,
		Expired
	}

	public enum StandardChannelProperty
	{
		Name,
		DisplayName,
		TagName,
		Id,
		Quantity,
		Unit,
		UserUnit,
		DecimalPlaces,
		DisplayMinimum,
		DisplayMaximum,
		Autoscale,
		Color,
		UseDefaultColor,
		MetricGeneration,
		DatabaseDisplayColour,
		Units = Unit,
		UserUnits = UserUnit
	}

	public enum StandardEventProperty
	{
		Name,
		TagName,
		Priority,
		Color
	}

	public enum StandardMetricProperty
	{
		DisplayName,
		TagName,
		Quantity,
		Unit,
		UserUnit,
		UnitString,
		DecimalPlaces,
		DisplayMinimum,
		DisplayMaximum,
		Autoscale,
		Color,
		UseDefaultColor,
		UseValidRanges,
		ValidValueMinimum,
		ValidValueMaximum,
		ValueColorMinimum,
		ValueColorMaximum,
		UserUnits = UserUnit,
		DisplayMin = DisplayMinimum,
		DisplayMax = DisplayMaximum,
		ValidValueMin = ValidValueMinimum,
		ValidValueMax = ValidValueMaximum,
		ValueColorMin = ValueColorMinimum,
		ValueColorMax = ValueColorMaximum,
		AutoScale = Autoscale,
		MetricUnit = Unit,
		StandardUnit = Unit,
		MeasurementUnit = Unit,
		MetricQuantity = Quantity,
		MeasurementQuantity = Quantity,
		MetricDisplayUnit = UserUnit,
		MetricColor = Color,
		MetricMinValueColor = ValueColorMinimum,
		MetricMaxValueColor = ValueColorMaximum
	}

	public enum StandardOutingProperty
	{
		Date,
		CreateDate,
		DriverName,
		CarName,
		TrackName,
		SessionNumber,
		OutingNumber,
		ShortComment,
		LongComment,
		DriverComment,
		SystemDetails,
		DatasetType,
		EngineTest,
		FirstLapNumber,
		LastLapNumber,
		FastLapNumber,
		FastLapTime,
		TimeZone,
		UTCDifference,
		SessionDate,
		OutingDateTime,
		Venue = TrackName,
		LocationName = TrackName,
		Number = OutingNumber,
		OutingTimeZone = TimeZone,
		OutingDateAndTime = OutingDateTime,
		DateTime = OutingDateTime
	}

	/// <summary>
	/// The channels of <see cref="CommonChannels"/> that <see cref="Channel.GetCommonChannel"/> finds.
	/// </summary>
	public enum CommonChannel
	{
		Time,
		Distance,
		LapDistance,
		Speed,
		Latitude,
		Longitude,
		Altitude,
		Heading,
		FinishedTime
	}

	public enum EventCategory
	{
		Unknown,
		Information,
		Warning,
		Error
	}

	public enum LapMarkerType
	{
		Lap,
		Split
	}

	public enum LapBeaconType
	{
		None,
		Beacon,
		Gps
	}

	public enum ColorGradingMode
	{
		None,
		Bands,
		Gradient
	}

	public enum ColorSource
	{
		Fixed,
		Channel
	}

	/// <summary>
	/// Which changes of a channel's value make an event.
	/// </summary>
	public enum ChangeMode
	{
		Increasing,
		Decreasing,
		Both
	}

	public enum IntegralMode
	{
		/// <summary>The running integral from the start.</summary>
		Ascending,
		/// <summary>The remaining integral to the end.</summary>
		Descending
	}
}
