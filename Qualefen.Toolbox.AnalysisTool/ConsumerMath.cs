/*
 * Defines derived telemetry channels, event sets and single-value metrics for an analysis data
 * factory, and registers them in Initialize along with some from MapMaths and PerformanceTiming.
 * Most inputs are fetched through Resolve, which maps an alias such as "Speed" to a logged channel
 * using a lazily obtained ChannelAliasResolver, and otherwise falls back to the alias itself. Some
 * definitions read others by name: GearChange reads Gear Number, DistanceTravelled reads Outing
 * Distance and FastestLapTime reads Beacon Change, so those names must stay equal to the ones in
 * the matching attributes. Each metric reduces one channel or event set to a Scalar with a
 * statistic such as Max, Min, Mean or Count.
 */
using System;
using System.Linq;
using DordaVio;
using DordaVio.DataAnalysis;
using Microsoft.Practices.Unity;
using DordaVio.Toolbox;
using Qualefen.Toolbox.Analysis;
using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox.AnalysisTool
{
    /// <summary>
    /// Every definition is a static method tagged with ChannelInfo, EventSetInfo or MetricInfo, and
    /// the base class receives it as a delegate through Initialize. The attribute supplies the
    /// registered name, the quantity and, for metrics, a description, a display unit and a trailing
    /// integer.
    /// </summary>
    internal class ConsumerMath : DataFactoryMaths
    {
        /// <summary>
        /// Lower edge of the brake band used by TimeOnBrake, as a ratio of the resolved Brake
        /// channel.
        /// </summary>
        private const double MaxBrakeThreshold = 0.25;
        /// <summary>
        /// Lower edge of the accelerator band used by TimeOnAccelerator, as a ratio of the resolved
        /// Accelerator channel.
        /// </summary>
        private const double MaxThrottleThreshold = 0.8;
        private const double GpsShiftTime = 1.0;
        private const double MinValidHeadingSI = 0.0;
        /// <summary>
        /// Math.Atan(1) is pi/4, so multiplying by 8 gives 2*pi (about 6.2832), the upper edge of
        /// the accepted heading range in GatedHeading.
        /// </summary>
        private static readonly double MaxValidHeadingSI = Math.Atan(1) * 8;
        /// <summary>
        /// The event set and channel name constants serve both as registered names in the
        /// attributes and as lookup keys in other methods, so a rename must update both uses
        /// together.
        /// </summary>
        private const string BeaconChangeEventName = "Beacon Change";
        private const string GearChangeEventSetName = "Gear Change";
        private const string CornerRadiusChannelName = "Corner Radius";
        private const string LFSuspensionChannelName = "LF Suspension";
        private const string LRSuspensionChannelName = "LR Suspension";
        private const string GatedHeadingChannelName = "Gated Heading";
        private const string GearNumberChannelName = "Gear Number";
        private const string OutingDistanceChannelName = "Outing Distance";
        private const string RFSuspensionChannelName = "RF Suspension";
        private const string RRSuspensionChannelName = "RR Suspension";
        private const string TimeDeltaChannelName = "Time Delta";
        /// <summary>
        /// The metric name constants are the registered metric names. AverageSpeed and
        /// DistanceTravelled repeat their names as literal strings in their attributes instead of
        /// using these constants.
        /// </summary>
        private const string AverageSpeedMetricName = "Average Speed";
        private const string DistanceTravelledMetricName = "Distance Travelled";
        private const string FastestLapTimeMetricName = "Fastest Lap Time";
        private const string GearChangeCountMetricName = "Gear Change Count";
        private const string LapTimeMetricName = "Lap Time";
        private const string MaxEngineOilPressureMetricName = "Max Engine Oil Pressure";
        private const string MaxEngineOilTemperatureMetricName = "Max Engine Oil Temperature";
        private const string MaxIntakeBoostPressureMetricName = "Max Intake Boost Pressure";
        private const string MaxLateralGMetricName = "Max Lateral G";
        private const string MaxLatitudeMetricName = "Max Latitude";
        private const string MaxLFTirePressureMetricName = "Max LF Tire Pressure";
        private const string MaxLFTireAirTemperatureMetricName = "Max LF Tire Air Temperature";
        private const string MaxLongitudeMetricName = "Max Longitude";
        private const string MaxLRTirePressureMetricName = "Max LR Tire Pressure";
        private const string MaxLRTireAirTemperatureMetricName = "Max LR Tire Air Temperature";
        private const string MaxRFTirePressureMetricName = "Max RF Tire Pressure";
        private const string MaxRFTireAirTemperatureMetricName = "Max RF Tire Air Temperature";
        private const string MaxRRTirePressureMetricName = "Max RR Tire Pressure";
        private const string MaxRRTireAirTemperatureMetricName = "Max RR Tire Air Temperature";
        private const string MaxSpeedMetricName = "Max Speed";
        private const string MaxTransmissionOilTemperatureMetricName = "Max Transmission Oil Temperature";
        private const string MaxWaterTemperatureMetricName = "Max Water Temperature";
        private const string MinEngineOilPressureMetricName = "Min Engine Oil Pressure";
        private const string MinEngineOilTemperatureMetricName = "Min Engine Oil Temperature";
        private const string MinLatitudeMetricName = "Min Latitude";
        private const string MinLFTirePressureMetricName = "Min LF Tire Pressure";
        private const string MinLFTireAirTemperatureMetricName = "Min LF Tire Air Temperature";
        private const string MinLongitudeMetricName = "Min Longitude";
        private const string MinLRTirePressureMetricName = "Min LR Tire Pressure";
        private const string MinLRTireAirTemperatureMetricName = "Min LR Tire Air Temperature";
        private const string MinRFTirePressureMetricName = "Min RF Tire Pressure";
        private const string MinRFTireAirTemperatureMetricName = "Min RF Tire Air Temperature";
        private const string MinRRTirePressureMetricName = "Min RR Tire Pressure";
        private const string MinRRTireAirTemperatureMetricName = "Min RR Tire Air Temperature";
        private const string MinSpeedMetricName = "Min Speed";
        private const string MinTransmissionOilTemperatureMetricName = "Min Transmission Oil Temperature";
        private const string MinWaterTemperatureMetricName = "Min Water Temperature";
        private const string StartingAltitudeMetricName = "Starting Altitude";
        private const string TimeOnAcceleratorMetricName = "Time On Accelerator";
        private const string TimeOnBrakeMetricName = "Time On Brake";

        /// <summary>
        /// Cache for the resolver, filled on the first read of the ChannelAliasResolver property
        /// and shared by every call to Resolve.
        /// </summary>
        private static ChannelAliasResolver s_channelAliasResolver;

        /// <summary>
        /// Lazily fetches the resolver from the Prism Unity container on first use. If the
        /// container or the resolver comes back null, it throws InvalidOperationException and the
        /// field stays null, so the next access tries again.
        /// </summary>
        private static ChannelAliasResolver ChannelAliasResolver
        {
            get
            {
                if(s_channelAliasResolver == null)
                {
                    IUnityContainer container = PrismUnityContainer.Instance;
                    if (container == null)
                        throw new InvalidOperationException("The unity container is not available");

                    // The Instance property is read a second time here rather than reusing the
                    // local container, so a change in Instance between the two reads would bypass
                    // the null check.
                    s_channelAliasResolver = PrismUnityContainer.Instance.Resolve<ChannelAliasResolver>();
                    if (s_channelAliasResolver == null)
                        throw new InvalidOperationException("The channel alias resolver is not available");
                }
                return s_channelAliasResolver;
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            // Registration order here is channels first, then event sets, then metrics. Name
            // lookups inside the definitions, such as GearChange reading Gear Number, depend on
            // those names being registered somewhere in this method.
            AddChannel(CornerRadius);
            AddChannel(GatedHeading);
            AddChannel(GearNumber);
            AddChannel(LFSuspension);
            AddChannel(LRSuspension);
            // MapDistance comes from MapMaths, and the performance marker event set and timing
            // metrics further down come from PerformanceTiming, so this factory also exposes their
            // definitions.
            AddChannel(MapMaths.MapDistance);
            AddChannel(OutingDistance);
            AddChannel(RFSuspension);
            AddChannel(RRSuspension);
            AddChannel(TimeDelta);

            AddEventSet(BeaconChange);
            AddEventSet(GearChange);
            AddEventSet(PerformanceTiming.PerformanceMarkerEventSet);

            // Every metric method in this class is registered here, followed by the ten
            // PerformanceTiming timing metrics.
            AddMetric(AverageSpeed);
            AddMetric(DistanceTravelled);
            AddMetric(FastestLapTime);
            AddMetric(LapTime);
            AddMetric(GearChangeCount);
            AddMetric(MaxEngineOilPressure);
            AddMetric(MaxEngineOilTemperature);
            AddMetric(MaxIntakeBoostPressure);
            AddMetric(MaxLateralG);
            AddMetric(MaxLatitude);
            AddMetric(MaxLFTirePressure);
            AddMetric(MaxLFTireAirTemperature);
            AddMetric(MaxLongitude);
            AddMetric(MaxLRTirePressure);
            AddMetric(MaxLRTireAirTemperature);
            AddMetric(MaxRFTirePressure);
            AddMetric(MaxRFTireAirTemperature);
            AddMetric(MaxRRTirePressure);
            AddMetric(MaxRRTireAirTemperature);
            AddMetric(MaxSpeed);
            AddMetric(MaxTransmissionOilTemperature);
            AddMetric(MaxWaterTemperature);
            AddMetric(MinEngineOilPressure);
            AddMetric(MinEngineOilTemperature);
            AddMetric(MinLatitude);
            AddMetric(MinLFTirePressure);
            AddMetric(MinLFTireAirTemperature);
            AddMetric(MinLongitude);
            AddMetric(MinLRTirePressure);
            AddMetric(MinLRTireAirTemperature);
            AddMetric(MinRFTirePressure);
            AddMetric(MinRFTireAirTemperature);
            AddMetric(MinRRTirePressure);
            AddMetric(MinRRTireAirTemperature);
            AddMetric(MinSpeed);
            AddMetric(MinTransmissionOilTemperature);
            AddMetric(MinWaterTemperature);
            AddMetric(StartingAltitude);
            AddMetric(TimeOnAccelerator);
            AddMetric(TimeOnBrake);
            AddMetric(PerformanceTiming.ZeroSixtyMph);
            AddMetric(PerformanceTiming.ZeroHundredMph);
            AddMetric(PerformanceTiming.ZeroHundredZeroMph);
            AddMetric(PerformanceTiming.EigthMileTime);
            AddMetric(PerformanceTiming.QuarterMileTime);
            AddMetric(PerformanceTiming.Zero100Kph);
            AddMetric(PerformanceTiming.Zero200Kph);
            AddMetric(PerformanceTiming.Zero200ZeroKph);
            AddMetric(PerformanceTiming.TwoHundredMetreTime);
            AddMetric(PerformanceTiming.FourHundredMetreTime);
        }

        /// <summary>
        /// Uses the circular-motion relation r = v^2 / a. For example, a speed of 20 and a lateral
        /// acceleration of 4 give 400 / 4 = 100 in the matching length unit. The sign follows the
        /// lateral acceleration, so turns in opposite directions give radii of opposite sign.
        /// Straight-line samples with near-zero lateral acceleration give very large values.
        /// </summary>
        [ChannelInfo(CornerRadiusChannelName, Quantity.Length)]
        public static Channel CornerRadius()
        {
            Channel lateralG = Resolve("Lateral G", Quantity.Acceleration);
            Channel speed = Resolve("Speed", Quantity.Velocity);
            return speed * speed / lateralG;
        }

        /// <summary>
        /// Builds a validity channel that is true where the raw heading lies between 0 and 2*pi,
        /// and gates the heading with it through GateTest. For example, a reading of 7.0 exceeds
        /// 6.2832 and fails the test, while 3.1 passes.
        /// </summary>
        [ChannelInfo(GatedHeadingChannelName, Quantity.Angle)]
        public static Channel GatedHeading()
        {
            Channel heading = Resolve("Raw Heading", Quantity.Angle);
            Channel isValid = PiMath.LogicalAnd(heading <= MaxValidHeadingSI, heading >= MinValidHeadingSI);
            return PiMath.GateTest(heading, isValid);
        }

        /// <summary>
        /// Passes every raw gear sample through a value mapping: 13 and 15 both become 0, 14
        /// becomes -1, and any other value is kept unchanged. For example, a raw sequence 2, 13,
        /// 14, 15, 3 becomes 2, 0, -1, 0, 3.
        /// </summary>
        [ChannelInfo(GearNumberChannelName, Quantity.Dimensionless)]
        public static Channel GearNumber()
        {
            Channel gearUntransformed = Resolve("Gear", Quantity.Dimensionless);
            UnaryOperation operation = (double x) => 
                (x == 13 ? 0 : (x == 14 ? -1 : (x == 15 ? 0 : x)));
            // The result is wrapped in a UnaryChannelOperator, which applies the mapping per
            // sample rather than producing a stored copy.
            return new UnaryChannelOperator(gearUntransformed, operation);
        }

        /// <summary>
        /// Integrates the resolved speed in ascending mode to get a running distance. It then
        /// passes that distance, together with the resolved odometer channel and a count of five
        /// ranges, to AdjustDistance, and returns the adjusted channel. DistanceTravelled reads the
        /// result by its registered name.
        /// </summary>
        [ChannelInfo(OutingDistanceChannelName, Quantity.Length)]
        public static Channel OutingDistance()
        {
            Channel speed = Resolve("Speed", Quantity.Velocity);
            Channel distance = PiMath.Integral(speed, IntegralMode.Ascending);
            Channel odometer = Resolve("Odometer Distance", Quantity.Length);
            const int kNumberOfRangesToUse = 5;
            return distance.AdjustDistance(odometer, kNumberOfRangesToUse);
        }
        
        /// <summary>
        /// Returns a new TimeDelta channel object on each call, with no inputs resolved here.
        /// </summary>
        [ChannelInfo(TimeDeltaChannelName, Quantity.Time)]
        public static Channel TimeDelta()
        {
            return new TimeDelta();
        }

        /// <summary>
        /// The four suspension channels look up fixed full channel names with Channel.GetChannel
        /// directly, so unlike most channels in this class they do not go through the alias
        /// resolver.
        /// </summary>
        [ChannelInfo(LFSuspensionChannelName, Quantity.Length)]
        public static Channel LFSuspension()
        {
            return Channel.GetChannel("Suspension Displacement Left Front", Quantity.Length);
        }

        [ChannelInfo(LRSuspensionChannelName, Quantity.Length)]
        public static Channel LRSuspension()
        {
            return Channel.GetChannel("Suspension Displacement Left Rear", Quantity.Length);
        }

        [ChannelInfo(RFSuspensionChannelName, Quantity.Length)]
        public static Channel RFSuspension()
        {
            return Channel.GetChannel("Suspension Displacement Right Front", Quantity.Length);
        }

        [ChannelInfo(RRSuspensionChannelName, Quantity.Length)]
        public static Channel RRSuspension()
        {
            return Channel.GetChannel("Suspension Displacement Right Rear", Quantity.Length);
        }

        /// <summary>
        /// Treats the minimum value of the resolved Beacon channel as the reference value and
        /// creates events where the channel is at that value. It merges these with events where the
        /// beacon value increases, so a lap boundary is still marked when only one of the two
        /// conditions occurs. FastestLapTime builds its intervals from this set.
        /// </summary>
        [EventSetInfo(BeaconChangeEventName)]
        public static EventSet BeaconChange()
        {
            Channel beaconChannel = Resolve("Beacon", Quantity.Dimensionless);            
            // With a beacon channel that sits at its minimum between beacons, that minimum is the
            // value the EventAtValue call matches.
            Scalar beaconOutValue = DordaVio.DataAnalysis.Statistics.Min(beaconChannel);
            EventSet beaconEvents = PiMath.EventAtValue(beaconChannel, beaconOutValue, beaconOutValue, true);
            EventSet leapOfFaithEvents = PiMath.EventAtChange(beaconChannel, ChangeMode.Increasing);
            return PiMath.Union(beaconEvents, leapOfFaithEvents);
        }

        /// <summary>
        /// Raises an event at every change of the Gear Number channel, up or down. Because
        /// GearNumber maps raw values 13 and 15 both to 0, a switch between those two raw values
        /// produces no change and so no event. GearChangeCount counts these events.
        /// </summary>
        [EventSetInfo(GearChangeEventSetName)]
        public static EventSet GearChange()
        {
            Channel gear = Channel.GetChannel(GearNumberChannelName, Quantity.Dimensionless);
            return PiMath.EventAtChange(gear, ChangeMode.Both);
        }

        /// <summary>
        /// Mean of the resolved Speed channel, reported in km/h with zero as the attribute's
        /// trailing value.
        /// </summary>
        [MetricInfo("Average Speed", "The average speed", Quantity.Velocity, Unit.Kph, 0)]
        public static Scalar AverageSpeed()
        {
            Channel speed = Resolve("Speed", Quantity.Velocity);
            return DordaVio.DataAnalysis.Statistics.Mean(speed);
        }

        /// <summary>
        /// Applies the Difference statistic to the registered Outing Distance channel rather than
        /// to a raw logged channel, so it inherits the odometer adjustment done in OutingDistance.
        /// </summary>
        [MetricInfo("Distance Travelled", "The total distance travelled", Quantity.Length, Unit.Kilometre, 1)]
        public static Scalar DistanceTravelled()
        {
            Channel distance = Channel.GetChannel(OutingDistanceChannelName, Quantity.Length);
            return DordaVio.DataAnalysis.Statistics.Difference(distance);
        }

        /// <summary>
        /// Shortest interval between Beacon Change events. If the set has fewer than two events,
        /// the result depends on how MinInterval handles that case.
        /// </summary>
        [MetricInfo(FastestLapTimeMetricName, "The time for the fastest lap", Quantity.Time, Unit.Second, 2)]
        public static Scalar FastestLapTime()
        {
            EventSet lapStarts = EventSet.GetEvents(BeaconChangeEventName);
            return DordaVio.DataAnalysis.Statistics.MinInterval(lapStarts);
        }

        /// <summary>
        /// Number of Gear Change events. Dimensionless, reported in SI units with zero as the
        /// trailing value.
        /// </summary>
        [MetricInfo(GearChangeCountMetricName, "The number of gear changes made", 
            Quantity.Dimensionless, Unit.SI, 0)]
        public static Scalar GearChangeCount()
        {
            EventSet gearChanges = EventSet.GetEvents(GearChangeEventSetName);
            return DordaVio.DataAnalysis.Statistics.Count(gearChanges);
        }

        /// <summary>
        /// Maximum of the resolved Elapsed Lap Time channel through the Max helper.
        /// </summary>
        [MetricInfo(LapTimeMetricName, "The time taken to complete a lap", Quantity.Time, Unit.Second, 2)]
        public static Scalar LapTime()
        {
            return Max("Elapsed Lap Time", Quantity.Time);
        }

        /// <summary>
        /// This metric and the Max and Min tire, oil, water, speed and coordinate metrics below
        /// each pass an alias and its quantity to the Max or Min helper. Their behaviour therefore
        /// depends entirely on what Resolve finds for that alias.
        /// </summary>
        [MetricInfo(MaxEngineOilPressureMetricName, "The maximum engine oil pressure", 
            Quantity.Pressure, Unit.Bar, 1)]
        public static Scalar MaxEngineOilPressure()
        {
            return Max("Engine Oil Pressure", Quantity.Pressure);
        }

        [MetricInfo(MaxEngineOilTemperatureMetricName, "The maximum engine oil temperature", 
            Quantity.Temperature, Unit.Centigrade, 0)]
        public static Scalar MaxEngineOilTemperature()
        {
            return Max("Engine Oil Temperature", Quantity.Temperature);
        }

        [MetricInfo(MaxIntakeBoostPressureMetricName, "The maximum intake boost pressure", 
            Quantity.Pressure, Unit.Bar, 2)]
        public static Scalar MaxIntakeBoostPressure()
        {
            return Max("Intake Boost Pressure", Quantity.Pressure);
        }

        /// <summary>
        /// Takes the absolute value before the maximum, so hard cornering in either direction
        /// counts. For example, samples of -1.3 and 1.1 give 1.3.
        /// </summary>
        [MetricInfo(MaxLateralGMetricName, "The maximum G-force pulled", 
            Quantity.Acceleration, Unit.g, 2)]
        public static Scalar MaxLateralG()
        {
            Channel leftright = Resolve("Lateral G", Quantity.Acceleration);
            return DordaVio.DataAnalysis.Statistics.Max(PiMath.Abs(leftright));
        }        

        /// <summary>
        /// The latitude and longitude extremes use raw Max and Min, so for longitude "furthest
        /// east" holds only when the readings do not cross the plus or minus 180 degree line.
        /// </summary>
        [MetricInfo(MaxLatitudeMetricName, "The maximum latitude (furthest north) recorded", 
            Quantity.Angle, Unit.Degree, 3)]
        public static Scalar MaxLatitude()
        {
            return Max("Latitude", Quantity.Angle);
        }

        [MetricInfo(MaxLFTirePressureMetricName, "The maximum left front tire pressure", 
            Quantity.Pressure, Unit.Bar, 1)]
        public static Scalar MaxLFTirePressure()
        {
            return Max("LF Tire Pressure", Quantity.Pressure);
        }

        [MetricInfo(MaxLFTireAirTemperatureMetricName, "The maximum left front tire air temperature", 
            Quantity.Temperature, Unit.Centigrade, 0)]
        public static Scalar MaxLFTireAirTemperature()
        {
            return Max("LF Tire Air Temperature", Quantity.Temperature);
        }

        [MetricInfo(MaxLongitudeMetricName, "The maximum longitude (furthest east) recorded", 
            Quantity.Angle, Unit.Degree, 3)]
        public static Scalar MaxLongitude()
        {
            return Max("Longitude", Quantity.Angle);
        }

        [MetricInfo(MaxLRTirePressureMetricName, "The maximum left rear tire pressure", 
            Quantity.Pressure, Unit.Bar, 1)]
        public static Scalar MaxLRTirePressure()
        {
            return Max("LR Tire Pressure", Quantity.Pressure);
        }

        [MetricInfo(MaxLRTireAirTemperatureMetricName, "The maximum left rear tire air temperature", 
            Quantity.Temperature, Unit.Centigrade, 0)]
        public static Scalar MaxLRTireAirTemperature()
        {
            return Max("LR Tire Air Temperature", Quantity.Temperature);
        }

        [MetricInfo(MaxRFTirePressureMetricName, "The maximum right front tire pressure", 
            Quantity.Pressure, Unit.Bar, 1)]
        public static Scalar MaxRFTirePressure()
        {
            return Max("RF Tire Pressure", Quantity.Pressure);
        }

        [MetricInfo(MaxRFTireAirTemperatureMetricName, "The maximum right front tire air temperature", 
            Quantity.Temperature, Unit.Centigrade, 0)]
        public static Scalar MaxRFTireAirTemperature()
        {
            return Max("RF Tire Air Temperature", Quantity.Temperature);
        }

        [MetricInfo(MaxRRTirePressureMetricName, "The maximum right rear tire pressure", 
            Quantity.Pressure, Unit.Bar, 1)]
        public static Scalar MaxRRTirePressure()
        {
            return Max("RR Tire Pressure", Quantity.Pressure);
        }

        [MetricInfo(MaxRRTireAirTemperatureMetricName, "The maximum right rear tire air temperature", 
            Quantity.Temperature, Unit.Centigrade, 0)]
        public static Scalar MaxRRTireAirTemperature()
        {
            return Max("RR Tire Air Temperature", Quantity.Temperature);
        }

        [MetricInfo(MaxSpeedMetricName, "The maximum speed reached", 
            Quantity.Velocity, Unit.Kph, 1)]
        public static Scalar MaxSpeed()
        {
            return Max("Speed", Quantity.Velocity);
        }

        [MetricInfo(MaxTransmissionOilTemperatureMetricName, "The maximum transmission oil temperature", 
            Quantity.Temperature, Unit.Centigrade, 0)]
        public static Scalar MaxTransmissionOilTemperature()
        {
            return Max("Transmission Oil Temperature", Quantity.Temperature);
        }

        [MetricInfo(MaxWaterTemperatureMetricName, "The maximum water temperature", 
            Quantity.Temperature, Unit.Centigrade, 0)]
        public static Scalar MaxWaterTemperature()
        {
            return Max("Water Temperature", Quantity.Temperature);
        }

        [MetricInfo(MinEngineOilPressureMetricName, "The minimum engine oil pressure", 
            Quantity.Pressure, Unit.Bar, 1)]
        public static Scalar MinEngineOilPressure()
        {
            return Min("Engine Oil Pressure", Quantity.Pressure);
        }

        [MetricInfo(MinEngineOilTemperatureMetricName, "The minimum engine oil temperature", 
            Quantity.Temperature, Unit.Centigrade, 0)]
        public static Scalar MinEngineOilTemperature()
        {
            return Min("Engine Oil Temperature", Quantity.Temperature);
        }

        [MetricInfo(MinLatitudeMetricName, "The minimum latitude (furthest south) recorded", 
            Quantity.Angle, Unit.Degree, 3)]
        public static Scalar MinLatitude()
        {
            return Min("Latitude", Quantity.Angle);
        }

        [MetricInfo(MinLFTirePressureMetricName, "The minimum left front tire pressure", 
            Quantity.Pressure, Unit.Bar, 1)]
        public static Scalar MinLFTirePressure()
        {
            return Min("LF Tire Pressure", Quantity.Pressure);
        }

        [MetricInfo(MinLFTireAirTemperatureMetricName, "The minimum left front tire air temperature", 
            Quantity.Temperature, Unit.Centigrade, 0)]
        public static Scalar MinLFTireAirTemperature()
        {
            return Min("LF Tire Air Temperature", Quantity.Temperature);
        }

        [MetricInfo(MinLongitudeMetricName, "The minimum longitude (furthest west) recorded", 
            Quantity.Angle, Unit.Degree, 3)]
        public static Scalar MinLongitude()
        {
            return Min("Longitude", Quantity.Angle);
        }

        [MetricInfo(MinLRTirePressureMetricName, "The minimum left rear tire pressure", 
            Quantity.Pressure, Unit.Bar, 1)]
        public static Scalar MinLRTirePressure()
        {
            return Min("LR Tire Pressure", Quantity.Pressure);
        }

        [MetricInfo(MinLRTireAirTemperatureMetricName, "The minimum left rear tire air temperature", 
            Quantity.Temperature, Unit.Centigrade, 0)]
        public static Scalar MinLRTireAirTemperature()
        {
            return Min("LR Tire Air Temperature", Quantity.Temperature);
        }

        [MetricInfo(MinRFTirePressureMetricName, "The minimum right front tire pressure", 
            Quantity.Pressure, Unit.Bar, 1)]
        public static Scalar MinRFTirePressure()
        {
            return Min("RF Tire Pressure", Quantity.Pressure);
        }

        [MetricInfo(MinRFTireAirTemperatureMetricName, "The minimum right front tire air temperature", 
            Quantity.Temperature, Unit.Centigrade, 0)]
        public static Scalar MinRFTireAirTemperature()
        {
            return Min("RF Tire Air Temperature", Quantity.Temperature);
        }

        [MetricInfo(MinRRTirePressureMetricName, "The minimum right rear tire pressure", 
            Quantity.Pressure, Unit.Bar, 1)]
        public static Scalar MinRRTirePressure()
        {
            return Min("RR Tire Pressure", Quantity.Pressure);
        }

        [MetricInfo(MinRRTireAirTemperatureMetricName, "The minimum right rear tire air temperature", 
            Quantity.Temperature, Unit.Centigrade, 0)]
        public static Scalar MinRRTireAirTemperature()
        {
            return Min("RR Tire Air Temperature", Quantity.Temperature);
        }

        [MetricInfo(MinSpeedMetricName, "The minimum speed reached", 
            Quantity.Velocity, Unit.Kph, 1)]
        public static Scalar MinSpeed()
        {
            return Min("Speed", Quantity.Velocity);
        }

        [MetricInfo(MinTransmissionOilTemperatureMetricName, "The minimum transmission oil temperature", 
            Quantity.Temperature, Unit.Centigrade, 0)]
        public static Scalar MinTransmissionOilTemperature()
        {
            return Min("Transmission Oil Temperature", Quantity.Temperature);
        }

        [MetricInfo(MinWaterTemperatureMetricName, "The minimum water temperature", 
            Quantity.Temperature, Unit.Centigrade, 0)]
        public static Scalar MinWaterTemperature()
        {
            return Min("Water Temperature", Quantity.Temperature);
        }

        /// <summary>
        /// Uses the Initial statistic of the resolved Altitude channel, meaning the value at the
        /// start of the data rather than an extreme.
        /// </summary>
        [MetricInfo(StartingAltitudeMetricName, "The starting altitude", 
            Quantity.Length, Unit.Metre, 1)]
        public static Scalar StartingAltitude()
        {
            Channel altitude = Resolve("Altitude", Quantity.Length);
            return DordaVio.DataAnalysis.Statistics.Initial(altitude);
        }

        /// <summary>
        /// Measures the time the resolved Brake channel spends in the single band from
        /// MaxBrakeThreshold (0.25) to Double.MaxValue, and divides it by the TimeDifference
        /// statistic. For example, 30 time units in the band out of 120 gives 0.25, which the
        /// Percent unit presents as 25.
        /// </summary>
        [MetricInfo(TimeOnBrakeMetricName, "The percentage of time spent on full brakes", 
            Quantity.Ratio, Unit.Percent, 0)]
        public static Scalar TimeOnBrake()
        {
            Channel brake = Resolve("Brake", Quantity.Ratio);
            // The two-element edge array defines exactly one band, so index 0 of the result is the
            // only entry. Connected interpolation lets crossings between samples count toward the
            // band time.
            TimeInRange timeInBrakeRange = DordaVio.DataAnalysis.Statistics.TimeInRange(
                brake, 
                new double[] { MaxBrakeThreshold, Double.MaxValue }, 
                InterpolationMode.Connected);
            return timeInBrakeRange[0] / DordaVio.DataAnalysis.Statistics.TimeDifference();
        }

        /// <summary>
        /// Works the same way as TimeOnBrake, but uses the resolved Accelerator channel and a lower
        /// edge of MaxThrottleThreshold (0.8). For example, 48 time units at or above 0.8 out of
        /// 120 gives 0.4, shown as 40 percent.
        /// </summary>
        [MetricInfo(TimeOnAcceleratorMetricName, "The percentage of time spent at full acceleration", 
            Quantity.Ratio, Unit.Percent, 0)]
        public static Scalar TimeOnAccelerator()
        {
            Channel throttle = Resolve("Accelerator", Quantity.Ratio);
            TimeInRange timeInThrottleRange = DordaVio.DataAnalysis.Statistics.TimeInRange(
                throttle,
                new double[] { MaxThrottleThreshold, Double.MaxValue },
                InterpolationMode.Connected);
            return timeInThrottleRange[0] / DordaVio.DataAnalysis.Statistics.TimeDifference();
        }

        /// <summary>
        /// Shared helper for the Max metrics: it resolves the alias with the requested quantity and
        /// returns the channel's maximum.
        /// </summary>
        private static Scalar Max(string channelAlias, Quantity quantity)
        {
            Channel channel = Resolve(channelAlias, quantity);
            return DordaVio.DataAnalysis.Statistics.Max(channel);
        }

        /// <summary>
        /// Shared helper for the Min metrics: it resolves the alias in the same way and returns the
        /// channel's minimum.
        /// </summary>
        private static Scalar Min(string channelAlias, Quantity quantity)
        {
            Channel channel = Resolve(channelAlias, quantity);
            return DordaVio.DataAnalysis.Statistics.Min(channel);
        }

        /// <summary>
        /// Maps an alias to a channel. If the resolver returns properties and their channel name
        /// has the requested quantity, it uses that resolved name. Otherwise, when the properties
        /// are null or the quantity differs, it asks for a channel named exactly like the alias
        /// with the requested quantity. Reading the ChannelAliasResolver property here can throw
        /// InvalidOperationException when the container is unavailable.
        /// </summary>
        private static Channel Resolve(string channelAlias, Quantity quantity)
        {
            Channel result = null;
            ChannelDisplayProperties properties = ChannelAliasResolver.Resolve(channelAlias);
            if(properties != null)
            {
                // The quantity check keeps a resolved channel of the wrong kind from being used.
                // For example, if "Speed" resolved to a length channel, the result would instead
                // be the channel literally named "Speed" as a velocity.
                if(properties.Name.Quantity == quantity)
                {
                    result = Channel.GetChannel(properties.Name);
                }
                else
                {
                    result = Channel.GetChannel(channelAlias, quantity);
                }
            }
            else
            {
                result = Channel.GetChannel(channelAlias, quantity);
            }
            return result;
        }
    }
}
