/*
 * Holds the display settings of one channel as a plain mutable property bag, with no check that
 * any two values agree. The constructor sets the upper display and alarm limits to 1000, turns
 * autoscale on and picks blue. The minimums, decimal places and every other field keep their type
 * defaults, so a new instance shows 0 to 1000.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DordaVio.DataAccess
{
    public sealed class ChannelDisplayProperties
    {
        public ChannelDisplayProperties()
        {
            m_displayMax = 1000.0;
            m_alarmMax = 1000.0;
            m_autoscale = true;
            m_colour = Color.Blue;
            // The list is created only here and BitFields has only a getter, so callers change bit
            // fields by editing this same list and cannot replace it.
            m_bitFields = new List<BitField>();
        }

        /// <summary>
        /// Nothing keeps DisplayMin below DisplayMax or the alarm limits inside the display range;
        /// each setter stores the value as given.
        /// </summary>
        public double DisplayMax
        {
            get { return m_displayMax; }
            set { m_displayMax = value; }
        }

        public double DisplayMin
        {
            get { return m_displayMin; }
            set { m_displayMin = value; }
        }

        public double AlarmMax
        {
            get { return m_alarmMax; }
            set { m_alarmMax = value; }
        }

        public double AlarmMin
        {
            get { return m_alarmMin; }
            set { m_alarmMin = value; }
        }

        public int DecimalPlaces
        {
            get { return m_decimalPlaces; }
            set { m_decimalPlaces = value; }
        }

        public bool Autoscale
        {
            // MarshalAs U1 passes this bool across an interop boundary as a single byte instead of
            // the default four-byte form.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_autoscale; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_autoscale = value; }
        }

        public Color Color 
        { 
            get { return m_colour; }
            set { m_colour = value; } 
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        public Unit DisplayUnit
        {
            get { return m_displayUnit; }
            set { m_displayUnit = value; }
        }

        public IList<BitField> BitFields
        {
            get { return m_bitFields; }
        }

        public string UserUnit
        {
            get { return m_userUnit; }
            set {  m_userUnit = value; }
        }

        private double m_displayMax;
        private double m_displayMin;
        private double m_alarmMax;
        private double m_alarmMin;
        private int m_decimalPlaces;
        private bool m_autoscale;
        private Color m_colour;
        private string m_description;
        private Unit m_displayUnit;
        private string m_userUnit;
        private IList<BitField> m_bitFields;
    }
}
