namespace DordaVio
{
    /// <summary>
    /// Public conversion factors: each XInY constant is the number of Y in one X, the gain that
    /// takes a value in X to the base unit Y. Taken from the internal <see cref="UnitConversions"/>.
    /// </summary>
    public static class UnitConverter
    {
        /// <summary>
        /// Each constant is const, so its value is compiled into every calling assembly. A changed
        /// factor in UnitConversions reaches callers only after they are rebuilt, and every
        /// UnitConversions member used here must itself be a compile-time constant. CToK is the one
        /// offset to add rather than a gain to multiply, so 20 °C plus CToK gives 293.15 K.
        /// </summary>
        public const double TwoPI = UnitConversions.Angle.Revolution;
        public const double DegreeInRadians = UnitConversions.Angle.Degree;
        /// <summary>
        /// Reads the same member as DegreeInRadians, so the two names always hold the same value.
        /// </summary>
        public const double DegreesToRadians = UnitConversions.Angle.Degree;
        /// <summary>
        /// The reciprocal is folded at compile time. Multiplying radians by it gives degrees, so
        /// RadiansToDegrees times DegreesToRadians is 1 within rounding.
        /// </summary>
        public const double RadiansToDegrees = 1.0 / UnitConversions.Angle.Degree;
        public const double RpmToRps = UnitConversions.AngularVelocity.RevolutionsPerMinute;

        // Offset from degrees centigrade to kelvin.
        public const double CToK = 273.15;

        /// <summary>
        /// Multiply a length in feet by FeetInMetres to get metres, and divide metres by it to go
        /// back. Every group below works the same way towards its own base unit.
        /// </summary>
        public const double FeetInMetres = UnitConversions.Length.Foot;
        public const double InchInMetres = UnitConversions.Length.Inch;
        public const double MileInMetres = UnitConversions.Length.Mile;
        public const double KilometreInMetres = UnitConversions.Length.Kilometre;
        public const double MillimetreInMetres = UnitConversions.Length.Millimetre;
        public const double NauticalMileInMetres = UnitConversions.Length.NauticalMile;
        public const double FathomInMetres = UnitConversions.Length.Fathom;
        public const double MicrometreInMetres = UnitConversions.Length.Micrometre;
        public const double CentimetreInMetres = UnitConversions.Length.Centimetre;
        public const double YardInMetres = UnitConversions.Length.Yard;

        public const double LitreInCubicMetres = UnitConversions.Volume.Litre;
        public const double MicrolitreInCubicMetres = UnitConversions.Volume.Microlitre;
        public const double GallonInCubicMetres = UnitConversions.Volume.Gallon;
        public const double USGallonInCubicMetres = UnitConversions.Volume.USGallon;
        public const double USPintInCubicMetres = UnitConversions.Volume.USPint;
        public const double cubicCentimetreInCubicMetres = UnitConversions.Volume.CubicCentimetre;
        public const double CubicInchInCubicMetres = UnitConversions.Volume.CubicInch;
        public const double CubicFootInCubicMetres = UnitConversions.Volume.CubicFoot;
        public const double CubicMillimetreInCubicMetres = UnitConversions.Volume.CubicMillimetre;

        public const double MilePerHourInMetresPerSecond = UnitConversions.Velocity.MilesPerHour;
        public const double KilometrePerHourInMetresPerSecond = UnitConversions.Velocity.KilometrePerHour;
        public const double InchPerSecondInMetresPerSecond = UnitConversions.Velocity.InchesPerSecond;
        public const double MillimetrePerSecondInMetresPerSecond = UnitConversions.Velocity.MillimetresPerSecond;
        public const double FeetPerMinuteInMetresPerSecond = UnitConversions.Velocity.FeetPerMinute;
        public const double MachInMetresPerSecond = UnitConversions.Velocity.Mach;
        public const double KnotsInMetresPerSecond = UnitConversions.Velocity.Knot;

        public const double MinuteInSeconds = UnitConversions.Time.Minute;
        public const double HourInSeconds = UnitConversions.Time.Hour;
        public const double MillisecondInSeconds = UnitConversions.Time.Millisecond;
        public const double MicrosecondInSeconds = UnitConversions.Time.Microsecond;
        public const double NanosecondInSeconds = UnitConversions.Time.Nanosecond;

        public const double PsiInPascal = UnitConversions.Pressure.Psi;
        public const double InHgInPascal = UnitConversions.Pressure.InHg;
        public const double InH2OInPascal = UnitConversions.Pressure.InH20;
        public const double BarInPascal = UnitConversions.Pressure.Bar;
        public const double MilliBarInPascal = UnitConversions.Pressure.Millibar;
        public const double KiloPascalInPascal = UnitConversions.Pressure.Kilopascal;
        public const double MegapascalInPascal = UnitConversions.Pressure.Megapascal;

        public const double GInMps_2 = UnitConversions.Acceleration.StandardGravities;

        public const double MillivoltInVolt = UnitConversions.Voltage.Millivolt;
        public const double MicrovoltInVolt = UnitConversions.Voltage.Microvolt;
        public const double KilovoltInVolt = UnitConversions.Voltage.Kilovolt;
        public const double MilliampInAmpere = UnitConversions.Current.Milliamp;
        public const double MicroampInAmpere = UnitConversions.Current.Microamp;
        public const double MegaOhmInOhms = UnitConversions.Resistance.MegaOhm;

        /// <summary>
        /// BitInBytes is a fraction of a byte, not a multiple. The decimal names from Kilobyte and
        /// the binary names from Kibibyte are separate factors, so pick the set the source data
        /// uses.
        /// </summary>
        public const double BitInBytes = UnitConversions.Data.Bit;
        public const double KilobyteInBytes = UnitConversions.Data.Kilobyte;
        public const double MegabyteInBytes = UnitConversions.Data.Megabyte;
        public const double GigabyteInBytes = UnitConversions.Data.Gigabyte;
        public const double TerabyteInBytes = UnitConversions.Data.Terabyte;
        public const double PetabyteInBytes = UnitConversions.Data.Petabyte;
        public const double ExabyteInBytes = UnitConversions.Data.Exabyte;
        public const double ZettabyteInBytes = UnitConversions.Data.Zettabyte;
        public const double YottabyteInBytes = UnitConversions.Data.Yottabyte;
        public const double KibibyteInBytes = UnitConversions.Data.Kibibyte;
        public const double MebibyteInBytes = UnitConversions.Data.Mebibyte;
        public const double GibibyteInBytes = UnitConversions.Data.Gibibyte;
        public const double TebibyteInBytes = UnitConversions.Data.Tebibyte;
        public const double PebibyteInBytes = UnitConversions.Data.Pebibyte;
        public const double ExbibyteInBytes = UnitConversions.Data.Exbibyte;
        public const double ZebibyteInBytes = UnitConversions.Data.Zebibyte;
        public const double YobibyteInBytes = UnitConversions.Data.Yobibyte;

        public const double MilligramInKilogram = UnitConversions.Mass.Milligram;
        public const double GramInKilogram = UnitConversions.Mass.Gram;
        public const double PoundInKilogram = UnitConversions.Mass.Pound;
        public const double TonneInKilogram = UnitConversions.Mass.Tonne;
        public const double TonInKilogram = UnitConversions.Mass.Ton;
        public const double USTonInKilogram = UnitConversions.Mass.USTon;
        /// <summary>
        /// Mass flow rates share the kilogram group: a rate in kilograms per minute times this
        /// gives kilograms per second.
        /// </summary>
        public const double KilogramPerMinuteInKilogramsPerSecond = UnitConversions.MassFlowRate.KilogramsPerMinute;
        public const double KilogramPerHourInKilogramsPerSecond = UnitConversions.MassFlowRate.KilogramsPerHour;

        public const double TonneForceInNewton = UnitConversions.Force.TonneForce;
        public const double TonForceInNewton = UnitConversions.Force.TonForce;
        public const double USTonForceInNewton = UnitConversions.Force.USTonForce;

        public const double KilowattInWatt = UnitConversions.Power.Kilowatt;
        public const double HorsepowerInWatt = UnitConversions.Power.Horsepower;

        /// <summary>
        /// These are dimensionless, so a percentage times PercentInUnit gives a plain fraction.
        /// </summary>
        public const double PercentInUnit = UnitConversions.UnitOne.Percentage;
        public const double PartsPerMillionInUnit = UnitConversions.UnitOne.PartsPerMillion;
        public const double PartsPerThousandInUnit = UnitConversions.UnitOne.PartsPerThousand;
    }
}
