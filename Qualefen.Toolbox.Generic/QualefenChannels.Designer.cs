using System;
using System.Drawing;
using DordaVio;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using Qualefen.UI.Comparers;
using Qualefen.Toolbox.Assets;

namespace Qualefen.Toolbox.Generic
{
    /// <summary>
    ///    Defines Qualefen-specific DataItemName display settings.
    /// </summary>
    internal static class QualefenChannels
    {
        internal static readonly ChannelDisplayProperties[] Channels = new ChannelDisplayProperties[]{
            new ChannelDisplayProperties("ABS Active", "ABS Active", string.Empty, 0, Color.Blue, DoubleComparers.LowerIsBetter),
            new ChannelDisplayProperties("Accelerator", "Accelerator", Quantity.Percent, Unit.Percent, Unit.Percent, Unit.Percent, 0, Color.LimeGreen, DoubleComparers.HigherIsBetter, true, false, true, new Range(-5d, 105d), null, null, null),
            new ChannelDisplayProperties("Altitude", "Altitude", Quantity.Length, Unit.Millimetre, Unit.Metre, Unit.Millimetre, 1, Color.Blue),
            new ChannelDisplayProperties("Battery Voltage", "Battery Voltage", Quantity.Voltage, Unit.Millivolt, Unit.Millivolt, Unit.Millivolt, 1, Color.Blue, DoubleComparers.HigherIsBetter),
            new ChannelDisplayProperties("Beacon", "Beacon", string.Empty, 0, Color.Blue),
            new ChannelDisplayProperties("Boost Pressure Ind", "Boost Pressure Ind", Quantity.Percent, Unit.Percent, Unit.Percent, Unit.Percent, 0, Color.Blue, DoubleComparers.HigherIsBetter),
            new ChannelDisplayProperties("Brake", "Brake", Quantity.Percent, Unit.Percent, Unit.Percent, Unit.Percent, 0, Color.OrangeRed, DoubleComparers.HigherIsBetter, true, false, true, new Range(-5d, 105d), null, null, null),
            new ChannelDisplayProperties("Clutch Pos", "Clutch Pos", Quantity.Percent, Unit.Percent, Unit.Percent, Unit.Percent, 0, Color.Blue),
            new ChannelDisplayProperties("Corner Exit Setting", "Corner Exit Setting", string.Empty, 0, Color.Blue),
            new ChannelDisplayProperties("Corner Radius", "Corner Radius", Quantity.Length, Unit.Millimetre, Unit.Metre, Unit.Millimetre, 1, Color.Blue, DoubleComparers.HigherIsBetter),
            new ChannelDisplayProperties("Corrected Distance", "Map Distance", Quantity.Length, Unit.Millimetre, Unit.Metre, Unit.Millimetre, 1, Color.Blue),
            new ChannelDisplayProperties("Distance", "Outing Distance", Quantity.Length, Unit.Millimetre, Unit.Metre, Unit.Millimetre, 1, Color.LimeGreen),
            new ChannelDisplayProperties("Elapsed Lap Time", "Elapsed Lap Time", Quantity.Time, Unit.Second, Unit.Second, Unit.Second, (int)ToolboxAssets.TimeSecondsPrecision, Color.LimeGreen),
            new ChannelDisplayProperties("Engine Oil Pressure", "Oil Pressure", Quantity.Pressure, Unit.KiloPascal, Unit.Millibar, Unit.Millibar, 1, Color.Blue, DoubleComparers.HigherIsBetter),
            new ChannelDisplayProperties("Engine Oil Temperature", "Oil Temp", Quantity.Temperature, Unit.Centigrade, Unit.Kelvin, Unit.Centigrade, 0, Color.Blue, DoubleComparers.LowerIsBetter),
            new ChannelDisplayProperties("Engine Speed Request", "Engine Speed Request", Quantity.AngleRate, Unit.RadianPerSecond, Unit.RadianPerSecond, Unit.RadianPerSecond, 0, Color.Blue, DoubleComparers.HigherIsBetter),
            new ChannelDisplayProperties("Engine Torqure Request", "Engine Torque Request", string.Empty, 0, Color.Blue, DoubleComparers.HigherIsBetter),
            new ChannelDisplayProperties("Fuel Capacity", "Fuel Capacity", Quantity.Mass, Unit.Kilogram, Unit.KilogramsPerHour, Unit.KilogramsPerMinute, 1, Color.Blue, DoubleComparers.HigherIsBetter),
            new ChannelDisplayProperties("Fuel Level", "Fuel Level", Quantity.Percent, Unit.Percent, Unit.Percent, Unit.Percent, 0, Color.Blue, DoubleComparers.HigherIsBetter),
            new ChannelDisplayProperties("Gear", "Gear", string.Empty, 0, Color.Black),
            new ChannelDisplayProperties("Gear Number", "Gear Number", string.Empty, 0, Color.Black),
            new ChannelDisplayProperties("GPS Fix", "GPS Fix", string.Empty, 0, Color.Blue),
            new ChannelDisplayProperties("Heading", "Gated Heading", Quantity.Angle, Unit.Degree, Unit.Degree, Unit.Degree, 0, Color.Blue, null, true, false, true, new Range(0d, 360d), null, null, null),
            new ChannelDisplayProperties("Infotain Op Mode", "Infotain Op Mode", string.Empty, 0, Color.Blue),
            new ChannelDisplayProperties("Intake Boost Pressure", "Intake Boost Pressure", Quantity.Pressure, Unit.KiloPascal, Unit.Millibar, Unit.Millibar, 1, Color.Blue, DoubleComparers.HigherIsBetter),
            new ChannelDisplayProperties("Lap Distance", "Lap Distance", Quantity.Length, Unit.Millimetre, Unit.Metre, Unit.Millimetre, 1, Color.LimeGreen),
            new ChannelDisplayProperties("Lateral G", "Lateral Acceleration", Quantity.Acceleration, Unit.g, Unit.g, Unit.g, 1, Color.Blue, DoubleComparers.HigherAbsIsBetter, true, false, true, new Range(-3d, 3d), null, null, null),
            new ChannelDisplayProperties("Latitude", "Latitude", Quantity.Angle, Unit.Degree, Unit.Degree, Unit.Degree, 3, Color.Blue),
            new ChannelDisplayProperties("LF Tire Pressure", "LF Tyre Pressure", Quantity.Pressure, Unit.KiloPascal, Unit.Millibar, Unit.Millibar, 1, Color.Gray, DoubleComparers.HigherIsBetter),
            new ChannelDisplayProperties("LF Tire Air Temperature", "LF Tyre Temp", Quantity.Temperature, Unit.Centigrade, Unit.Kelvin, Unit.Centigrade, 1, Color.Black, DoubleComparers.LowerIsBetter),
            new ChannelDisplayProperties("Longitude", "Longitude", Quantity.Angle, Unit.Degree, Unit.Degree, Unit.Degree, 3, Color.Blue),
            new ChannelDisplayProperties("Longitudinal G", "Longitudinal Acceleration", Quantity.Acceleration, Unit.g, Unit.g, Unit.g, 2, Color.Blue, DoubleComparers.HigherAbsIsBetter, true, false, true, new Range(-3d, 1.5), null, null, null),
            new ChannelDisplayProperties("LR Tire Pressure", "LR Tyre Pressure", Quantity.Pressure, Unit.KiloPascal, Unit.Millibar, Unit.Millibar, 1, Color.Gray, DoubleComparers.HigherIsBetter),
            new ChannelDisplayProperties("LR Tire Air Temperature", "LR Tyre Temp", Quantity.Temperature, Unit.Centigrade, Unit.Kelvin, Unit.Centigrade, 1, Color.Black, DoubleComparers.LowerIsBetter),
            new ChannelDisplayProperties("Map Index", "Map Index", Quantity.Length, Unit.Millimetre, Unit.Metre, Unit.Millimetre, 1, Color.Blue),
            new ChannelDisplayProperties("Map Position D", "Lap Distance", Quantity.Length, Unit.Millimetre, Unit.Metre, Unit.Millimetre, 1, Color.Blue),
            new ChannelDisplayProperties("Odometer Distance", "Odometer Distance", Quantity.Length, Unit.Kilometre, Unit.Mile, Unit.Mile, 1, Color.Blue),
            new ChannelDisplayProperties("Raw Heading", "Heading", Quantity.Angle, Unit.Degree, Unit.Degree, Unit.Degree, 0, Color.Blue, null, true, false, true, new Range(0d, 360d), null, null, null),
            new ChannelDisplayProperties("RF Tire Pressure", "RF Tyre Pressure", Quantity.Pressure, Unit.KiloPascal, Unit.Millibar, Unit.Millibar, 1, Color.Gray, DoubleComparers.HigherIsBetter),
            new ChannelDisplayProperties("RF Tire Air Temperature", "RF Tyre Temp", Quantity.Temperature, Unit.Centigrade, Unit.Kelvin, Unit.Centigrade, 1, Color.Black, DoubleComparers.LowerIsBetter),
            new ChannelDisplayProperties("RPM", "RPM", Quantity.AngleRate, Unit.RadianPerSecond, Unit.RadianPerSecond, Unit.RadianPerSecond, 0, Color.Tomato, DoubleComparers.HigherIsBetter),
            new ChannelDisplayProperties("RR Tire Pressure", "RR Tyre Pressure", Quantity.Pressure, Unit.KiloPascal, Unit.Millibar, Unit.Millibar, 1, Color.Gray, DoubleComparers.HigherIsBetter),
            new ChannelDisplayProperties("RR Tire Air Temperature", "RR Tyre Temp", Quantity.Temperature, Unit.Centigrade, Unit.Kelvin, Unit.Centigrade, 1, Color.Black, DoubleComparers.LowerIsBetter),
            new ChannelDisplayProperties("Speed", "Speed", Quantity.Speed, Unit.Mph, Unit.Kph, Unit.Kph, 1, Color.CornflowerBlue, DoubleComparers.HigherIsBetter, true, false, true, new Range(0, 200), new Range(0, 300), null, null),
            new ChannelDisplayProperties("Speed Control Response", "Speed Control Response", string.Empty, 0, Color.Blue),
            new ChannelDisplayProperties("Speed Request Intervention", "Speed Request Intervention", string.Empty, 0, Color.Blue),
            new ChannelDisplayProperties("Steering 1 Switch", "Steering 1 Switch", string.Empty, 0, Color.Blue),
            new ChannelDisplayProperties("Steering 2 Switch", "Steering 2 Switch", string.Empty, 0, Color.Blue),
            new ChannelDisplayProperties("Steering Angle", "Steering Angle", Quantity.Angle, Unit.Degree, Unit.Degree, Unit.Degree, 1, Color.CornflowerBlue, null, true, false, true, new Range(-300d, 300d), null, null, null),
            new ChannelDisplayProperties("System Backup Power Enabled", "System Backup Power Enabled", string.Empty, 0, Color.Blue, null),
            new ChannelDisplayProperties("System Backup Power Mode", "System Backup Power Mode", string.Empty, 0, Color.Blue, null),
            new ChannelDisplayProperties("Time Delta", "Time Delta", Quantity.Time, Unit.Second, Unit.Second, Unit.Second, (int)ToolboxAssets.TimeSecondsPrecision, Color.CornflowerBlue, DoubleComparers.LowerIsBetter, true, true),
            new ChannelDisplayProperties("Traction Control Active", "Traction Control Active", string.Empty, 0, Color.Blue, DoubleComparers.LowerIsBetter),
            new ChannelDisplayProperties("Transmission Oil Temperature", "Trans Oil Temp", Quantity.Temperature, Unit.Centigrade, Unit.Kelvin, Unit.Centigrade, 0, Color.Blue, DoubleComparers.LowerIsBetter),
            new ChannelDisplayProperties("Transport Storage Mode", "Transport Storage Mode", string.Empty, 0, Color.Blue),
            new ChannelDisplayProperties("Valet Mode", "Valet Mode", string.Empty, 0, Color.Blue),
            new ChannelDisplayProperties("Vehicle Stability Active", "Vehicle Stability Active", string.Empty, 0, Color.Blue),
            new ChannelDisplayProperties("Vertical G", "Vertical Acceleration", Quantity.Acceleration, Unit.g, Unit.g, Unit.g, 2, Color.Blue),
            new ChannelDisplayProperties("Water Temperature", "Coolant Temp", Quantity.Temperature, Unit.Centigrade, Unit.Kelvin, Unit.Centigrade, 0, Color.Blue, DoubleComparers.LowerIsBetter),
        };


        internal static readonly DisplayGroup[] CornersPageChannels =
            new DisplayGroup[]
            {
                new DisplayGroup(Generic.Properties.Resources.CornersPageChannels_Driver,  new DataItemNameCollection(new[] {
                    "Accelerator", "Brake", "Steering Angle" })), 
                new DisplayGroup(Generic.Properties.Resources.CornersPageChannels_Car,
                    new DataItemNameCollection(new[] {
                        "Speed",
                        "Gear Number",
                        "Time Delta" }) ),

            };

    }
}
