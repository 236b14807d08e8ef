/*
 * Presents a ConstantWraper's constant type, name, quantity, unit and value in the property grid.
 * Every real change is written back to the wrapper and raises IsDirtyChanged, then
 * PropertyChanged. PopulateProperties must run first, because each setter writes to
 * ConstantWraper. Changing the type rebuilds the name choice and flags Value through
 * AttributeChanged before a grid refresh. Changing the quantity rebuilds the unit choice and falls
 * back to the quantity's default unit when the stored one does not fit.
 */
using DordaVio.Toolbox.AdvancedMath.SyncfusionCustomEditors;
using System;
using System.ComponentModel;
using DordaVio.Toolbox.AdvancedMath.Interfaces;
using Syncfusion.Windows.PropertyGrid;
using Unit = DordaVio.Unit;

namespace DordaVio.Toolbox.AdvancedMath.ViewModels.AdvancedMathPropertiesViewModels
{
	[Editor(typeof(ConstantNameProperty), typeof(ComboBoxEditor))]
	[Editor(typeof(ConstantUnitProperty), typeof(ComboBoxEditor))]
	public class ConstantsPropertiesViewModel : ICloneable, INotifyAttributeChanged
	{
		#region Fields
		/// <summary>
		/// Shared by every instance; it parses stored unit text, checks it against a quantity and
		/// supplies default units.
		/// </summary>
		private static readonly DordaVio.UnitsDatabase s_db = new DordaVio.UnitsDatabase();
		private double m_value;
		private DordaVio.Quantity m_qty;
		private ConstantWraper.ConstantType m_constantType;
		private ConstantNameProperty m_constantName;
		private ConstantUnitProperty m_unit;
		private UpdatedAttributeInfo m_updatedAttributeInfo;
		#endregion

		#region Properties
		[Browsable(false)]
		public ConstantWraper ConstantWraper { get; private set; }

		[Browsable(true)]
		[DisplayName(@"Constant Type")]
		[Description(@"Enter the type of constant to use")]
		public ConstantWraper.ConstantType Constant
		{
			get => m_constantType;
			set
			{
				if (m_constantType != value)
				{
					m_constantType = value;
					// The name choice is rebuilt for the new type but keeps the wrapper's current
					// name, which the ConstantName setter then writes straight back.
					ConstantName = new ConstantNameProperty(value) { Name = ConstantWraper.ConstantName };
					// The Value type sends false for Value through AttributeChanged and any other
					// type sends true; both cases then ask for a grid refresh.
					if (m_constantType == ConstantWraper.ConstantType.Value)
					{
						OnAttributeChanged(nameof(Value), false);
						OnPropertyGridRefreshRequested();
					}
					else
					{
						OnAttributeChanged(nameof(Value), true);
						OnPropertyGridRefreshRequested();
					}
					ConstantWraper.Constant = value;
					OnPropertyChanged(nameof(Constant));
				}
			}
		}

		[Browsable(true)]
		[DisplayName(@"Name")]
		[PropertyGrid(NestedPropertyDisplayMode = NestedPropertyDisplayMode.Default)]
		public ConstantNameProperty ConstantName
		{
			get => m_constantName;
			set
			{
				if (m_constantName != value)
				{
					m_constantName = value;
					ConstantWraper.ConstantName = value.Name;
					OnPropertyChanged(nameof(ConstantName));
				}
			}
		}

		[Browsable(false)]
		public DordaVio.Quantity Quantity
		{
			get => m_qty;
			set
			{
				if (m_qty != value)
				{
					m_qty = value;
					// Built first from the stored unit text so that the grid lists units for the
					// new quantity.
					Unit = new ConstantUnitProperty(m_qty){Unit = ConstantWraper.Unit};
					// If the stored unit cannot be parsed or does not belong to the quantity, it
					// is replaced by the quantity's default unit.
					if (!s_db.UnitFromUnitDesc(ConstantWraper.Unit, out var tempUnit) || !s_db.IsValidUnit(m_qty, tempUnit))
					{
						// The default unit's description is written to the wrapper before
						// rebuilding, because the new ConstantUnitProperty takes its Unit from
						// ConstantWraper.Unit.
						var u = s_db.DefaultUnit(m_qty);
						ConstantWraper.Unit = s_db.UnitDesc(m_qty, u);
						Unit = new ConstantUnitProperty(m_qty){Unit = ConstantWraper.Unit};
					}
					// The wrapper gets the quantity only after its unit has been settled.
					ConstantWraper.Quantity = value;
					OnPropertyChanged(nameof(Quantity));
				}
			}
		}

		[Browsable(true)]
		[PropertyGrid(NestedPropertyDisplayMode = NestedPropertyDisplayMode.Default)]
		public ConstantUnitProperty Unit
		{
			get => m_unit;
			set
			{
				if (m_unit != value)
				{
					m_unit = value;
					ConstantWraper.Unit = value.Unit;
					OnPropertyChanged(nameof(Unit));
				}
			}
		}

		[Browsable(true)]
		public double Value
		{
			get => m_value;
			set
			{
				if (m_value != value)
				{
					m_value = value;
					ConstantWraper.Value = value;
					OnPropertyChanged(nameof(Value));
				}
			}
		}
		#endregion

		#region Events
		public event EventHandler PropertyGridRefreshRequested;
		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler IsDirtyChanged;
		public event EventHandler<UpdatedAttributeInfo> AttributeChanged;
		#endregion

		/// <summary>
		/// Populates the viewmodels properties
		/// </summary>
		/// <param name="constantWraper"></param>
		internal void PopulateProperties(ConstantWraper constantWraper)
		{
			// Set first because every setter below writes through to ConstantWraper.
			ConstantWraper = constantWraper;
			// Each setter runs its body only when the value differs from the field. On a fresh
			// instance, a value equal to the field default therefore leaves the wrapper and events
			// untouched, which is why the name and unit are rebuilt explicitly afterwards.
			Constant = constantWraper.Constant;
			ConstantName = new ConstantNameProperty(Constant) { Name = constantWraper.ConstantName };
			Quantity = constantWraper.Quantity;
			Value = constantWraper.Value;
			Unit = new ConstantUnitProperty(Quantity) { Unit = constantWraper.Unit };
		}

		private void OnPropertyGridRefreshRequested()
		{
			PropertyGridRefreshRequested?.Invoke(this, EventArgs.Empty);
		}

		private void OnAttributeChanged(string property, bool hideProperty)
		{
			m_updatedAttributeInfo = new UpdatedAttributeInfo { PropertyName = property, Value = hideProperty };
			AttributeChanged?.Invoke(this, m_updatedAttributeInfo);
		}

		/// <summary>
		/// Overrides the default to string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Yields, for example, "Value - 2.5" for the Value type and "Outing - " plus the name
			// for Outing. Any other type gives just the type followed by " - ".
			var toString = $"{Constant} - ";

			if (Constant == ConstantWraper.ConstantType.Value)
				toString += Value;
			else if (Constant == ConstantWraper.ConstantType.Outing)
				toString += ConstantName.Name;
			return toString;
		}

		private void OnPropertyChanged(string propertyName)
		{
			// The dirty notice goes out before PropertyChanged.
			IsDirtyChanged?.Invoke(this, EventArgs.Empty);
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#region ICloneable Members
		public object Clone()
		{
			// The clone is filled through PopulateProperties from this instance's ConstantWraper,
			// so it runs the same setter logic.
			var clone = new ConstantsPropertiesViewModel();
			clone.PopulateProperties(ConstantWraper);
			return clone;
		}
		#endregion
	}
}
