/*
 * Finds where an input value falls among a sorted set of breakpoints and stores the result as a
 * lower site and a fraction toward the next site. Site and Fraction hold the outcome of the latest
 * CalculateIndex call, so that call must run before either is read. The evaluator's Lut opcode
 * calls it once per index before asking the table for its output. Sites, breakpoints and
 * interpolation mode form the serialized description, while Site and Fraction are working state
 * that each call overwrites.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace DordaVio.Calibration
{
    [XmlType(TypeName = "LutIndex", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [XmlRootAttribute(ElementName = "LutIndex", Namespace = "http://schemas.calibration.example/math/v1.0")]
    public class LutIndex : IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Number of breakpoints searched. CalculateIndex reads only the first Sites entries of
        /// m_values, so this must be at least one and no larger than the array length.
        /// </summary>
        private int m_sites;
        private int m_granularity;
        /// <summary>
        /// Breakpoints, which must be in ascending order because the bisection in CalculateIndex
        /// depends on it.
        /// </summary>
        private double[] m_values;
        /// <summary>
        /// Results of the last CalculateIndex call: the lower bracketing site, and how far the
        /// value lies toward the next site. A fraction of 0 means the lower site and 1 the upper
        /// site, and Extrapolate can go beyond that range.
        /// </summary>
        private int m_site;
        private double m_fraction;
        private InterpolationType m_type;
        private FitType m_fitType;

        #endregion

        #region Public Properties

        [XmlAttribute("sites")]
        public int Sites
        {
            get { return m_sites; }
            set { m_sites = value; }
        }

        [XmlAttribute("interpolationType")]
        public InterpolationType InterpolationType
        {
            get { return m_type;  }
            set { m_type = value; }
        }

        [XmlAttribute("values")]
        public double[] Values
        {
            get { return m_values; }
            set { m_values = value;  }
        }

        [XmlAttribute("fitType")]
        public FitType FitType
        {
            get { return m_fitType; }
            set { m_fitType = value; }
        }

        #endregion

        #region Internal Properties

        [XmlIgnore]
        internal int Granularity
        {
            get { return m_granularity; }
            set { m_granularity = value; }
        }

        [XmlIgnore]
        internal double Fraction
        {
            get { return m_fraction; }
        }

        [XmlIgnore]
        internal int Site
        {
            get { return m_site; }
        }

        #endregion

        #region Constructor / destructor

        public LutIndex()
        {
            // All done.
        }

        public virtual void Dispose()
        {
            // Once the values are released, any further CalculateIndex call fails because it
            // indexes m_values.
            m_values = null;
        }

        #endregion

        #region Public methods


        public void CalculateIndex(double value)
        {
            int lowValue;
            int highValue;

            // Values at or below the first breakpoint use the first segment, and values at or
            // above the last use the last segment. With a single site both bounds collapse to
            // zero.
            if (value <= m_values[0])
            {
                lowValue = 0;
                highValue = (m_sites > 1) ? 1 : 0;
            }
            else if (value >= m_values[m_sites - 1])
            {
                lowValue = (m_sites > 1) ? m_sites - 2 : 0;
                highValue = m_sites - 1;
            }
            else
            {
                // Bisection keeps values[low] <= value < values[high] until the two are adjacent.
                // For breakpoints {0, 10, 20} and value 15, mid is 1, low becomes 1, and the loop
                // stops with low 1 and high 2.
                lowValue = 0;
                highValue = m_sites - 1;

                while ((highValue - lowValue) > 1)
                {
                    int mid = (lowValue + highValue) / 2;

                    if (value >= m_values[mid])
                        lowValue = mid;
                    else
                        highValue = mid;
                }
            }

            // Calculate the LUT index and mix.
            m_site = lowValue;

            // lowValue equals highValue only when Sites is 1, and the fraction is then zero.
            if (lowValue != highValue)
            {
                switch (m_type)
                {
                    case InterpolationType.Hold:
                        // Hold gives 1 only when the value has reached the upper breakpoint, as
                        // happens above the last one. Inside the range the lower site's output
                        // holds.
                        m_fraction = (value >= m_values[highValue]) ? 1.0 : 0.0;
                        break;

                    case InterpolationType.Interpolate:
                        // Interpolate clamps the fraction to 0..1, so inputs outside the
                        // breakpoints take the end values. For {0, 10, 20} and 15 the fraction is
                        // (15 - 10) / 10 = 0.5.
                        if (value <= m_values[lowValue])
                            m_fraction = 0.0;
                        else if (value >= m_values[highValue])
                            m_fraction = 1.0;
                        else
                        {
                            double size = m_values[highValue] - m_values[lowValue];

                            // Equal neighbouring breakpoints give a zero span, and the fraction is
                            // then set to 1 instead of dividing by zero.
                            m_fraction = (size != 0.0) ? (value - m_values[lowValue]) / size : 1.0;
                        }
                        break;

                    case InterpolationType.Extrapolate:
                        {
                            // Extrapolate does not clamp. With {0, 10, 20} and input 25 the last
                            // segment gives (25 - 10) / 10 = 1.5.
                            double size = m_values[highValue] - m_values[lowValue];

                            m_fraction = (size != 0.0) ? (value - m_values[lowValue]) / size : 1.0;
                        }
                        break;
                }
            }
            else
                m_fraction = 0.0;
        }

        #endregion
    }
}
