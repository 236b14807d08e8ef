/*
 * Gives each quantity a fixed integer from 0 to 29 and, through its attribute, a display name and
 * two units; the units differ where a quantity has both a metric and an imperial or US unit, such
 * as Metre and Feet, and repeat where it has one, such as Second. Because aliases share a value,
 * code that compares or indexes by the value can't tell them apart.
 */
namespace DordaVio
{
    /// <summary>
    /// The physical quantity a value measures. UnitsDatabase indexes its tables by the integer value,
    /// so the values run from 0 without holes, and each field carries its <see cref="QuantityAttribute"/>.
    /// Names that callers use for the same quantity are aliases with the same value and attribute.
    /// </summary>
    public enum Quantity
    {
        /// <summary>
        /// No physical quantity: the value's unit is free text (the user unit).
        /// </summary>
        [Quantity("user defined", Unit.UserDefined, Unit.UserDefined)]
        UserType = 0,
        [Quantity("user defined", Unit.UserDefined, Unit.UserDefined)]
        None = UserType,
        /// <summary>
        /// None through String are all 0, so any of them selects the user-defined entry.
        /// </summary>
        [Quantity("user defined", Unit.UserDefined, Unit.UserDefined)]
        Unknown = UserType,
        [Quantity("user defined", Unit.UserDefined, Unit.UserDefined)]
        Undefined = UserType,
        [Quantity("user defined", Unit.UserDefined, Unit.UserDefined)]
        Unspecified = UserType,
        [Quantity("user defined", Unit.UserDefined, Unit.UserDefined)]
        Invalid = UserType,
        [Quantity("user defined", Unit.UserDefined, Unit.UserDefined)]
        Unitless = UserType,
        [Quantity("user defined", Unit.UserDefined, Unit.UserDefined)]
        Dimensionless = UserType,
        [Quantity("user defined", Unit.UserDefined, Unit.UserDefined)]
        SCALAR = UserType,
        [Quantity("user defined", Unit.UserDefined, Unit.UserDefined)]
        String = UserType,

        /// <summary>
        /// Distance and Altitude share 1 with Length and carry the same attribute.
        /// </summary>
        [Quantity("length", Unit.Metre, Unit.Feet)]
        Length = 1,
        [Quantity("length", Unit.Metre, Unit.Feet)]
        Distance = Length,
        [Quantity("length", Unit.Metre, Unit.Feet)]
        Altitude = Length,
        [Quantity("volume", Unit.Litre, Unit.USGallon)]
        Volume = 2,
        [Quantity("velocity", Unit.Kph, Unit.Mph)]
        Velocity = 3,
        [Quantity("velocity", Unit.Kph, Unit.Mph)]
        Speed = Velocity,
        [Quantity("temperature", Unit.Centigrade, Unit.Fahrenheit)]
        Temperature = 4,
        /// <summary>
        /// Kept apart from Temperature at 4: it uses the delta units, not the absolute ones.
        /// </summary>
        [Quantity("relative temperature", Unit.DeltaCentigrade, Unit.DeltaFahrenheit)]
        RelativeTemperature = 5,
        /// <summary>
        /// Time, Angle and AngularVelocity give the same unit twice.
        /// </summary>
        [Quantity("time", Unit.Second, Unit.Second)]
        Time = 6,
        [Quantity("angle", Unit.Degree, Unit.Degree)]
        Angle = 7,
        [Quantity("angular velocity", Unit.Rpm, Unit.Rpm)]
        AngularVelocity = 8,
        [Quantity("angular velocity", Unit.Rpm, Unit.Rpm)]
        AngleRate = AngularVelocity,
        [Quantity("pressure", Unit.Bar, Unit.Psi)]
        Pressure = 9,
        /// <summary>
        /// Acceleration uses g for both units.
        /// </summary>
        [Quantity("acceleration", Unit.g, Unit.g)]
        Acceleration = 10,
        [Quantity("voltage", Unit.Volt, Unit.Volt)]
        Voltage = 11,
        /// <summary>
        /// ElectricPotential and AnalogVoltage are aliases of Voltage at 11.
        /// </summary>
        [Quantity("voltage", Unit.Volt, Unit.Volt)]
        ElectricPotential = Voltage,
        [Quantity("voltage", Unit.Volt, Unit.Volt)]
        AnalogVoltage = Voltage,
        /// <summary>
        /// VoltageRatio at 12 is separate from Voltage at 11, with millivolts per volt for both
        /// units.
        /// </summary>
        [Quantity("voltage ratio", Unit.MillivoltsPerVolt, Unit.MillivoltsPerVolt)]
        VoltageRatio = 12,
        [Quantity("current", Unit.Amp, Unit.Amp)]
        Current = 13,
        [Quantity("data size", Unit.Bytes, Unit.Bytes)]
        DataSize = 14,
        [Quantity("data rate", Unit.BytesPerSecond, Unit.BytesPerSecond)]
        DataRate = 15,
        [Quantity("mass", Unit.Kilogram, Unit.Pound)]
        Mass = 16,
        /// <summary>
        /// MassFlowRate is per hour in both systems: KilogramsPerHour and PoundsPerHour.
        /// </summary>
        [Quantity("mass flow rate", Unit.KilogramsPerHour, Unit.PoundsPerHour)]
        MassFlowRate = 17,
        [Quantity("force", Unit.Newton, Unit.PoundForce)]
        Force = 18,
        [Quantity("torque", Unit.NewtonMetre, Unit.PoundForceFoot)]
        Torque = 19,
        /// <summary>
        /// UnitOne, Ratio and Percent share 20; the unit is Percent for all three.
        /// </summary>
        [Quantity("ratio", Unit.Percent, Unit.Percent)]
        UnitOne = 20,
        [Quantity("ratio", Unit.Percent, Unit.Percent)]
        Ratio = UnitOne,
        [Quantity("ratio", Unit.Percent, Unit.Percent)]
        Percent = UnitOne,
        /// <summary>
        /// FuelConsumption pairs KilometrePerLitre with USMpg, a distance-per-volume unit in each
        /// system.
        /// </summary>
        [Quantity("fuel consumption", Unit.KilometrePerLitre, Unit.USMpg)]
        FuelConsumption = 21,
        [Quantity("power", Unit.Kilowatt, Unit.Horsepower)]
        Power = 22,
        [Quantity("energy", Unit.Kilojoule, Unit.Kilojoule)]
        Energy = 23,
        /// <summary>
        /// TimeUTC is an alias of UnixTime at 24, measured in UnixSeconds.
        /// </summary>
        [Quantity("unix time", Unit.UnixSeconds, Unit.UnixSeconds)]
        UnixTime = 24,
        [Quantity("unix time", Unit.UnixSeconds, Unit.UnixSeconds)]
        TimeUTC = UnixTime,
        [Quantity("resistance", Unit.Ohm, Unit.Ohm)]
        Resistance = 25,
        [Quantity("frequency", Unit.Hertz, Unit.Hertz)]
        Frequency = 26,
        [Quantity("angular acceleration", Unit.Degreeps_2, Unit.Degreeps_2)]
        AngularAcceleration = 27,
        [Quantity("area", Unit.SquareMetre, Unit.SquareFoot)]
        Area = 28,
        /// <summary>
        /// The highest value; a new quantity takes 30 so the values stay without holes, and needs
        /// its attribute like every other field.
        /// </summary>
        [Quantity("volumetric flow rate", Unit.LitresPerMinute, Unit.USGallonsPerMinute)]
        VolumetricFlowRate = 29
    }
}
