/*
 * A table cell that also carries a metric's name and unit, which the XML export writes out as
 * attributes of each Metric element.
 */
using System.Drawing;

namespace DordaVio.Toolbox.Metrics.Export
{
	public class MetricNameCell : TableCell
	{
		internal MetricNameCell(string name, string unit, string text, int cellSpan, StringAlignment align)
			: base(text, cellSpan, align)
		{
			Name = name;
			Unit = unit;
		}

		public string Name { get; }

		public string Unit { get; }
	}
}
