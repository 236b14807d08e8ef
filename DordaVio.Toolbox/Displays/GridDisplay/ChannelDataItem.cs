namespace DordaVio.Toolbox.Displays.GridDisplay
{
	using System;
	using System.Drawing;
	using DordaVio.DataAnalysis;

	/// <summary>
	/// Wraps a channel as a data item to be displayed.
	/// </summary>
	public sealed class ChannelDataItem : IDisposable
	{
		private Channel m_channel;
		private readonly QuantifiedName m_name;
		private PropertySet m_properties;
		private Color m_color;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ChannelDataItem"/> class.
		/// </summary>
		/// <param name="channel">The channel.</param>
		public ChannelDataItem(Channel channel)
		{
			m_channel = channel;
			// The channel must already belong to a data selection, because its properties are
			// looked up through it below.
			m_channel.Terminating += m_channel_Terminating;
			m_channel.DataChanged += m_channel_DataChanged;
			m_name = m_channel.Name;
			m_properties = m_channel.DataSelection.ADM.ChannelProperties[m_channel.Name];
			m_properties.Changed += m_properties_Changed;
			// The colour is cached so changes can be detected and reported only when it actually
			// differs.
			m_color = (Color)m_properties.GetPropertyValue("Color");
		}

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Disposing disposes the wrapped channel, so this item owns it.
				CleanupChannel();
			}
		}

		/// <summary>
		/// Cleanups the channel.
		/// </summary>
		public void CleanupChannel()
		{
			// Safe to call more than once; after it runs, Channel is null and State reports no
			// data.
			if (m_channel != null)
			{
				m_channel.Terminating -= m_channel_Terminating;
				m_channel.DataChanged -= m_channel_DataChanged;
				m_channel.Dispose();
				m_channel = null;
			}
			if (m_properties != null)
			{
				m_properties.Changed -= m_properties_Changed;
				m_properties = null;
			}
		}

		/// <summary>
		/// Gets the color associated with the channel.
		/// </summary>
		/// <value>The color.</value>
		public Color Color
		{
			get
			{
				return m_color;
			}
		}

		/// <summary>
		/// Gets a reference to the channel.
		/// </summary>
		/// <value>The <see cref="Channel"/>.</value>
		public Channel Channel
		{
			get
			{
				return m_channel;
			}
		}

		/// <summary>
		/// Gets the name of the channel.
		/// </summary>
		/// <value>The <see cref="QuantifiedName"/>.</value>
		public QuantifiedName Name
		{
			get
			{
				return m_name;
			}
		}

		/// <summary>
		/// Gets the state of the channel's data.
		/// </summary>
		/// <value>The <see cref="DataState"/> of the channel, or no data if the channel has gone.</value>
		public DataState State
		{
			get
			{
				return (m_channel == null) ? DataState.NoData : m_channel.State;
			}
		}

		/// <summary>
		/// Occurs when the data in the Channel changes.
		/// </summary>
		public event EventHandler DataChanged;

		/// <summary>
		/// Occurs when the color associated with the channel changes.
		/// </summary>
		public event EventHandler ColorChanged;

		/// <summary>
		/// Releases the channel when it ends so this item holds no reference to it.
		/// </summary>
		private void m_channel_Terminating(object sender, EventArgs e)
		{
			CleanupChannel();
		}

		private void m_channel_DataChanged(object sender, DataChangedEventArgs e)
		{
			if (DataChanged != null)
			{
				DataChanged(this, EventArgs.Empty);
			}
		}

		private void m_properties_Changed(object sender, EventArgs e)
		{
			// Property changes that leave the colour the same do not raise ColorChanged.
			Color c = (Color)m_properties.GetPropertyValue("Color");
			if (c != m_color)
			{
				m_color = c;
				if (ColorChanged != null)
				{
					ColorChanged(this, EventArgs.Empty);
				}
			}
		}
	}
}
