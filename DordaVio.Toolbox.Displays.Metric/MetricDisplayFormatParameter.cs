using System.Windows.Forms;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// Maintains the values used to format metric displays of double values.
    /// </summary>
    internal sealed class MetricDisplayFormatParameter
    {
        #region Construction

        /// <summary>
        /// Initializes an instance providing the <paramref name="formatString"/> &
        /// <paramref name="smallestPrecision"/> to use.
        /// </summary>
        /// <param name="formatString">The format string to use when displaying values.</param>
        /// <param name="smallestPrecision">The size of the smallest difference between values.</param>
        public MetricDisplayFormatParameter( string formatString, double smallestPrecision )
        {
            // Both values are held unchanged; nothing here checks the format string or the sign of
            // the precision.
            m_formatString = formatString;
            m_smallestPrecision = smallestPrecision;
        }

        #endregion Construction

        #region Properties

        /// <summary>
        /// Gets the format string appropriate for displaying values.
        /// </summary>
        public string FormatString
        {
            get { return m_formatString; }
        }

        /// <summary>
        /// Gets the smallest difference between two values
        /// </summary>
        public double SmallestPrecision
        {
            get { return m_smallestPrecision; }
        }

        #endregion Properties

        #region Variables

        private string m_formatString;
        private double m_smallestPrecision;

        #endregion Variables
    }
}
