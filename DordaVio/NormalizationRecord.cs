/*
 * Holds a gain, an offset and a Type as a plain mutable, serializable record. Nothing here applies
 * the values, so how gain and offset are combined is left to the callers.
 */
using System;

namespace DordaVio
{
    [Serializable]
    public class NormalizationRecord
    {
        #region Constructors

        /// <summary>
        /// No argument is checked: type may be null and gain may be zero.
        /// </summary>
        public NormalizationRecord(double gain, double offset, Type type)
        {
            m_gain = gain;
            m_offset = offset;
            m_type = type;
        }

        #endregion

        #region Properties

        public double Gain
        {
            get
            {
                return m_gain;
            }
            set
            {
                m_gain = value;
            }
        }

        public double Offset
        {
            get
            {
                return m_offset;
            }
            set
            {
                m_offset = value;
            }
        }

        public Type Type
        {
            get
            {
                return m_type;
            }
            set
            {
                m_type = value;
            }
        }
        #endregion

        #region Private fields

        private double m_gain;
        private double m_offset;
        private Type m_type;

        #endregion
    }
}
