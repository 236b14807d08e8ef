/*
 * Mutable ITick whose auto-properties store tick data without validation, so callers must fill and
 * keep values consistent.
 */
using System;
using System.Windows.Media;

namespace DordaVio.Icd.Controls
{
    public class Tick : ITick
    {
        #region ITick Members

        public double Value
        {
            get;
            set;
        }

        public double Percentage
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to Major, the enum's zero value, until set.
        /// </summary>
        public TickType TickType
        {
            get;
            set;
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        public String Label
        {
            get;
            set;
        }

        public Color Color
        {
            get;
            set;
        }

        #endregion
    }
}
