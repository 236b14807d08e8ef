namespace DordaVio.Toolbox.Integration
{
    using DordaVio.DataAnalysis;
    using DordaVio.Toolbox.Integration.Native;

    /// <summary>
    /// This class represents a priority.
    /// </summary>
    internal sealed class TbxPriority : Priority
    {
        #region Fields

        /// <summary>
        /// The native priority COM interface.
        /// </summary>
        private ITbxPriority m_nativePriority;

        /// <summary>
        /// The number of subscribed connections to <see cref="m_nativePriority"/>.
        /// </summary>
        private int m_nConnections;

        /// <summary>
        /// The native connection cookie associated with the Priority object.
        /// </summary>
        private int m_nCookie;

        #endregion

        /// <summary>
        /// Initializes a new instance of the TbxPriority class.
        /// </summary>
        /// <param name="nativePriority">The native priority object.</param>
        internal TbxPriority(ITbxPriority nativePriority)
        {
            // Null is accepted. Getters then return defaults (black colours, Id 0, an empty Name),
            // and setters do nothing.
            m_nativePriority = nativePriority;
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing">
        /// True when called by managed code; false when called by native code.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The try/finally makes sure base.Dispose runs even if releasing the COM object
            // throws.
            try
            {
                // Released on both the Dispose and the finalizer path. Afterwards NativePriority
                // returns null and the members fall back to their defaults.
                if (m_nativePriority != null)
                {
                    using (new PreventReentrancy())
                    {
                        if (System.Runtime.InteropServices.Marshal.IsComObject(m_nativePriority))
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_nativePriority);
                        }
                    }

                    m_nativePriority = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Destructs the object.
        /// </summary>
        ~TbxPriority()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gets the native priority object.
        /// </summary>
        /// <value>
        /// The native priority object.
        /// </value>
        internal ITbxPriority NativePriority
        {
            get
            {
                // The reference stays owned by this wrapper and is released when the wrapper is
                // disposed. TbxPriorities uses it as its cache key.
                return m_nativePriority;
            }
        }

        /// <summary>
        /// Gets or sets the priority background color.
        /// </summary>
        /// <value>
        /// A <see cref="System.Drawing.Color"/> representing the priority background color.
        /// </value>
        public override System.Drawing.Color BackgroundColor
        {
            get
            {
                // When there is no native priority, 0 is returned, and FromOle turns it into
                // opaque black.
                int color = 0;

                if (m_nativePriority != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativePriority.get_BackColour(out color);
                    }
                }

                return System.Drawing.ColorTranslator.FromOle(color);
            }
            set
            {
                if (m_nativePriority != null)
                {
                    using (new PreventReentrancy())
                    {
                        // ToOle packs red into the low byte: Color.FromArgb(255, 0, 0) becomes
                        // 0x000000FF. Alpha is dropped, and known system colours are sent as OLE
                        // system-colour values rather than RGB.
                        m_nativePriority.put_BackColour(System.Drawing.ColorTranslator.ToOle(value));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the priority foreground color.
        /// </summary>
        /// <value>
        /// A <see cref="System.Drawing.Color"/> representing the priority foreground color.
        /// </value>
        public override System.Drawing.Color ForegroundColor
        {
            get
            {
                int color = 0;

                if (m_nativePriority != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativePriority.get_ForeColour(out color);
                    }
                }

                return System.Drawing.ColorTranslator.FromOle(color);
            }
            set
            {
                if (m_nativePriority != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativePriority.put_ForeColour(System.Drawing.ColorTranslator.ToOle(value));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the priority identifier.
        /// </summary>
        /// <value>
        /// The priority identifier.
        /// </value>
        public override int Id
        {
            get
            {
                int id = 0;

                if (m_nativePriority != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativePriority.get_ID(out id);
                    }
                }

                return id;
            }
        }

        /// <summary>
        /// Gets or sets the priority name.
        /// </summary>
        /// <value>
        /// The priority name.
        /// </value>
        public override string Name
        {
            get
            {
                string name = string.Empty;

                if (m_nativePriority != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativePriority.get_Name(out name);
                    }
                }

                return name;
            }
            set
            {
                if (m_nativePriority != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativePriority.put_Name(value);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes to any events that this object is interested in.
        /// </summary>
        protected override void Subscribe()
        {
            // Subscriptions are reference-counted. Only the first subscriber opens the native
            // connection, and the cookie is kept for the last Unsubscribe.
            if (m_nConnections == 0)
            {
                NotificationHelper.SubscribeToObject(
                    m_nativePriority,
                    this,
                    typeof(ITbxPriority),
                    ref m_nCookie);
            }

            m_nConnections++;
        }

        /// <summary>
        /// Unsubscribes from any events that this object is interested in.
        /// </summary>
        protected override void Unsubscribe()
        {
            // Calls must pair one-to-one with Subscribe. The connection closes only when the count
            // returns to exactly zero.
            m_nConnections--;

            if (m_nConnections == 0)
            {
                NotificationHelper.UnsubscribeFromObject(m_nativePriority, ref m_nCookie);
            }
        }
    }
}
