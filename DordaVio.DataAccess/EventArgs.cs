/*
 * Defines immutable payloads for change notifications: each type stores its constructor arguments
 * in private fields and exposes them through get-only properties, so values never change after
 * construction. Only ChannelDataChangedArgs checks its input; it and GenericEventArgs derive from
 * EventArgs, while EventChange and LapUpdate are plain classes.
 */
using System;

namespace DordaVio.DataAccess
{
    public sealed class ChannelDataChangedArgs : EventArgs
    {
        private string m_name;
        private long m_start;
        private long m_end;

        /// <summary>
        /// Start and end are stored as given, with no check that start is not after end.
        /// </summary>
        public ChannelDataChangedArgs(string name, long start, long end)
        {
            m_name = name;
            m_start = start;
            m_end = end;
            // Rejects empty and whitespace-only names as well as null, still reporting
            // ArgumentNullException; because it throws, no half-built instance reaches the caller.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Gets the modified session data start offset time
        /// </summary>
        public long Start
        {
            get
            {
                return m_start;
            }
        }

        /// <summary>
        /// Gets the modified session data end offset time
        /// </summary>
        public long End
        {
            get
            {
                return m_end;
            }
        }
    }

    /// <summary>
    /// Event args for the SessionEventChanged event.
    /// </summary>
    public sealed class EventChange
    {
        private string m_name;
        private long m_startTime;
        private long m_endTime;

        /// <summary>
        /// Nothing is validated here: name may be null and the times are not compared.
        /// </summary>
        public EventChange(string name, long startTime, long endTime)
        {
            m_name = name;
            m_startTime = startTime;
            m_endTime = endTime;
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        public long StartTime
        {
            get
            {
                return m_startTime;
            }
        }

        public long EndTime
        {
            get
            {
                return m_endTime;
            }
        }
    }

    public sealed class LapUpdate
    {
        private int m_number;
        private long m_time;
        
        public LapUpdate(int number, long time)
        {
            m_number = number;
            m_time = time;
        }

        public int Number
        {
            get
            {
                return m_number;
            }
        }

        public long Time
        {
            get
            {
                return m_time;
            }
        }
    }

    /// <summary>
    /// Carries one value of any type; for a reference type, Data returns the same object that was
    /// passed in.
    /// </summary>
    public sealed class GenericEventArgs<ItemType> : EventArgs
    {
        private ItemType m_data;

        public ItemType Data
        {
            get
            {
                return m_data;
            }
        }

        /// <summary>
        /// Null data is accepted and returned unchanged by Data.
        /// </summary>
        public GenericEventArgs(ItemType data)
        {
            m_data = data;
        }
    }
}
