using System;
using System.Collections.Generic;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// A single value worked out over a region of data (a metric's value).
	/// </summary>
	public abstract class Scalar : ValueProvider
	{
		protected Scalar(params DataProvider[] sources)
			: base(sources)
		{
		}

		/// <summary>
		/// The value over the scalar's region.
		/// </summary>
		public bool GetValue(ref double value)
		{
			return GetValueAtTime(EffectiveRegion.Start, ref value);
		}

		/// <summary>
		/// A scalar that always has <paramref name="value"/>, given in <paramref name="unit"/>; its
		/// value is held in the quantity's base unit.
		/// </summary>
		public static Scalar Constant(double value, Quantity quantity, Unit unit)
		{
			return new ConstantScalar(UnitsDatabase.Instance.Convert(value, quantity, unit, Unit.SI));
		}

		/// <summary>
		/// The scalar's value converted between two units of a quantity.
		/// </summary>
		public virtual Scalar Convert(Quantity quantity, Unit unitFrom, Unit unitTo)
		{
			UnitsDatabase units = UnitsDatabase.Instance;
			return new BinaryScalar(this, null, (x, y) => units.Convert(x, quantity, unitFrom, unitTo));
		}

		public static explicit operator Scalar(double value)
		{
			return new ConstantScalar(value);
		}

		public static Scalar operator +(Scalar a, Scalar b) { return new BinaryScalar(a, b, (x, y) => x + y); }
		public static Scalar operator -(Scalar a, Scalar b) { return new BinaryScalar(a, b, (x, y) => x - y); }
		public static Scalar operator *(Scalar a, Scalar b) { return new BinaryScalar(a, b, (x, y) => x * y); }
		public static Scalar operator /(Scalar a, Scalar b) { return new BinaryScalar(a, b, (x, y) => x / y); }
		public static Scalar operator +(Scalar a, double b) { return new BinaryScalar(a, null, (x, y) => x + b); }
		public static Scalar operator -(Scalar a, double b) { return new BinaryScalar(a, null, (x, y) => x - b); }
		public static Scalar operator *(Scalar a, double b) { return new BinaryScalar(a, null, (x, y) => x * b); }
		public static Scalar operator /(Scalar a, double b) { return new BinaryScalar(a, null, (x, y) => x / b); }
		public static Scalar operator *(double a, Scalar b) { return new BinaryScalar(b, null, (x, y) => a * x); }
		public static Scalar operator /(double a, Scalar b) { return new BinaryScalar(b, null, (x, y) => a / x); }
		public static Scalar operator -(Scalar a) { return new BinaryScalar(a, null, (x, y) => -x); }
		public static Scalar operator <(Scalar a, Scalar b) { return new BinaryScalar(a, b, (x, y) => x < y ? 1 : 0); }
		public static Scalar operator >(Scalar a, Scalar b) { return new BinaryScalar(a, b, (x, y) => x > y ? 1 : 0); }
		public static Scalar operator <=(Scalar a, Scalar b) { return new BinaryScalar(a, b, (x, y) => x <= y ? 1 : 0); }
		public static Scalar operator >=(Scalar a, Scalar b) { return new BinaryScalar(a, b, (x, y) => x >= y ? 1 : 0); }
		public static Scalar operator <(Scalar a, double b) { return new BinaryScalar(a, null, (x, y) => x < b ? 1 : 0); }
		public static Scalar operator >(Scalar a, double b) { return new BinaryScalar(a, null, (x, y) => x > b ? 1 : 0); }
		public static Scalar operator <=(Scalar a, double b) { return new BinaryScalar(a, null, (x, y) => x <= b ? 1 : 0); }
		public static Scalar operator >=(Scalar a, double b) { return new BinaryScalar(a, null, (x, y) => x >= b ? 1 : 0); }
	}

	internal sealed class ConstantScalar : Scalar
	{
		private readonly double m_value;

		public ConstantScalar(double value)
		{
			m_value = value;
		}

		public override DataState State
		{
			get { return DataState.Valid; }
		}

		public override bool GetValueAtTime(long time, ref double value)
		{
			value = m_value;
			return true;
		}

		public override object Clone()
		{
			return new ConstantScalar(m_value);
		}
	}

	/// <summary>
	/// The result of an operation on one or two scalars.
	/// </summary>
	internal sealed class BinaryScalar : Scalar
	{
		private readonly Func<double, double, double> m_operation;

		public BinaryScalar(Scalar a, Scalar b, Func<double, double, double> operation)
			: base(b == null ? new DataProvider[] { a } : new DataProvider[] { a, b })
		{
			if (a == null)
			{
				throw new ArgumentNullException("a");
			}
			m_operation = operation;
		}

		public override bool GetValueAtTime(long time, ref double value)
		{
			double a = double.NaN;
			double b = double.NaN;
			if (!((Scalar)Sources[0]).GetValueAtTime(time, ref a))
			{
				return false;
			}
			if (Sources.Count > 1 && !((Scalar)Sources[1]).GetValueAtTime(time, ref b))
			{
				return false;
			}
			value = m_operation(a, b);
			return true;
		}

		public override object Clone()
		{
			return new BinaryScalar((Scalar)CloneSource(0), Sources.Count > 1 ? (Scalar)CloneSource(1) : null, m_operation);
		}
	}

	/// <summary>
	/// A scalar worked out by <see cref="Evaluate"/> over its region.
	/// </summary>
	public abstract class Statistic : Scalar
	{
		protected Statistic(params DataProvider[] sources)
			: base(sources)
		{
		}

		protected abstract double Evaluate();

		/// <summary>
		/// NaN (no samples in the region, for example) is a value too, so that a scalar built on
		/// this one can fall back on another.
		/// </summary>
		public override bool GetValueAtTime(long time, ref double value)
		{
			value = Evaluate();
			return true;
		}
	}

	/// <summary>
	/// A statistic given by a function of its sources and region.
	/// </summary>
	internal sealed class FunctionStatistic : Statistic
	{
		private readonly Func<FunctionStatistic, double> m_function;

		public FunctionStatistic(Func<FunctionStatistic, double> function, params DataProvider[] sources)
			: base(sources)
		{
			m_function = function;
		}

		public TimeRegion Region
		{
			get
			{
				TimeRegion region = EffectiveRegion;
				if (region == TimeRegion.EntireOuting && DataSelection != null && CalculationRegion == CalculationRegionMode.Region && DataSelection.TimeRegion != null)
				{
					region = DataSelection.TimeRegion;
				}
				return region;
			}
		}

		public DataProvider Source(int index)
		{
			return Sources[index];
		}

		protected override double Evaluate()
		{
			return m_function(this);
		}

		public override object Clone()
		{
			DataProvider[] sources = new DataProvider[Sources.Count];
			for (int i = 0; i < sources.Length; i++)
			{
				sources[i] = CloneSource(i);
			}
			return new FunctionStatistic(m_function, sources);
		}
	}
}
