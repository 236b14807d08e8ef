namespace DordaVio.Icd.Controls
{
	/// <summary>
	/// Extensions for the <see cref="System.Windows.Media.Color"/> class.
	/// </summary>
	internal static class ColorExtensions
	{
		/// <summary>
		/// Converts a <see cref="System.Windows.Media.Color"/> value to an integer (ARGB format).
		/// </summary>
		/// <param name="color"><see cref="System.Windows.Media.Color"/> value to be converted.</param>
		/// <returns>Integer integer value of <paramref name="color"/>.</returns>
		/// <seealso cref="ToColor"/>
		public static int ToArgb(this System.Windows.Media.Color color)
		{
			// color.A is a byte promoted to int, so A values of 128 or more shift into the sign
			// bit and give a negative result, e.g. opaque white 0xFFFFFFFF becomes -1.
			return (
				(color.A << 24) | (color.R << 16) | (color.G << 8) | (color.B)
				);
		}

		/// <summary>
		/// Converts an integer value (Argb format) to a <see cref="System.Windows.Media.Color"/> instance.
		/// </summary>
		/// <param name="argb">Integer representing an ARGB color.</param>
		/// <returns>Color value corresponding to <paramref name="argb"/>.</returns>
		/// <seealso cref="ToArgb"/>
		public static System.Windows.Media.Color ToColor(this int argb)
		{
			// Reinterpreting as uint before shifting keeps the top byte intact. An arithmetic
			// shift of a negative int would also work after the byte cast, but the uint form makes
			// the bit layout explicit.
			uint uiValue = unchecked((uint)argb);

			// Bytes are taken as A, R, G, B from high to low, the inverse of ToArgb, so
			// x.ToColor().ToArgb() == x for every int.
			return (System.Windows.Media.Color.FromArgb(
				unchecked((byte)(uiValue >> 24)),
				unchecked((byte)(uiValue >> 16)),
				unchecked((byte)(uiValue >> 8)),
				unchecked((byte)uiValue)
				));
		}
	}
}
