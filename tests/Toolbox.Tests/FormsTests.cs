/*
 * Tests StringFilter as it is fed one key at a time through ProcessChar. Typed text is stored
 * upper-cased in Filter and matches names by their start or by their initials. A space before a
 * star makes it a wildcard, backspace removes characters, and escape empties the filter.
 */
using DordaVio.Toolbox.Forms;
using Xunit;

namespace Toolbox.Tests
{
	public class FormsTests
	{
		/// <summary>
		/// Clears before typing. The second test shows that a filter typed without Clear still
		/// matches by initials.
		/// </summary>
		private static StringFilter Typed(string keys)
		{
			var filter = new StringFilter();
			filter.Clear();
			foreach (char key in keys)
			{
				filter.ProcessChar(key, false);
			}
			return filter;
		}

		[Fact]
		public void TypedTextFiltersNamesByTheirStartOrTheirInitials()
		{
			// "OP" matches "Oil Pressure" by its initials and "Optical Sensor" by its start. An
			// empty filter matches any name.
			StringFilter filter = Typed("op");

			Assert.Equal("OP", filter.Filter);
			Assert.True(filter.IsMatch("Oil Pressure"));
			Assert.True(filter.IsMatch("Optical Sensor"));
			Assert.False(filter.IsMatch("Speed"));
			Assert.True(Typed("").IsMatch("Speed"));
		}

		[Fact]
		public void ANewFilterMatchesInitialsBeforeAnyClear()
		{
			var filter = new StringFilter();
			filter.ProcessChar('o', false);
			filter.ProcessChar('p', false);

			Assert.True(filter.IsMatch("Oil Pressure"));
		}

		[Fact]
		public void NamesEndingInSpacesEmptyNamesAndATrailingSpaceAfterAWildcardDoNotThrow()
		{
			Assert.False(Typed("oilp").IsMatch("Oil "));
			Assert.False(Typed("op").IsMatch(""));
			Assert.True(Typed("s *d ").IsMatch("Speed"));
		}

		[Fact]
		public void ASpaceBeforeAStarMakesItAWildcardAndBackspaceRemovesIt()
		{
			StringFilter filter = Typed("s *d");

			Assert.True(filter.IsMatch("Speed"));
			Assert.False(filter.IsMatch("Steer"));

			// Two backspaces leave "S", which matches "Steer" again. Escape (0x1B) then empties
			// the filter.
			filter.ProcessChar('\b', false);
			filter.ProcessChar('\b', false);
			Assert.Equal("S", filter.Filter);
			Assert.True(filter.IsMatch("Steer"));
			filter.ProcessChar('\x1B', false);
			Assert.True(filter.IsEmpty());
		}
	}
}
