using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DordaVio.Toolbox.Controls.Definitions
{
    /// <summary>
    /// A value whose quantity and unit can change, as ValueView edits it: the number
    /// (<see cref="Contents"/>), shown with <see cref="DecimalPlaces"/> digits, in
    /// <see cref="Unit"/> of <see cref="Quantity"/>.
    /// </summary>
    public class VariableUnitValue : INotifyPropertyChanged
    {
        private double m_contents;
        private int m_decimalPlaces;
        private Quantity m_quantity = Quantity.SCALAR;
        private Unit m_unit = Unit.Default;

        public double Contents
        {
            get { return m_contents; }
            set
            {
                if (m_contents != value)
                {
                    m_contents = value;
                    OnChanged("Contents", ContentsChanged);
                }
            }
        }

        public int DecimalPlaces
        {
            get { return m_decimalPlaces; }
            set
            {
                if (m_decimalPlaces != value)
                {
                    m_decimalPlaces = value;
                    OnChanged("DecimalPlaces", null);
                }
            }
        }

        public Quantity Quantity
        {
            get { return m_quantity; }
            set
            {
                if (m_quantity != value)
                {
                    m_quantity = value;
                    OnChanged("Quantity", QuantityChanged);
                    OnChanged("Units", null);
                }
            }
        }

        public Unit Unit
        {
            get { return m_unit; }
            set
            {
                if (m_unit != value)
                {
                    m_unit = value;
                    OnChanged("Unit", UnitChanged);
                }
            }
        }

        /// <summary>
        /// The units that <see cref="Quantity"/> can be given in, each with its name within the
        /// quantity (a bare Unit's own name may be another quantity's); none for a scalar.
        /// </summary>
        public KeyValuePair<Unit, string>[] Units
        {
            get { return UnitsDatabase.Instance.IsValidQuantity(m_quantity) ? UnitsDatabase.Instance.Units(m_quantity).Select(u => new KeyValuePair<Unit, string>(u, UnitsDatabase.Instance.UnitDesc(m_quantity, u))).ToArray() : new KeyValuePair<Unit, string>[0]; }
        }

        public event EventHandler ContentsChanged;
        public event EventHandler QuantityChanged;
        public event EventHandler UnitChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnChanged(string propertyName, EventHandler changed)
        {
            changed?.Invoke(this, EventArgs.Empty);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
