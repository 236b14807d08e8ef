using System;
using System.Drawing;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// Marks a script member that gives a metric.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public sealed class MetricInfoAttribute : Attribute
	{
		public MetricInfoAttribute(string name, string description, Quantity quantity, Unit unit, int decimalPlaces)
		{
			Name = name;
			Description = description;
			Quantity = quantity;
			Unit = unit;
			DecimalPlaces = decimalPlaces;
		}

		public string Name { get; private set; }
		public string Description { get; private set; }
		public Quantity Quantity { get; private set; }
		public Unit Unit { get; private set; }
		public int DecimalPlaces { get; private set; }
		/// <summary>The unit text of a user-defined quantity.</summary>
		public string UserUnits { get; set; }
	}

	/// <summary>
	/// Marks a script method that gives a channel.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public sealed class ChannelInfoAttribute : Attribute
	{
		public ChannelInfoAttribute(string name, Quantity quantity)
		{
			Name = new QuantifiedName(name, quantity);
			Quantity = quantity;
		}

		/// <summary>The channel's key: its name in its quantity.</summary>
		public QuantifiedName Name { get; private set; }
		public Quantity Quantity { get; private set; }
	}

	/// <summary>
	/// Marks a script method that gives an event set.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public sealed class EventSetInfoAttribute : Attribute
	{
		public EventSetInfoAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	/// <summary>
	/// Marks a function the basic editor offers for building metrics.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class MetricFunctionAttribute : Attribute
	{
		public MetricFunctionAttribute(string name, string description, Quantity quantity, Unit unit, int decimalPlaces)
		{
			Name = name;
			Description = description;
			Quantity = quantity;
			Unit = unit;
			DecimalPlaces = decimalPlaces;
		}

		public string Name { get; private set; }
		public string Description { get; private set; }
		public Quantity Quantity { get; private set; }
		public Unit Unit { get; private set; }
		public int DecimalPlaces { get; private set; }
		public string UserUnits { get; set; }
	}

	/// <summary>
	/// Marks a function the basic editor offers for building channels.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class ChannelFunctionAttribute : Attribute
	{
		public ChannelFunctionAttribute(string name, Quantity quantity)
		{
			Name = name;
			Quantity = quantity;
		}

		public string Name { get; private set; }
		public Quantity Quantity { get; private set; }
	}

	/// <summary>
	/// Marks a function the basic editor offers for building event sets.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class EventSetFunctionAttribute : Attribute
	{
		public EventSetFunctionAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	/// <summary>
	/// Marks a function parameter that takes a channel of a quantity.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
	public sealed class ChannelParameterAttribute : Attribute
	{
		public ChannelParameterAttribute(Quantity quantity)
		{
			Quantity = quantity;
		}

		public Quantity Quantity { get; private set; }
	}

	/// <summary>
	/// Marks a function parameter that takes a scalar of a quantity.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
	public sealed class ScalarParameterAttribute : Attribute
	{
		public ScalarParameterAttribute(Quantity quantity)
		{
			Quantity = quantity;
		}

		public Quantity Quantity { get; private set; }
	}

	/// <summary>
	/// Marks a function parameter that takes an event set.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
	public sealed class EventSetParameterAttribute : Attribute
	{
	}

	/// <summary>
	/// The display defaults of a script metric.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public sealed class MetricDisplayPropertiesAttribute : Attribute
	{
		public MetricDisplayPropertiesAttribute(KnownColor color, bool useDefaultColor, double displayMinimum, double displayMaximum, bool autoscale, KnownColor minimumValueColor, KnownColor maximumValueColor)
		{
			Color = color;
			UseDefaultColor = useDefaultColor;
			DisplayMinimum = displayMinimum;
			DisplayMaximum = displayMaximum;
			Autoscale = autoscale;
			MinimumValueColor = minimumValueColor;
			MaximumValueColor = maximumValueColor;
		}

		public KnownColor Color { get; private set; }
		public bool UseDefaultColor { get; private set; }
		public double DisplayMinimum { get; private set; }
		public double DisplayMaximum { get; private set; }
		public bool Autoscale { get; private set; }
		public KnownColor MinimumValueColor { get; private set; }
		public KnownColor MaximumValueColor { get; private set; }
	}

	/// <summary>
	/// The range of valid values of a script metric.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public sealed class MetricValidRangeAttribute : Attribute
	{
		public MetricValidRangeAttribute(double minimum, double maximum)
		{
			Minimum = minimum;
			Maximum = maximum;
		}

		public double Minimum { get; private set; }
		public double Maximum { get; private set; }
	}

	/// <summary>
	/// Asks for a script metric to be shown as a channel too.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public sealed class GenerateScalarAsChannelAttribute : Attribute
	{
		public GenerateScalarAsChannelAttribute(ScalarAsChannelRegionMode regionMode)
		{
			RegionMode = regionMode;
		}

		public ScalarAsChannelRegionMode RegionMode { get; private set; }
	}

	/// <summary>
	/// The group a script class's items are listed under.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public sealed class GroupNameAttribute : Attribute
	{
		public GroupNameAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
