/*
 * Represents a span from Start to End. Add widens it to cover another span, and Length is End
 * minus Start.
 */
namespace DordaVio.DataAccess
{
    public sealed class TimeRegion
    {
        public TimeRegion(long start, long end)
        {
            m_start = start;
            m_end = end;
        }

        public long Start
        {
            get { return m_start; }
            set { m_start = value; }
        }

        public long End
        {
            get { return m_end; }
            set { m_end = value; }
        }

        /// <summary>
        /// Add can only grow the region. For example, 10–20 plus 5–15 becomes 5–20. Nothing checks
        /// that start is no greater than end, so Length can be negative.
        /// </summary>
        public void Add(long start, long end)
        {
            if (start < m_start)
            {
                m_start = start;
            }

            if (end > m_end)
            {
                m_end = end;
            }
        }

        public long Length
        {
            get { return m_end - m_start; }
        }

        private long m_start;
        private long m_end;
    }
}
