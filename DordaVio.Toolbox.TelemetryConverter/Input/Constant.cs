/*
 * Holds a named numeric value with a comment text, all three set once in the constructor.
 */
using System.Diagnostics;

namespace DordaVio.Toolbox.TelemetryConverter.Input
{
	[DebuggerDisplay("{Name}: {Value}")]
	public sealed class Constant : IConstant
	{
		public Constant(string name, string comment, double value)
		{
			Name = name;
			Comment = comment;
			Value = value;
		}

		public string Name { get; }

		public string Comment { get; }

		public double Value { get; }
	}
}
