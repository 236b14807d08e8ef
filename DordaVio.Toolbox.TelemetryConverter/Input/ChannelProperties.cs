/*
 * Settable bag of channel settings with defaults: 64-bit float data, royal blue colour,
 * autoscaling on, an alarm range of 0 to 1000 and a display range of 0 to 1000.
 */
using DordaVio.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace DordaVio.Toolbox.TelemetryConverter.Input
{
	public class ChannelProperties : IChannelProperties
	{
		public string Name { get; set; } = string.Empty;

		public Quantity Quantity { get; set; }

		public string Description { get; set; } = string.Empty;

		public Unit Unit { get; set; }

		public Unit RawUnit { get; set; }

		public DataType DataType { get; set; } = DataType.F64;

		public int DecimalPlaces { get; set; }

		/// <summary>
		/// BitFields has no initializer, so it is null until a caller sets it, unlike Groups, which
		/// starts as an empty sequence.
		/// </summary>
		public IEnumerable<BitField> BitFields { get; set; }

		public string UserUnit { get; set; } = string.Empty;

		public double AlarmMin { get; set; }

		public double DisplayMin { get; set; }

		public Color Color { get; set; } = Colors.RoyalBlue;

		public double AlarmMax { get; set; } = 1000;

		public bool Autoscale { get; set; } = true;

		public double DisplayMax { get; set; } = 1000;

		public IEnumerable<string> Groups { get; set; } = Enumerable.Empty<string>();
	}
}
