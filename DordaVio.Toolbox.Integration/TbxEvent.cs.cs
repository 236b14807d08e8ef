/*
 * Wraps a native event object as an Event. The timestamp is read once in the constructor and
 * cached. Name, message, source, category and the two byte payloads are fetched from the native
 * object on every access, each call inside a PreventReentrancy scope. Dispose releases the native
 * COM object and clears the reference, after which the getters return empty strings, Unknown and
 * empty collections, while Time keeps its cached value.
 */
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    internal class TbxEvent : Event
    {
        private ITbxEvent m_nativeEvent;
        /// <summary>
        /// Captured once in the constructor, so Time needs no native call and still returns the
        /// value after disposal.
        /// </summary>
        private long m_time;

        internal TbxEvent(ITbxEvent nativeEvent)
        {
            this.m_nativeEvent = nativeEvent;
            using (new PreventReentrancy())
            {
                m_nativeEvent.get_Time(out m_time);
            }
        }

        #region Public Properties

        public override string Name
        {
            get
            {
                // Stays empty once disposal has cleared the native reference; otherwise it is
                // filled by the native call.
                string retValue = string.Empty;
                if (this.m_nativeEvent != null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeEvent.get_Name(out retValue);
                    }
                }
                return retValue;
            }
            set
            {
            }
        }

        public override long Time
        {
            get
            {
                return this.m_time;
            }
        }

        public override string Message
        {
            get
            {
                string retValue = string.Empty;
                if (this.m_nativeEvent != null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeEvent.get_Message(out retValue);
                    }
                }
                return retValue;
            }
        }

        public override string Source
        {
            get
            {
                string retValue = string.Empty;
                if (this.m_nativeEvent != null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeEvent.get_Source(out retValue);
                    }
                }
                return retValue;
            }
        }

        public override EventCategory Category
        {
            get
            {
                // Unknown is returned only when the native object has already been released.
                EventCategory retValue = EventCategory.Unknown;
                if (m_nativeEvent != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeEvent.get_Category(out retValue);
                    }
                }
                return retValue;
            }
        }

        public override ReadOnlyCollection<byte> Information
        {
            get
            {
                byte[] retValue = null;
                if (m_nativeEvent != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeEvent.get_Information(out retValue);
                    }
                }
                // A null array, whether from the native call or after disposal, is replaced by the
                // shared empty array, so callers get an empty collection rather than null.
                return new ReadOnlyCollection<byte>(retValue ?? s_emptyByteArray);
            }
        }

        public override ReadOnlyCollection<byte> Data
        {
            get
            {
                byte[] retValue = null;
                if (m_nativeEvent != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeEvent.get_Data(out retValue);
                    }
                }
                return new ReadOnlyCollection<byte>(retValue ?? s_emptyByteArray);
            }
        }
        #endregion Public Properties

        /// <summary>
        /// Runs the base disposal first, then releases the native object; clearing the field makes
        /// a second call a no-op and switches the properties to their defaults.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (m_nativeEvent != null)
            {
                using (new PreventReentrancy())
                {
                    // ReleaseComObject throws for objects that are not COM wrappers, so a managed
                    // implementation of the interface is only dropped here, not released.
                    if (Marshal.IsComObject(m_nativeEvent))
                    {
                        Marshal.ReleaseComObject(m_nativeEvent);
                    }
                }
                m_nativeEvent = null;
            }
        }

        ~TbxEvent()
        {
            // The native release in Dispose does not depend on the flag, so a finalized wrapper
            // still releases its native object.
            Dispose(false);
        }


        /// <summary>
        /// Shared by every instance; the read-only wrappers built over it cannot change it.
        /// </summary>
        private static readonly byte[] s_emptyByteArray = new byte[0];
    }
}
