using System;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays.Dash
{
	/// <summary>
	/// Encapsulates a channel consumed by a Dash display. Properties can be used to retrieve the
	/// current value of the channel and certain attributes.
	/// </summary>
	/// <devdoc>
	/// To add another channel type to Dash, inherit from this class and implement OnValueChanged to respond
	/// to relevant changes.
	/// </devdoc>
    [System.Diagnostics.DebuggerDisplay("{ChannelName}")]
    public abstract class DashChannel : IDisposable
    {
		#region Fields

		private Channel m_channel;
		/// <summary>
		/// long.MinValue marks "no cursor yet"; Value stays null until Update supplies a real
		/// cursor.
		/// </summary>
		private long m_cursor = long.MinValue;
		private double? m_value;
		/// <summary>
		/// Starts pending so the first read of Value performs a fetch.
		/// </summary>
		private bool m_updatePending = true;
        private bool m_isDisplayVisible = true;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes a new <see cref="DashChannel"/> instance with the specified configuration.
		/// </summary>
		/// <param name="channelName">The name of the channel being consumed by this object.</param>
        protected DashChannel(string channelName)
		{
			this.ChannelName = channelName;
		}

		#endregion Constructors

		#region Methods

        /// <summary>
        /// Disposes this object.
        /// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

        /// <summary>
        /// Override in derived classes to dispose allocated objects.
        /// </summary>
        /// <param name="disposing">
        /// Indicates whether the object is being disposed or finalized - your code should dispose
        /// managed objects only when this parameter is <c>true</c>.
        /// </param>
        /// <remarks>
        /// <para>
        /// This method is called by <see cref="Dispose()"/> to perform cleanup. You should
        /// never call <see cref="Dispose(bool)"/> directly.
        /// </para>
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Channel = null;
            }
        }

		/// <summary>
		/// Update the provider with new time information.
		/// </summary>
		/// <param name="cursor">The new display cursor.</param>
		internal void Update(long cursor)
		{
			// Only stores the cursor and marks the value stale; the fetch waits for the next read
			// of Value. While hidden, no notification is sent, and the IsDisplayVisible setter
			// sends it on becoming visible.
			m_cursor = cursor;
			m_updatePending = true;

            if (IsDisplayVisible)
                OnValueChanged();
		}

		/// <summary>
		/// Lazy fetch. The value is reset to null first, so any failed step leaves null. While
		/// hidden nothing is fetched, the flag stays set, and Value returns the previous result.
		/// </summary>
		private void UpdateValue()
		{
            if (IsDisplayVisible)
            {
			    if (m_updatePending)
			    {
				    m_value = null;
				    double value;
                    bool valid;
				    // Zoh holds the last sample at or before the cursor.
				    if (m_channel != null && (m_cursor != long.MinValue) &&
					    m_channel.GetValueAtTime(m_cursor, InterpolationMode.Zoh, out value, out valid))
				    {
					    if (DisplayUnit != Unit.Default)
						    value = UnitsDatabase.Instance.Convert(value, Quantity, Unit.SI, DisplayUnit);
					    m_value = value;
				    }
                   
                    // Cleared only after an attempt made while visible, so a hidden read never
                    // consumes the pending update.
                    m_updatePending = false;
                }
            }
		}

		#region Event Handlers

		private void m_channel_Terminating(object sender, EventArgs e)
		{
			this.Channel = null;
		}

		/// <summary>
		/// Data or state changes re-fetch at the current cursor rather than waiting for the next
		/// cursor move.
		/// </summary>
		private void m_channel_StateChanged(object sender, StateChangedEventArgs e)
		{
			this.Update(m_cursor);
		}

        private void m_channel_DataChanged(object sender, DataChangedEventArgs e)
		{
			this.Update(m_cursor);
		}

		#endregion

		#endregion

		#region Properties

		/// <summary>
		/// Gets the name of the channel being consumed.
		/// </summary>
		public string ChannelName { get; private set; }

        /// <summary>
        /// Gets the channel's <see cref="Quantity"/>.
        /// </summary>
        public Quantity Quantity { get; protected set; }

        /// <summary>
        /// Gets the units that values obtained from the channel will be in. When not set, the units
        /// will be left unchanged.
        /// </summary>
        protected Unit DisplayUnit { get; set; }

		/// <summary>
		/// Gets or sets the <see cref="Channel"/> that this object is consuming.
		/// </summary>
		public DordaVio.DataAnalysis.Channel Channel
		{
			get { return m_channel; }
			set
			{
				// Moves the event subscriptions to the new channel, marks the value stale, and
				// notifies. Dispose goes through here too, so derived classes receive one last
				// OnValueChanged with no channel.
				if (value != m_channel)
				{
					if (m_channel != null)
					{
						m_channel.Terminating -= new EventHandler(m_channel_Terminating);
						m_channel.DataChanged -= new EventHandler<DataChangedEventArgs>(m_channel_DataChanged);
						m_channel.StateChanged -= m_channel_StateChanged;
					}
					m_channel = value;
					if (m_channel != null)
					{
						m_channel.Terminating += new EventHandler(m_channel_Terminating);
						m_channel.DataChanged += new EventHandler<DataChangedEventArgs>(m_channel_DataChanged);
						m_channel.StateChanged += m_channel_StateChanged;
                    }
                    m_updatePending = true;
                    OnValueChanged();
				}
			}
		}

		/// <summary>
		/// Gets the value of the channel at the time of the last update.
		/// </summary>
		public double? Value
		{
			get
			{
				if (m_updatePending)
					UpdateValue();
				return m_value;
			}
			private set
			{
				if (value != m_value)
				{
					m_value = value;
					this.OnValueChanged();
				}
			}
		}

        /// <summary>
        /// Gets the cursor at the time of the last update.
        /// </summary>
        protected long Cursor
        {
            get { return m_cursor; }
        }

        /// <summary>
        /// Should be called by the display both initially and whenever the display page visibility changes, allowing
        /// the <see cref="DashChannel"/> to avoid performing unnecessary work when hidden.
        /// </summary>
        public bool IsDisplayVisible
        {
            get { return m_isDisplayVisible; }
            set
            {
                if(value != m_isDisplayVisible)
                {
                    m_isDisplayVisible = value;
                    // Catches up derived classes on notifications skipped while hidden, before
                    // OnIsDisplayVisibleChanged runs.
                    if (m_isDisplayVisible && m_updatePending)
                        OnValueChanged();
                    OnIsDisplayVisibleChanged();
                }
            }
        }

		#endregion Properties

        #region Overrides

        /// <summary>
        /// This method fires whenever the <see cref="Value"/> property changes, or there is a display update when
        /// Value was changed prior to the display updating. The derived class should extract the information from
        /// the new value stored in <see cref="Value"/> and perform any actions based on it.
        /// </summary>
        /// <devdoc>
        /// There are some occasions for derived classes to avoid fetching the Value and use another method to
        /// obtain the information they need; for example the <see cref="DashControlChannel"/> isn't interested in
        /// <see cref="Value"/>, and the <see cref="LightChannel"/> only takes information from the channel if it
        /// needs to. These classes will still be updated and can still respond to other criteria, so we can't
        /// just mask update events here.
        /// </devdoc>
        protected abstract void OnValueChanged();

        /// <summary>
        /// Fires whenever <see cref="IsDisplayVisible"/> changes value.
        /// </summary>
        protected virtual void OnIsDisplayVisibleChanged()
        {
        }

        #endregion Overrides
    }
}
