/*
 * Holds conversion factors as compile-time double constants. Multiplying a value in the named unit
 * by its constant gives the value in the base unit of that quantity, such as metres, kilograms,
 * seconds, radians, pascals or bytes, and dividing converts back. The top-level fields are SI
 * prefix multipliers, and each nested static class holds the units of one quantity. Many constants
 * are built from others, including ones in classes declared later; C# allows this for const fields
 * because the compiler evaluates them by dependency, not by position. For example, 3 feet times
 * Length.Foot gives 0.9144 metres.
 */
namespace DordaVio {
  using System;

  // <remarks>
  // These values, except where indicated, are internal within the
  // assembly and are not documented for public use since their usage is
  // private to the class.
  //
  // The naming convention comes from SI - http://physics.nist.gov/cuu/Units/prefixes.html
  // </remarks>
  internal static class UnitConversions {

    #region Scales

    /// <summary>
    /// SI prefix multipliers. Scaled units elsewhere reuse them directly when their base unit is 1,
    /// as in Time.Millisecond or Pressure.Kilopascal.
    /// </summary>
    public const double Yocto=1E-24;
    public const double Zepto=1E-21;
    public const double Atto=1E-18;
    public const double Femto=1E-15;
    public const double Pico=1E-12;
    public const double Nano=1E-9;
    public const double Micro=1E-6;
    public const double Milli=1E-3;
    public const double Centi=1E-2;
    public const double Deci=1E-1;
    public const double Deka=1E+1;
    public const double Hecto=1E+2;
    public const double Kilo=1E+3;
    public const double Mega=1E+6;
    public const double Giga=1E+9;
    public const double Tera=1E+12;
    public const double Peta=1E+15;
    public const double Exa=1E+18;
    public const double Zetta=1E+21;
    public const double Yotta=1E+24;

    #endregion Scales

    #region Acceleration

    /// <summary>
    /// Base unit is metres per second squared. The time part is already in seconds, so feet and
    /// millimetres per second squared reduce to the plain length factors.
    /// </summary>
    public static class Acceleration {
      public const double StandardGravities=9.80665;
      public const double FeetPerSecondSquared=Length.Foot;
      public const double MillimetresPerSecondSquared=Length.Millimetre;
    } // class

    #endregion #region Acceleration

    #region Angle

    /// <devdoc>
    ///   This value is declared as public in the class, but is internal to
    ///   the assembly so can be used internally without documentation.
    /// </devdoc>
    public static class Angle {
      /// <summary>
      /// Base unit is the radian: one degree is pi/180, about 0.0174533, and one revolution is
      /// 2*pi.
      /// </summary>
      public const double Degree=Math.PI/180.0;
      public const double Revolution=Math.PI*2.0;
    } // class

    #endregion #region Angle

    #region AngularAcceleration

    /// <summary>
    /// Base unit is radians per second squared. The time part is unchanged, so the degree factor
    /// applies as is.
    /// </summary>
    public static class AngularAcceleration {
      public const double DegreesPerSecondSquared=Angle.Degree;
    } // class

    #endregion #region AngularAcceleration

    #region AngularVelocity

    /// <summary>
    /// Base unit is radians per second.
    /// </summary>
    public static class AngularVelocity {
      public const double DegreesPerSecond=Angle.Degree;
      /// <summary>
      /// Angle.Degree times 1000 milliseconds per second: 0.0174533 * 1000 = 17.4533.
      /// </summary>
      public const double DegreesPerMillisecond=17.453292519943297;
      public const double RevolutionsPerSecond=Angle.Revolution;
      /// <summary>
      /// One revolution per minute is 2*pi/60, about 0.10472 radians per second.
      /// </summary>
      public const double RevolutionsPerMinute=Angle.Revolution/(60.0);
      /// <summary>
      /// RevolutionsPerMinute times 1000: 0.10472 * 1000 = 104.72.
      /// </summary>
      public const double KiloRevolutionsPerMinute=104.71975511965977;
    } // class

    #endregion #region AngularVelocity

    #region Area

    /// <summary>
    /// Base unit is the square metre, and each factor is the matching length squared. For example,
    /// SquareFoot = 0.3048 * 0.3048 = 0.09290304 and SquareKilometre = 1000 * 1000.
    /// </summary>
    public static class Area {
      public const double SquareCentimetre=0.0001;
      public const double SquareMillimetre=1e-06;
      public const double SquareKilometre=Length.Kilometre*Length.Kilometre;
      public const double SquareInch=0.00064516;
      public const double SquareFoot=0.09290303999999998;
      public const double SquareYard=0.8361273599999998;
      public const double SquareMile=2.5899881103359996e+06;
    } // class

    #endregion Area

    #region Current

    /// <summary>
    /// Base unit is the ampere, so the SI prefixes are used as they stand.
    /// </summary>
    public static class Current {
      public const double Microamp=Micro;
      public const double Milliamp=Milli;
    } // class

    #endregion Current

    #region Data

    /// <summary>
    /// Base unit is the byte, so Bit is one eighth. Decimal sizes step by Kilo (1000) and binary
    /// sizes by Kibibyte (1024), so Megabyte is 1000000 while Mebibyte is 1024 * 1024 = 1048576.
    /// </summary>
    public static class Data {
      public const double Bit=1.0/8.0;
      public const double Byte=1.0;
      public const double Kilobyte=1000.0;
      public const double Megabyte=Kilobyte*Kilo;
      public const double Gigabyte=Megabyte*Kilo;
      public const double Terabyte=Gigabyte*Kilo;
      public const double Petabyte=Terabyte*Kilo;
      public const double Exabyte=Petabyte*Kilo;
      public const double Zettabyte=Exabyte*Kilo;
      public const double Yottabyte=Zettabyte*Kilo;
      public const double Kibibyte=1024.0;
      public const double Mebibyte=Kibibyte*Kibibyte;
      public const double Gibibyte=Mebibyte*Kibibyte;
      public const double Tebibyte=Gibibyte*Kibibyte;
      public const double Pebibyte=Tebibyte*Kibibyte;
      public const double Exbibyte=Pebibyte*Kibibyte;
      public const double Zebibyte=Exbibyte*Kibibyte;
      public const double Yobibyte=Zebibyte*Kibibyte;
    } // class

    #endregion Data

    #region DataRate

    /// <summary>
    /// Base unit is bytes per second. Each rate reuses the matching Data size because the time part
    /// is already in seconds.
    /// </summary>
    public static class DataRate {
      public const double BitsPerSecond=Data.Bit;
      public const double BytesPerSecond=Data.Byte;
      public const double KilobytesPerSecond=Data.Kilobyte;
      public const double MegabytesPerSecond=Data.Megabyte;
      public const double GigabytesPerSecond=Data.Gigabyte;
      public const double TerabytesPerSecond=Data.Terabyte;
      public const double KibibytesPerSecond=Data.Kibibyte;
      public const double MebibytesPerSecond=Data.Mebibyte;
      public const double GibibytesPerSecond=Data.Gibibyte;
      public const double TebibytesPerSecond=Data.Tebibyte;
    } // class

    #endregion Data

    #region Energy

    /// <summary>
    /// Base unit is the joule.
    /// </summary>
    public static class Energy {
      public const double Calorie=4.1868;
      public const double Kilocalorie=4186.8;
      /// <summary>
      /// One kilowatt sustained for 3600 seconds: 1000 * 3600 = 3.6e6 joules.
      /// </summary>
      public const double KilowattHour=Kilo*Time.Hour;
      public const double FootPoundal=0.04214011009380479;
      public const double Kilojoule=Kilo;
      public const double Megajoule=Mega;
    } // class

    #endregion Energy

    #region Force

    //Force in the this library is defined by Newtons with standard single word prefixes for scale - KiloNewtons etc... Exhaustive defs...
    public static class Force {
      /// <summary>
      /// Base unit is the newton. KilogramForce is one kilogram under 9.80665 m/s², TonneForce is
      /// 1000 of those, and PoundForce is 0.45359237 * 9.80665 = 4.44822 N.
      /// </summary>
      public const double PoundForce=4.4482216152605;
      public const double Poundal=0.138254954376;
      public const double KilogramForce=9.80665;
      public const double TonneForce=9806.65;
      /// <summary>
      /// TonForce is 2240 pounds-force (2240 * 4.44822 = 9964.0 N), and USTonForce is 2000
      /// pounds-force (8896.44 N).
      /// </summary>
      public const double TonForce=9964.01641818352;
      public const double USTonForce=8896.443230521;
    } // class

    #endregion #region Force

    #region Frequency

    /// <summary>
    /// Base unit is the hertz.
    /// </summary>
    public static class Frequency {
      public const double Kilohertz=1000.0;
      public const double Megahertz=1000000.0;
    } // class

    #endregion Frequency

    #region FuelConsumption

    /// <summary>
    /// Base unit is metres travelled per cubic metre of fuel. MilesPerUSGallon is 1609.344 /
    /// 0.003785411784 = 425143.7, and KilometresPerLitre is 1000 / 0.001 = 1e6.
    /// </summary>
    public static class FuelConsumption {
      public const double MilesPerUSGallon=425143.70743027196;
      /// <summary>
      /// Uses the Volume.Gallon factor: 1609.344 / 0.00454609 = 354006.2.
      /// </summary>
      public const double MilesPerGallon=354006.1899346471;
      public const double KilometresPerLitre=999999.9999999998;
    } // class

    #endregion FuelConsumption

    #region Length

    /// <summary>
    /// Base unit is the metre.
    /// </summary>
    public static class Length {
      public const double Inch=0.0254;
      public const double Foot=0.30479999999999996; // 304.8mm
      /// <summary>
      /// 5280 feet: 5280 * 0.3048 = 1609.344 m. Yard below is 3 * 0.3048 = 0.9144 m.
      /// </summary>
      public const double Mile=1609.3439999999998;
      public const double Fathom=1.8288;
      public const double NauticalMile=1852.0;
      /// <summary>
      /// 100 * 10 = 1000 metres.
      /// </summary>
      public const double Kilometre=100*10;
      public const double Millimetre=0.001;
      public const double Micrometre=0.000001;
      public const double Centimetre=0.01;
      public const double Yard=0.9143999999999999;
    } // class

    #endregion Length

    #region Mass

    /// <summary>
    /// Base unit is the kilogram, so Tonne is Kilo (1000 kg).
    /// </summary>
    public static class Mass {
      public const double Milligram=1e-06;
      public const double Gram=1.0/1000;
      public const double Pound=0.45359237;
      public const double Tonne=Kilo;
      /// <summary>
      /// Ton is 2240 pounds (2240 * 0.45359237 = 1016.047 kg), and USTon is 2000 pounds (907.18
      /// kg).
      /// </summary>
      public const double Ton=1016.0469088000001;
      public const double USTon=907.18474;
    } // class

    #endregion Mass

    #region MassFlowRate

    /// <summary>
    /// Base unit is kilograms per second. Per-minute and per-hour rates divide the mass factor by
    /// Time.Minute (60) or Time.Hour (3600).
    /// </summary>
    public static class MassFlowRate {
      public const double KilogramsPerSecond=1.0;
      public const double KilogramsPerMinute=1.0/Time.Minute;
      public const double KilogramsPerHour=1.0/Time.Hour;
      public const double MilligramsPerSecond=Mass.Milligram;
      public const double MilligramsPerMinute=Mass.Milligram/Time.Minute;
      public const double MilligramsPerHour=Mass.Milligram/Time.Hour;
      public const double PoundsPerSecond=Mass.Pound;
      /// <summary>
      /// Pound over 60: 0.45359237 / 60 = 0.0075599. PoundsPerHour divides the same pound factor by
      /// 3600, giving 0.000126.
      /// </summary>
      public const double PoundsPerMinute=0.007559872833333333;
      public const double PoundsPerHour=0.00012599788055555556;
    } // class

    #endregion MassFlowRate

    #region Power

    /// <summary>
    /// Base unit is the watt. The per-second energy rates reuse the Energy factors, since one joule
    /// per second is one watt.
    /// </summary>
    public static class Power {
      public const double Horsepower=745.7;
      public const double Kilowatt=Kilo;
      public const double FootPoundalsPerSecond=Energy.FootPoundal;
      public const double CaloriesPerSecond=Energy.Calorie;
      public const double KilocaloriesPerSecond=Energy.Kilocalorie;
    } // class

    #endregion Power

    #region Pressure

    /// <summary>
    /// Base unit is the pascal.
    /// </summary>
    public static class Pressure {
      /// <devdoc>
      ///   Inch of Mercury used in meteorology (at 0 deg C).
      /// </devdoc>
      public const double InHg=3386.389;
      public const double InH20=249.08891680981;
      /// <summary>
      /// 10000 * 10 = 100000 Pa, so Millibar works out to 100 Pa.
      /// </summary>
      public const double Bar=10000*10;
      public const double Millibar=Bar/1000;
      public const double Kilopascal=Kilo;
      public const double Megapascal=Mega;
      public const double Psi=6894.757293168361;
    } // class

    #endregion Pressure

    #region Resistance

    /// <summary>
    /// Base unit is the ohm.
    /// </summary>
    public static class Resistance {
      public const double MilliOhm=Milli;
      public const double KiloOhm=Kilo;
      public const double MegaOhm=Mega;
    } // class

    #endregion Resistance

    #region Time

    /// <summary>
    /// Base unit is the second, which is why no Second constant is needed. Hour = 60 * 60 = 3600.
    /// </summary>
    public static class Time {
      public const double Nanosecond=Nano;
      public const double Microsecond=Micro;
      public const double Millisecond=Milli;
      public const double Minute=60.0;
      public const double Hour=Minute*60.0;
    } // class

    #endregion Time

    #region Torque

    /// <summary>
    /// Base unit is the newton-metre, which has the same dimension as the joule. PoundalFoot
    /// therefore reuses Energy.FootPoundal, and KilogramForceMetre is one kilogram-force acting
    /// over one metre.
    /// </summary>
    public static class Torque {
      public const double KilogramForceMetre=Force.KilogramForce;
      public const double PoundalFoot=Energy.FootPoundal;
      public const double PoundForceFoot=1.3558179483314001;
      public const double FootPoundForce=PoundForceFoot;
    } // class

    #endregion Torque

    #region UnitOne - otherwise unitless

    /// <summary>
    /// Base is the plain ratio 1, so 25 percent becomes 25 * 0.01 = 0.25.
    /// </summary>
    public static class UnitOne {
      public const double Percentage=1.0/100.0;
      public const double PartsPerThousand=1.0/1000.0;
      public const double PartsPerMillion=1.0/1000000.0;
    } // class

    #endregion UnitOne - otherwise unitless

    #region Velocity

    /// <summary>
    /// Base unit is metres per second: MilesPerHour is 1609.344 / 3600 = 0.44704.
    /// </summary>
    public static class Velocity {
      public const double MilesPerHour=0.44703999999999994;
      public const double FeetPerSecond=Length.Foot;
      /// <summary>
      /// 1000 / 3600, about 0.27778 m/s.
      /// </summary>
      public const double KilometrePerHour=Length.Kilometre/Time.Hour;
      public const double InchesPerSecond=Length.Inch;
      public const double MillimetresPerSecond=Length.Millimetre;
      /// <summary>
      /// 0.3048 / 60 = 0.00508 m/s.
      /// </summary>
      public const double FeetPerMinute=0.0050799999999999994;
      public const double Mach=331.5;
      /// <summary>
      /// One nautical mile per hour: 1852 / 3600 = 0.51444 m/s.
      /// </summary>
      public const double Knot=0.5144444444444445;
    } // class

    #endregion Velocity

    #region Voltage

    /// <summary>
    /// Base unit is the volt.
    /// </summary>
    public static class Voltage {
      public const double Microvolt=Micro;
      public const double Millivolt=Milli;
      public const double Kilovolt=Kilo;
    } // class

    #endregion Voltage

    #region VoltageRatio

    /// <summary>
    /// Base unit is volts per volt, so the prefixes apply directly.
    /// </summary>
    public static class VoltageRatio {
      public const double MicrovoltsPerVolt=Micro;
      public const double MillivoltsPerVolt=Milli;
      public const double KilovoltsPerVolt=Kilo;
    } // class

    #endregion VoltageRatio

    #region Volume

    /// <summary>
    /// Base unit is the cubic metre: a litre is 0.1 m cubed, which is 0.001 m³.
    /// </summary>
    public static class Volume {
      public const double Litre=Deci*Deci*Deci;
      /// <summary>
      /// One millionth of a litre: 0.001 * 1e-6 = 1e-9 m³.
      /// </summary>
      public const double Microlitre=1.0000000000000003e-09;
      public const double Gallon=0.00454609;
      public const double USGallon=0.003785411784;
      public const double USPint=0.000473176473;
      public const double CubicCentimetre=1.0000000000000002e-06;
      public const double CubicInch=1.6387064e-05;
      public const double CubicFoot=0.02831684659199999;
      public const double CubicMillimetre=1e-09;
    } // class

    #endregion #region Volume

    #region VolumetricFlowRate

    /// <summary>
    /// Base unit is cubic metres per second. Per-minute and per-hour entries are the Volume factor
    /// divided by 60 or 3600; for example, LitresPerMinute = 0.001 / 60 = 1.6667e-5.
    /// </summary>
    public static class VolumetricFlowRate {
      public const double LitresPerSecond=Volume.Litre;
      public const double LitresPerMinute=1.666666666666667e-05;
      public const double LitresPerHour=2.7777777777777787e-07;
      public const double GallonsPerSecond=Volume.Gallon;
      public const double GallonsPerMinute=7.576816666666667e-05;
      public const double GallonsPerHour=1.2628027777777779e-06;
      public const double USGallonsPerSecond=Volume.USGallon;
      public const double USGallonsPerMinute=6.30901964e-05;
      public const double USGallonsPerHour=1.0515032733333334e-06;
      public const double CubicInchesPerSecond=Volume.CubicInch;
      public const double CubicCentimetresPerSecond=Volume.CubicCentimetre;
      /// <summary>
      /// CubicFoot over 60: 0.0283168 / 60 = 0.00047195. CubicFeetPerHour divides the same factor
      /// by 3600.
      /// </summary>
      public const double CubicFeetPerMinute=0.0004719474431999998;
      public const double CubicFeetPerHour=7.865790719999997e-06;
      /// <summary>
      /// One cubic metre spread over 3600 seconds.
      /// </summary>
      public const double CubicMetresPerHour=1.0/Time.Hour;
      public const double MicrolitresPerSecond=Volume.Microlitre;
      public const double CubicMillimetresPerSecond=Volume.CubicMillimetre;
    } // class

    #endregion #region VolumetricFlowRate
  } // class
} // namespace
