/*
 * A multi-dimensional lookup table read with linear interpolation along each axis. CalcArraySize
 * gives each index its stride and returns the flat table size. CalculateTable then works from the
 * given axis down to axis zero, reading the flat array at the summed offsets.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System;

namespace DordaVio.Calibration
{
    [XmlType(TypeName = "Lut", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [XmlRoot(ElementName = "Lut", Namespace = "http://schemas.calibration.example/math/v1.0")]
    public class Lut : IDisposable
    {
        double[] m_values;

        List<LutIndex> m_indices = new List<LutIndex>();

        public Lut()
        {
        }

        public virtual void Dispose()
        {
            m_values = null;
            foreach (var i in m_indices)
            {
                i.Dispose();
            }
            m_indices.Clear();
        }

        /// <summary>
        /// Each call handles one axis: it adds Granularity × Site to the offset and, when Fraction
        /// is non-zero, blends with the entry one stride further. At axis 0 with Site 2, Fraction
        /// 0.25 and entries 10 and 20, the result is 10 + (20 − 10) × 0.25 = 12.5. A one-entry
        /// table returns that entry and an empty one returns 0.
        /// </summary>
        public double CalculateTable(int position, double[] dataTable, int tableOffset)
        {
            double result = 0;
            int arrayCount = dataTable.Length;
            if (arrayCount > 1)
            {
                LutIndex index = m_indices[position];
                if (position != 0)
                {
                    position--;
                    int offset = (index.Granularity * index.Site) + tableOffset;
                    result = CalculateTable(position, dataTable, offset);
                    if (index.Fraction != 0)
                    {
                        result += (CalculateTable(position, dataTable, index.Granularity + offset) - result) * index.Fraction;
                    }
                }
                else
                {
                    result = dataTable[index.Site + tableOffset];
                    if (index.Fraction != 0)
                    {
                        result += (dataTable[index.Site + tableOffset + 1] - result) * index.Fraction;
                    }
                }
            }
            else if (arrayCount == 1)
            {
                result = dataTable[0];
            }
            return result;
        }

        /// <summary>
        /// Must run before CalculateTable, since it sets every Granularity: Sites of 3 and 4 give
        /// strides 1 and 3 and a size of 12.
        /// </summary>
        public int CalcArraySize()
        {
            int gran = 1;
            foreach (LutIndex i in m_indices)
            {
                i.Granularity = gran;
                gran *= i.Sites;
            }
            return gran;
        }

        [XmlElement("indices", typeof(List<LutIndex>))]
        public List<LutIndex> Indices
        {
            get
            {
                return m_indices;
            }
            set
            {
                m_indices = value;
            }
        }

        [XmlAttribute("values")]
        public double[] Values
        {
            get
            {
                return m_values;
            }
            set
            {
                m_values = value;
            }
        }
    }
}
