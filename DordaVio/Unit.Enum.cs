/*
 * Defines every unit of measure as one enum, grouped by physical quantity. Each member carries a
 * Unit attribute with its Quantity, display name and symbol, and, for any unit other than the
 * group's base unit, the numbers that relate it to that base unit. Each group opens with its base
 * unit set to 0, and the members after it count up 1, 2, 3 on their own, so the same integer
 * recurs in every group and a Unit value is only meaningful alongside its Quantity. The factors
 * are UnitConverter constants, expressions built from those constants, or literals written in
 * place.
 */
namespace DordaVio
{
    /// <summary>
    /// Many members share a numeric value: Metre, Metre_3 and Kelvin are all 0, and Feet, Litre and
    /// Centigrade are all 1. Because of this, ToString or Enum.GetName on a value may return a name
    /// from another quantity, and two such members cannot both be case labels in one switch. To
    /// reach a member's Unit attribute, get its field by name, not by its value.
    /// </summary>
    public enum Unit
    {
        /// <summary>
        /// At -1, Default falls outside every group's 0-based range and has no Unit attribute, so
        /// it can never equal a real unit.
        /// </summary>
        Default = -1,
        /// <summary>
        /// SI has no attribute and is numerically equal to every base unit, so SI == Metre and SI
        /// == Kelvin are both true; it means "the base unit" of whatever quantity is in hand.
        /// </summary>
        SI = 0,
		/// <summary>
		/// UserDefined is also 0 and is the only member tagged Quantity.UserType.
		/// </summary>
		[Unit(Quantity.UserType, "user defined", "user")]
		UserDefined = 0,

		/// <summary>
		/// Base units use the short attribute form with no factor, and the rest of the group is
		/// scaled against them. Numbering restarts here, so Feet is 1 and Yard is 10. Inserting a
		/// member mid-group shifts the value of every later member in that group, so any integer
		/// form of these values kept elsewhere would stop matching; appending at the group's end
		/// does not.
		/// </summary>
		[Unit(Quantity.Length, "metres", "m")]
		Metre = 0,
		[Unit(Quantity.Length, "feet", UnitConverter.FeetInMetres, "ft")]
		Feet,
		[Unit(Quantity.Length, "inches", UnitConverter.InchInMetres, "in")]
		Inch,
		[Unit(Quantity.Length, "miles", UnitConverter.MileInMetres, "mile")]
		Mile,
		[Unit(Quantity.Length, "kilometres", UnitConverter.KilometreInMetres, "km")]
		Kilometre,
		[Unit(Quantity.Length, "millimetres", UnitConverter.MillimetreInMetres, "mm")]
		Millimetre,
		[Unit(Quantity.Length, "nautical mile", UnitConverter.NauticalMileInMetres, "n.m.")]
		NauticalMile,
		[Unit(Quantity.Length, "fathom", UnitConverter.FathomInMetres, "fthm")]
		Fathom,
		[Unit(Quantity.Length, "micrometre", UnitConverter.MicrometreInMetres, "µm")]
		Micrometre,
		[Unit(Quantity.Length, "centimetre", UnitConverter.CentimetreInMetres, "cm")]
		Centimetre,
		[Unit(Quantity.Length, "yard", UnitConverter.YardInMetres, "yd")]
		Yard,

		/// <summary>
		/// Volume restarts at 0, so Litre is 1, the same value as Feet.
		/// </summary>
		[Unit(Quantity.Volume, "cubic metres", "m³")]
		Metre_3 = 0,
		[Unit(Quantity.Volume, "litre", UnitConverter.LitreInCubicMetres, "ltr")]
		Litre,
		[Unit(Quantity.Volume, "gallon", UnitConverter.GallonInCubicMetres, "gal")]
		Gallon,
		[Unit(Quantity.Volume, "US gallon", UnitConverter.USGallonInCubicMetres, "USgal")]
		USGallon,
		[Unit(Quantity.Volume, "US pint", UnitConverter.USPintInCubicMetres, "USpint")]
		USPint,
		[Unit(Quantity.Volume, "cubic centimetre", UnitConverter.cubicCentimetreInCubicMetres, "cc")]
		CC,
		[Unit(Quantity.Volume, "cubic inch", UnitConverter.CubicInchInCubicMetres, "in³")]
		CubicInch,
		[Unit(Quantity.Volume, "cubic foot", UnitConverter.CubicFootInCubicMetres, "ft³")]
		CubicFoot,

		[Unit(Quantity.Velocity, "metres per second", "m/s")]
		Mps = 0,
		[Unit(Quantity.Velocity, "miles per hour", UnitConverter.MilePerHourInMetresPerSecond, "mph")]
		Mph,
		/// <summary>
		/// Fps can reuse the plain feet factor because both sides are per second: 1 ft/s relates to
		/// 1 m/s exactly as 1 ft relates to 1 m.
		/// </summary>
		[Unit(Quantity.Velocity, "feet per second", UnitConverter.FeetInMetres, "fps")]
		Fps,
		[Unit(Quantity.Velocity, "kilometres per hour", UnitConverter.KilometrePerHourInMetresPerSecond, "kph")]
		Kph,
		[Unit(Quantity.Velocity, "inches per second", UnitConverter.InchPerSecondInMetresPerSecond, "in/s")]
		Ips,
		[Unit(Quantity.Velocity, "millimetres per second", UnitConverter.MillimetrePerSecondInMetresPerSecond, "mm/s")]
		MMps,
		[Unit(Quantity.Velocity, "feet per minute", UnitConverter.FeetPerMinuteInMetresPerSecond, "ft/min")]
		Fpm,
		[Unit(Quantity.Velocity, "mach", UnitConverter.MachInMetresPerSecond, "M")]
		Mach,
		[Unit(Quantity.Velocity, "knots", UnitConverter.KnotsInMetresPerSecond, "KT")]
		Knot,

		[Unit(Quantity.Temperature, "kelvin", "K")]
		Kelvin = 0,
		/// <summary>
		/// Two numbers after the name give a scale and an offset. Centigrade keeps a scale of 1 and
		/// takes its shift from CToK.
		/// </summary>
		[Unit(Quantity.Temperature, "centigrade", 1, UnitConverter.CToK, "°C")]
		Centigrade,
		/// <summary>
		/// Read as kelvin = value × scale + offset, 32 °F gives 32 × 0.5555556 + 255.372222 ≈
		/// 273.15 K, and 212 °F gives about 373.15 K.
		/// </summary>
		[Unit(Quantity.Temperature, "fahrenheit", 0.5555556, 255.372222, "°F")]
		Fahrenheit,

		//Conversions between relative temperatures are simpler, so we override the standard conversion/scale for all of them
		[Unit(Quantity.RelativeTemperature, "delta kelvin", "dK")]
		DeltaKelvin = 0,
		/// <summary>
		/// DeltaCentigrade uses the same short form as the base DeltaKelvin, so a centigrade
		/// difference gets no scale or offset of its own.
		/// </summary>
		[Unit(Quantity.RelativeTemperature, "delta centigrade", "d°C")]
		DeltaCentigrade,
		/// <summary>
		/// The offset is 0 because offsets cancel when two temperatures are subtracted. A
		/// difference of 18 °F maps to 18 × 0.5555556 ≈ 10 with no 255.37 shift, unlike Fahrenheit
		/// above.
		/// </summary>
		[Unit(Quantity.RelativeTemperature, "delta fahrenheit", 0.5555556, 0, "d°F")]
		DeltaFahrenheit,

		[Unit(Quantity.Time, "seconds", "s")]
		Second = 0,
		[Unit(Quantity.Time, "minutes", UnitConverter.MinuteInSeconds, "min")]
		Minute,
		[Unit(Quantity.Time, "hours", UnitConverter.HourInSeconds, "hour")]
		Hour,
		[Unit(Quantity.Time, "microseconds", UnitConverter.MicrosecondInSeconds, "µs")]
		Microsecond,
		[Unit(Quantity.Time, "milliseconds", UnitConverter.MillisecondInSeconds, "ms")]
		Millisecond,
		[Unit(Quantity.Time, "nanoseconds", UnitConverter.NanosecondInSeconds, "ns")]
		Nanosecond,

		[Unit(Quantity.Angle, "radians", "rad")]
		Radian = 0,
		[Unit(Quantity.Angle, "degrees", UnitConverter.DegreeInRadians, "°")]
		Degree,
		/// <summary>
		/// DegreeATDC shares Degree's scale and has no offset, so for a given number it converts
		/// exactly as Degree does.
		/// </summary>
		[Unit(Quantity.Angle, "degrees after top dead centre", UnitConverter.DegreeInRadians, "° ATDC")]
		DegreeATDC,
		/// <summary>
		/// DegreeBTDC adds an offset of -4π radians, which is -720 degrees, on top of the same
		/// degree scale.
		/// </summary>
		[Unit(Quantity.Angle, "degrees before top dead centre", UnitConverter.DegreeInRadians, -4 * System.Math.PI, "° BTDC")]
		DegreeBTDC,

		[Unit(Quantity.AngularVelocity, "radians per second", "rad/s")]
		RadianPerSecond = 0,
		[Unit(Quantity.AngularVelocity, "revs per minute", UnitConverter.RpmToRps, "rpm")]
		Rpm,
		/// <summary>
		/// One revolution is 2π radians, so 1 rps is 2π rad/s.
		/// </summary>
		[Unit(Quantity.AngularVelocity, "revs per second", UnitConverter.TwoPI, "rps")]
		Rps,
		[Unit(Quantity.AngularVelocity, "degrees per second", UnitConverter.DegreeInRadians, "°/s")]
		DegreesPerSecond,
		/// <summary>
		/// The literal is 1000 × 2π / 60 ≈ 104.7197551, the radians per second in one thousand
		/// revolutions per minute.
		/// </summary>
		[Unit(Quantity.AngularVelocity, "krevs per minute", 104.71975511965977, "krpm")]
		Krpm,
		/// <summary>
		/// The degree factor is multiplied by 1000 because a millisecond is a thousandth of a
		/// second: 1 °/ms is 1000 °/s.
		/// </summary>
		[Unit(Quantity.AngularVelocity, "degrees per millisecond", UnitConverter.DegreeInRadians*1000.0, "°/ms")]
		DegreesPerMillisecond,

		[Unit(Quantity.Pressure, "pascals", "Pa")]
		Pascal = 0,
		[Unit(Quantity.Pressure, "psi", UnitConverter.PsiInPascal, "psi")]
		Psi,
		[Unit(Quantity.Pressure, "inches of mercury", UnitConverter.InHgInPascal, "inHg")]
		InHg,
		[Unit(Quantity.Pressure, "bar", UnitConverter.BarInPascal, "bar")]
		Bar,
		[Unit(Quantity.Pressure, "millibar", UnitConverter.MilliBarInPascal, "mbar")]
		Millibar,
		[Unit(Quantity.Pressure, "kilopascals", UnitConverter.KiloPascalInPascal, "kPa")]
		KiloPascal,
		[Unit(Quantity.Pressure, "inches of water", UnitConverter.InH2OInPascal, "inH20")]
		InH2O,
		[Unit(Quantity.Pressure, "megapascals", UnitConverter.MegapascalInPascal, "MPa")]
		Megapascal,

		[Unit(Quantity.Acceleration, "metres per second squared", "m/s²")]
		Mps_2 = 0,
		[Unit(Quantity.Acceleration, "standard gravities", UnitConverter.GInMps_2, "G")]
		g,
		/// <summary>
		/// As with Fps, the time part is the same on both sides, so only the length factor is
		/// needed. MMps_2 below does the same with millimetres.
		/// </summary>
		[Unit(Quantity.Acceleration, "feet per second squared", UnitConverter.FeetInMetres, "fps²")]
		Fps_2,
		[Unit(Quantity.Acceleration, "millimetres per second squared", UnitConverter.MillimetreInMetres, "mm/sec²")]
		MMps_2,

		[Unit(Quantity.Voltage, "volts", "V")]
		Volt = 0,
		[Unit(Quantity.Voltage, "millivolts", UnitConverter.MillivoltInVolt, "mV")]
		Millivolt,
		[Unit(Quantity.Voltage, "microvolts", UnitConverter.MicrovoltInVolt, "µV")]
		Microvolt,
		[Unit(Quantity.Voltage, "kilovolts", UnitConverter.KilovoltInVolt, "kV")]
		Kilovolt,

		[Unit(Quantity.VoltageRatio, "volts per volt", "V/V")]
		VoltsPerVolt = 0,
		/// <summary>
		/// The denominator stays a volt, so each ratio reuses the matching voltage prefix factor
		/// unchanged.
		/// </summary>
		[Unit(Quantity.VoltageRatio, "millivolts per volt", UnitConverter.MillivoltInVolt, "mV/V")]
		MillivoltsPerVolt,
		[Unit(Quantity.VoltageRatio, "microvolts per volt", UnitConverter.MicrovoltInVolt, "µV/V")]
		MicrovoltsPerVolt,
		[Unit(Quantity.VoltageRatio, "kilovolts per volt", UnitConverter.KilovoltInVolt, "kV/V")]
		KilovoltsPerVolt,

		[Unit(Quantity.Current, "amps", "A")]
		Amp = 0,
		[Unit(Quantity.Current, "milliamps", UnitConverter.MilliampInAmpere, "mA")]
		Milliamp,
		[Unit(Quantity.Current, "microamps", UnitConverter.MicroampInAmpere, "µA")]
		Microamp,

		[Unit(Quantity.DataSize, "bytes", "B")]
		Bytes = 0,
		/// <summary>
		/// Decimal multiples run from Bits (1) to Yottabytes (9), and the binary ones continue from
		/// 10.
		/// </summary>
		[Unit(Quantity.DataSize, "bits", UnitConverter.BitInBytes, "b")]
		Bits,
		[Unit(Quantity.DataSize, "kilobytes", UnitConverter.KilobyteInBytes, "kB")]
		Kilobytes,
		[Unit(Quantity.DataSize, "megabytes", UnitConverter.MegabyteInBytes, "MB")]
		Megabytes,
		[Unit(Quantity.DataSize, "gigabytes", UnitConverter.GigabyteInBytes, "GB")]
		Gigabytes,
		[Unit(Quantity.DataSize, "terabytes", UnitConverter.TerabyteInBytes, "TB")]
		Terabytes,
		[Unit(Quantity.DataSize, "petabytes", UnitConverter.PetabyteInBytes, "PB")]
		Petabytes,
		[Unit(Quantity.DataSize, "exabytes", UnitConverter.ExabyteInBytes, "EB")]
		Exabytes,
		[Unit(Quantity.DataSize, "zettabytes", UnitConverter.ZettabyteInBytes, "ZB")]
		Zettabytes,
		[Unit(Quantity.DataSize, "yottabytes", UnitConverter.YottabyteInBytes, "YB")]
		Yottabytes,

		/// <summary>
		/// Kibibytes through Yobibytes continue counting from Yottabytes, so adding a decimal unit
		/// above would renumber every binary unit.
		/// </summary>
		[Unit(Quantity.DataSize, "kibibytes", UnitConverter.KibibyteInBytes, "KiB")]
		Kibibytes,
		[Unit(Quantity.DataSize, "mebibytes", UnitConverter.MebibyteInBytes, "MiB")]
		Mebibytes,
		[Unit(Quantity.DataSize, "gibibytes", UnitConverter.GibibyteInBytes, "GiB")]
		Gibibytes,
		[Unit(Quantity.DataSize, "tebibytes", UnitConverter.TebibyteInBytes, "TiB")]
		Tebibytes,
		[Unit(Quantity.DataSize, "pebibytes", UnitConverter.PebibyteInBytes, "PiB")]
		Pebibytes,
		[Unit(Quantity.DataSize, "exbiytes", UnitConverter.ExbibyteInBytes, "EiB")]
		Exbibytes,
		[Unit(Quantity.DataSize, "zebibytes", UnitConverter.ZebibyteInBytes, "ZiB")]
		Zebibytes,
		[Unit(Quantity.DataSize, "yobibytes", UnitConverter.YobibyteInBytes, "YiB")]
		Yobibytes,

		[Unit(Quantity.DataRate, "bytes per second", "B/s")]
		BytesPerSecond = 0,
		/// <summary>
		/// Data rates reuse the data size factors because both sides are per second.
		/// </summary>
		[Unit(Quantity.DataRate, "bits per second", UnitConverter.BitInBytes, "b/s")]
		BitsPerSecond,
		[Unit(Quantity.DataRate, "kilobytes per second", UnitConverter.KilobyteInBytes, "kB/s")]
		KilobytesPerSecond,
		[Unit(Quantity.DataRate, "megabytes per second", UnitConverter.MegabyteInBytes, "MB/s")]
		MegabytesPerSecond,
		[Unit(Quantity.DataRate, "gigabytes per second", UnitConverter.GigabyteInBytes, "GB/s")]
		GigabytesPerSecond,
		[Unit(Quantity.DataRate, "terabytes per second", UnitConverter.TerabyteInBytes, "TB/s")]
		TerabytesPerSecond,

		[Unit(Quantity.DataRate, "kibibytes per second", UnitConverter.KibibyteInBytes, "KiB/s")]
		KibibytesPerSecond,
		[Unit(Quantity.DataRate, "mebibytes per second", UnitConverter.MebibyteInBytes, "MiB/s")]
		MebibytesPerSecond,
		[Unit(Quantity.DataRate, "gibibytes per second", UnitConverter.GibibyteInBytes, "GiB/s")]
		GibibytesPerSecond,
		[Unit(Quantity.DataRate, "tebibytes per second", UnitConverter.TebibyteInBytes, "TiB/s")]
		TebibytesPerSecond,

		[Unit(Quantity.Mass, "kilograms", "kg")]
		Kilogram = 0,
		[Unit(Quantity.Mass, "milligrams", UnitConverter.MilligramInKilogram, "mg")]
		Milligram,
		[Unit(Quantity.Mass, "pounds", UnitConverter.PoundInKilogram, "lb")]
		Pound,
		[Unit(Quantity.Mass, "grams", UnitConverter.GramInKilogram, "g")]
		Gram,
		[Unit(Quantity.Mass, "tonnes", UnitConverter.TonneInKilogram, "tonne")]
		Tonne,
		[Unit(Quantity.Mass, "tons", UnitConverter.TonInKilogram, "ton")]
		Ton,
		[Unit(Quantity.Mass, "US tons", UnitConverter.USTonInKilogram, "USTon")]
		USTon,

		[Unit(Quantity.MassFlowRate, "kilograms per second", "kg/s")]
		KilogramsPerSecond = 0,
		/// <summary>
		/// Per-minute and per-hour rates use dedicated constants here, while the milligram and
		/// pound variants below divide the mass factor by the time factor.
		/// </summary>
		[Unit(Quantity.MassFlowRate, "kilograms per minute", UnitConverter.KilogramPerMinuteInKilogramsPerSecond, "kg/m")]
		KilogramsPerMinute,
		[Unit(Quantity.MassFlowRate, "kilograms per hour", UnitConverter.KilogramPerHourInKilogramsPerSecond, "kg/h")]
		KilogramsPerHour,
		[Unit(Quantity.MassFlowRate, "milligrams per second", UnitConverter.MilligramInKilogram, "mg/s")]
		MilligramsPerSecond,
		/// <summary>
		/// Dividing by MinuteInSeconds spreads the mass over a minute, so 60 mg/min comes out equal
		/// to 1 mg/s.
		/// </summary>
		[Unit(Quantity.MassFlowRate, "milligrams per minute", UnitConverter.MilligramInKilogram / UnitConverter.MinuteInSeconds, "mg/m")]
		MilligramsPerMinute,
		[Unit(Quantity.MassFlowRate, "milligrams per hour", UnitConverter.MilligramInKilogram / UnitConverter.HourInSeconds, "mg/h")]
		MilligramsPerHour,
		[Unit(Quantity.MassFlowRate, "pounds per second", UnitConverter.PoundInKilogram, "lb/s")]
		PoundsPerSecond,
		[Unit(Quantity.MassFlowRate, "pounds per minute", UnitConverter.PoundInKilogram / UnitConverter.MinuteInSeconds, "lb/m")]
		PoundsPerMinute,
		[Unit(Quantity.MassFlowRate, "pounds per hour", UnitConverter.PoundInKilogram / UnitConverter.HourInSeconds, "lb/h")]
		PoundsPerHour,

		[Unit(Quantity.Force, "newtons", "N")]
		Newton = 0,
		/// <summary>
		/// The factor is written as a literal rather than a UnitConverter constant.
		/// KilogramForceMetre reuses the same number because its metre factor is 1.
		/// </summary>
		[Unit(Quantity.Force, "kilogram force", 9.80665, "kgf")]
		KilogramForce,
		[Unit(Quantity.Force, "pound force", 4.4482216152605, "lbf")]
		PoundForce,
		[Unit(Quantity.Force, "tonne force", UnitConverter.TonneForceInNewton, "tonnef")]
		TonneForce,
		[Unit(Quantity.Force, "ton force", UnitConverter.TonForceInNewton, "tonf")]
		TonForce,
		[Unit(Quantity.Force, "US ton force", UnitConverter.USTonForceInNewton, "UStonf")]
		USTonForce,

		[Unit(Quantity.Torque, "newton metre", "Nm")]
		NewtonMetre = 0,
		[Unit(Quantity.Torque, "kilogram force metre", 9.80665, "kgfm")]
        KilogramForceMetre,
		/// <summary>
		/// Poundal foot, FootPoundalPerSecond and FootPoundal all carry the same literal, since
		/// torque, work per second and work share one factor here.
		/// </summary>
		[Unit(Quantity.Torque, "poundal foot", 0.04214011009380479, "pdl ft")]
        PoundalFoot,
		[Unit(Quantity.Torque, "pound-force foot", 1.3558179483314001, "lbf ft")]
        PoundForceFoot,

		[Unit(Quantity.UnitOne, "parts per one", "pp1")]
		PartsPerOne = 0,
		[Unit(Quantity.UnitOne, "percentage", UnitConverter.PercentInUnit, "%")]
		Percent,
		[Unit(Quantity.UnitOne, "parts per million", UnitConverter.PartsPerMillionInUnit, "ppm")]
		PartsPerMillion,
		[Unit(Quantity.UnitOne, "parts per thousand", UnitConverter.PartsPerThousandInUnit, "ppt")]
		PartsPerThousand,

		[Unit(Quantity.FuelConsumption, "metres per cubic metre", "m/m³")]
		MetrePerCubicMetre = 0,
		/// <summary>
		/// Fuel economy is distance over volume, so the factor is the length factor divided by the
		/// volume factor. Each of the three entries pairs one distance unit with one volume unit.
		/// </summary>
		[Unit(Quantity.FuelConsumption, "miles per US gallon", UnitConverter.MileInMetres / UnitConverter.USGallonInCubicMetres, "mpg")]
		USMpg,
		[Unit(Quantity.FuelConsumption, "kilometres per litre", UnitConverter.KilometreInMetres / UnitConverter.LitreInCubicMetres, "km/l")]
		KilometrePerLitre,
		[Unit(Quantity.FuelConsumption, "miles per gallon", UnitConverter.MileInMetres / UnitConverter.GallonInCubicMetres, "mpg (UK)")]
		Mpg,


		[Unit(Quantity.Power, "watt", "W")]
		Watt = 0,
		[Unit(Quantity.Power, "kilowatt", UnitConverter.KilowattInWatt, "kW")]
		Kilowatt,
		[Unit(Quantity.Power, "horsepower", UnitConverter.HorsepowerInWatt, "hp")]
		Horsepower,
		[Unit(Quantity.Power, "foot poundals per second", 0.04214011009380479, "ft pdl/s")]
        FootPoundalPerSecond,
		/// <summary>
		/// CaloriePerSecond and Calorie share 4.1868, and the kilo forms are exactly 1000 times
		/// that, 4186.8.
		/// </summary>
		[Unit(Quantity.Power, "calories per second", 4.1868, "cal/s")]
        CaloriePerSecond,
		[Unit(Quantity.Power, "kilocalories per second", 4186.8, "kcal/s")]
        KilocaloriePerSecond,

		[Unit(Quantity.Energy, "joule", "J")]
		Joule = 0,
		/// <summary>
		/// Energy per kilowatt hour is the kilowatt factor multiplied by the number of seconds in
		/// an hour.
		/// </summary>
		[Unit(Quantity.Energy, "kilowatt hour", UnitConverter.KilowattInWatt*UnitConverter.HourInSeconds, "kWh")]
        KilowattHour,
        [Unit(Quantity.Energy, "foot poundal", 0.04214011009380479, "ft pdl")]
        FootPoundal,
		[Unit(Quantity.Energy, "calorie", 4.1868, "cal")]
        Calorie,
		[Unit(Quantity.Energy, "kilocalorie", 4186.8, "kcal")]
        Kilocalorie,
		[Unit(Quantity.Energy, "kilojoule", 1000.0, "kJ")]
        Kilojoule,
		[Unit(Quantity.Energy, "megajoule", 1000000.0, "MJ")]
        Megajoule,

		/// <summary>
		/// UnixSeconds is the only member of its quantity, so nothing else converts against it.
		/// </summary>
		[Unit(Quantity.UnixTime, "unix seconds", "sec")]
		UnixSeconds = 0,

		[Unit(Quantity.Resistance, "ohm", "ohm")]
		Ohm = 0,
		[Unit(Quantity.Resistance, "mega ohm", UnitConverter.MegaOhmInOhms, "megaohm")]
		MegaOhm,
		/// <summary>
		/// KiloOhm and MilliOhm use plain literals, while MegaOhm uses a UnitConverter constant.
		/// </summary>
		[Unit(Quantity.Resistance, "kilo ohm", 1000.0, "kiloohm")]
        KiloOhm,
		[Unit(Quantity.Resistance, "milli ohm", 0.001, "milliohm")]
        MilliOhm,
		
		[Unit(Quantity.Frequency, "hertz", "Hz")]
		Hertz = 0,
		/// <summary>
		/// MegaHertz is declared before KiloHertz, so their values are 1 and 2 in that order.
		/// </summary>
		[Unit(Quantity.Frequency, "megahertz", 1000000.0, "MHz")]
        MegaHertz,
		[Unit(Quantity.Frequency, "kilohertz", 1000.0, "KHz")]
        KiloHertz,

		[Unit(Quantity.AngularAcceleration, "radians per second squared", "rad/s²")]
		Radianps_2 = 0,
		/// <summary>
		/// 0.0174532925199433 is π / 180, the radian size of one degree, written here as a literal
		/// instead of UnitConverter.DegreeInRadians.
		/// </summary>
		[Unit(Quantity.AngularAcceleration, "degrees per second squared", 0.0174532925199433, "deg/s²")]
        Degreeps_2,

		[Unit(Quantity.Area, "square metre", "m²")]
		SquareMetre = 0,
		/// <summary>
		/// Area factors are the squares of the linear factors written out: .0001 is 0.01², and
		/// .000001 is 0.001².
		/// </summary>
		[Unit(Quantity.Area, "square centimetre", .0001, "cm²")]
        SquareCentimetre,
		[Unit(Quantity.Area, "square millimetre", .000001, "mm²")]
        SquareMillimetre,
		[Unit(Quantity.Area, "square kilometre", 1000000.0, "km²")]
        SquareKilometre,
		/// <summary>
		/// 0.00064516 is 0.0254², square inches from the metre length of an inch.
		/// </summary>
		[Unit(Quantity.Area, "square inch", 0.00064516, "in²")]
        SquareInch,
		/// <summary>
		/// 0.3048² is 0.09290304, and the trailing digits are floating-point rounding of that
		/// product; the same holds for SquareYard (0.9144²) and SquareMile (1609.344²).
		/// </summary>
		[Unit(Quantity.Area, "square foot", 0.09290303999999998, "ft²")]
        SquareFoot,
		[Unit(Quantity.Area, "square yard", 0.8361273599999998, "yd²")]
        SquareYard,
		[Unit(Quantity.Area, "square mile", 2589988.1103359996, "mi²")]
        SquareMile,

		[Unit(Quantity.VolumetricFlowRate, "cubic metres per second", "m³/s")]
		CubicMetresPerSecond = 0,
		[Unit(Quantity.VolumetricFlowRate, "litres per second", UnitConverter.LitreInCubicMetres, "ltr/s")]
		LitresPerSecond,
		/// <summary>
		/// Per-minute and per-hour flows divide the volume factor by the time factor, so 60 ltr/min
		/// equals 1 ltr/s.
		/// </summary>
		[Unit(Quantity.VolumetricFlowRate, "litres per minute", UnitConverter.LitreInCubicMetres / UnitConverter.MinuteInSeconds, "ltr/min")]
		LitresPerMinute,
		[Unit(Quantity.VolumetricFlowRate, "litres per hour", UnitConverter.LitreInCubicMetres / UnitConverter.HourInSeconds, "ltr/hour")]
		LitresPerHour,
		[Unit(Quantity.VolumetricFlowRate, "gallons per second", UnitConverter.GallonInCubicMetres, "gal/s")]
		GallonsPerSecond,
		[Unit(Quantity.VolumetricFlowRate, "gallons per minute", UnitConverter.GallonInCubicMetres / UnitConverter.MinuteInSeconds, "gal/min")]
		GallonsPerMinute,
		[Unit(Quantity.VolumetricFlowRate, "gallons per hour", UnitConverter.GallonInCubicMetres / UnitConverter.HourInSeconds, "gal/hour")]
		GallonsPerHour,
		[Unit(Quantity.VolumetricFlowRate, "US gallons per second", UnitConverter.USGallonInCubicMetres, "USgal/s")]
		USGallonsPerSecond,
		[Unit(Quantity.VolumetricFlowRate, "US gallons per minute", UnitConverter.USGallonInCubicMetres / UnitConverter.MinuteInSeconds, "USgal/min")]
		USGallonsPerMinute,
		[Unit(Quantity.VolumetricFlowRate, "US gallons per hour", UnitConverter.USGallonInCubicMetres / UnitConverter.HourInSeconds, "USgal/hour")]
		USGallonsPerHour,
		[Unit(Quantity.VolumetricFlowRate, "cubic inches per second", UnitConverter.CubicInchInCubicMetres, "in³/s")]
		CubicInchesPerSecond,
		[Unit(Quantity.VolumetricFlowRate, "cubic centimetres per second", UnitConverter.cubicCentimetreInCubicMetres, "cm³/s")]
		CubicCentimetresPerSecond,
		[Unit(Quantity.VolumetricFlowRate, "cubic feet per minute", UnitConverter.CubicFootInCubicMetres / UnitConverter.MinuteInSeconds, "ft³/min")]
		CubicFeetPerMinute,
		[Unit(Quantity.VolumetricFlowRate, "cubic feet per hour", UnitConverter.CubicFootInCubicMetres / UnitConverter.HourInSeconds, "ft³/hour")]
		CubicFeetPerHour,
		/// <summary>
		/// The base volume factor is 1, so cubic metres per hour needs only 1.0 divided by the
		/// seconds in an hour.
		/// </summary>
		[Unit(Quantity.VolumetricFlowRate, "cubic metres per hour", 1.0 / UnitConverter.HourInSeconds, "m³/hour")]
		CubicMetresPerHour,
		/// <summary>
		/// Flow rates in the smallest units come last and rest on their own UnitConverter
		/// constants.
		/// </summary>
		[Unit(Quantity.VolumetricFlowRate, "microlitres per second", UnitConverter.MicrolitreInCubicMetres, "µl/s")]
		MicrolitresPerSecond,
		/// <summary>
		/// As the final member, CubicMillimetresPerSecond has no trailing comma, so adding a member
		/// after it needs one added here.
		/// </summary>
		[Unit(Quantity.VolumetricFlowRate, "cubic millimetres per second", UnitConverter.CubicMillimetreInCubicMetres, "mm³/s")]
		CubicMillimetresPerSecond
    }
}
