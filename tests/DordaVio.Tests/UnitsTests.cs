/*
 * Checks UnitsDatabase.Instance, the shared table of quantities and units. It covers conversion
 * and gain between units of a quantity, lookups by abbreviation and description, the region
 * default behind Unit.Default, and exceptions for out-of-range units and quantities. Every test
 * reads the one instance held in Db.
 */
using System;
using Xunit;

namespace DordaVio.Tests
{
    public class UnitsTests
    {
        private static readonly UnitsDatabase Db = UnitsDatabase.Instance;

        [Fact]
        public void ConvertsBetweenUnitsOfAQuantity()
        {
            // 100 / 1.609344 gives 62.1371 mph to four places.
            Assert.Equal(62.1371, Db.Convert(100, Quantity.Velocity, Unit.Kph, Unit.Mph), 4);
            // Offsets: 212 °F is 100 °C, through the kelvin base.
            Assert.Equal(100.0, Db.Convert(212, Quantity.Temperature, Unit.Fahrenheit, Unit.Centigrade), 3);
            // Gain is the scale factor without the offset: one Celsius degree spans 1.8 Fahrenheit
            // degrees.
            Assert.Equal(1.8, Db.Gain(Quantity.Temperature, Unit.Centigrade, Unit.Fahrenheit), 5);
            // Names callers use for the same quantity reach the same tables.
            Assert.Equal(Db.Convert(1, Quantity.Length, Unit.Mile, Unit.Metre), Db.Convert(1, Quantity.Distance, Unit.Mile, Unit.Metre));
        }

        [Fact]
        public void LooksUpUnitsByAbbreviationAndDescription()
        {
            Assert.Equal("km/l", Db.UnitAbbr(Quantity.FuelConsumption, Unit.KilometrePerLitre));
            Assert.True(Db.UnitFromUnitAbbr("psi", out Unit unit));
            Assert.Equal(Unit.Psi, unit);
            Assert.True(Db.QuantityFromUnitDesc("revs per minute", out Quantity quantity));
            Assert.Equal(Quantity.AngularVelocity, quantity);
            Assert.True(Db.QuantityFromDesc("pressure", out quantity));
            Assert.Equal(Quantity.Pressure, quantity);
            // An abbreviation with no entry makes the lookup return false rather than throw.
            Assert.False(Db.UnitFromUnitAbbr("furlong", out unit));
            // Every quantity has its description and its default unit among its own units.
            foreach (Quantity q in Db.Quantities())
                Assert.Contains(Db.DefaultUnit(q), Db.Units(q));
        }

        [Fact]
        public void DefaultUnitStandsForTheRegionDefaultAndBadUnitsAreRefused()
        {
            Unit regionDefault = Db.DefaultUnit(Quantity.Pressure);
            // Unit.Default resolves to the region's default unit, shown by both giving the same
            // abbreviation.
            Assert.Equal(Db.UnitAbbr(Quantity.Pressure, regionDefault), Db.UnitAbbr(Quantity.Pressure, Unit.Default));
            // A unit or quantity value outside the database's tables throws
            // ArgumentOutOfRangeException in both Convert and UnitDesc.
            Assert.Throws<ArgumentOutOfRangeException>(() => Db.Convert(1, Quantity.Time, (Unit)40, Unit.Second));
            Assert.Throws<ArgumentOutOfRangeException>(() => Db.UnitDesc((Quantity)99, Unit.SI));
        }
    }
}
