/*
 * An immutable cell of an export table, holding its text, the number of slots it covers, and its
 * alignment along the layout's axis.
 */
using System.Drawing;

namespace DordaVio.Toolbox.Metrics.Export
{
	[System.Diagnostics.DebuggerDisplay("{Text}")]
	public class TableCell
	{
		/// <summary>
		/// The default cell is empty, covers one slot and is near-aligned.
		/// </summary>
		internal TableCell() : this(string.Empty, 1, StringAlignment.Near)
		{
		}

		internal TableCell(string text, int span, StringAlignment align)
		{
			Text = text;
			Span = span;
			Align = align;
		}

		public string Text { get; }

		public int Span { get; }

		public StringAlignment Align { get; }
	}
}
