namespace DordaVio.Toolbox.Displays.GridDisplay
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using DordaVio.DataAnalysis;

	/// <summary>
	/// Wraps a data selection and its channels as a data item to be displayed.
	/// </summary>
	public sealed class DataSelectionDataItem : IDisposable
	{
		private bool m_realTime;
		private DataSelection m_dataSelection;
		private Outing m_outing;
		private Color m_color;
		private string m_caption;
		private long m_startTime;
		private long m_endTime;
		/// <summary>
		/// Owns these items; each is disposed when it is removed or when this item is cleaned up.
		/// </summary>
		private readonly List<ChannelDataItem> m_channels = new List<ChannelDataItem>();
		
		/// <summary>
		/// Initializes a new instance of the <see cref="DataSelectionDataItem"/> class.
		/// </summary>
		/// <param name="dataSelection">The dataSelection.</param>
		public DataSelectionDataItem(DataSelection dataSelection)
		{
			m_dataSelection = dataSelection;
			m_caption = m_dataSelection.Caption;
			m_color = m_dataSelection.Color;
			m_realTime = m_dataSelection.RealTime;
			m_dataSelection.CaptionChanged += m_dataSelection_CaptionChanged;
			m_dataSelection.ColorChanged += m_dataSelection_ColorChanged;
			m_dataSelection.OutingChanged += m_dataSelection_OutingChanged;
			m_dataSelection.Terminating += m_dataSelection_Terminating;
			m_dataSelection.TimesChanged += m_dataSelection_TimesChanged;
			// Run once here so the outing and times are captured at construction just as on a
			// later change.
			m_dataSelection_OutingChanged(null, null);
		}

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		public void Dispose()
		{
			CleanupOuting();
			CleanupDataSelection();
		}

		private void CleanupOuting()
		{
			if (m_outing != null)
			{
				if (m_realTime)
				{
					// Detached only when real time, matching the condition under which it was
					// attached.
					m_outing.LapMarkers.OutingTimesChanged -= LapMarkers_OutingTimesChanged;
				}
				m_outing.Terminating -= m_outing_Terminating;
				m_outing = null;
			}
		}

		/// <summary>
		/// Cleans up the data selection and its channels.
		/// </summary>
		public void CleanupDataSelection()
		{
			// Channels are released before the selection they belong to is let go.
			CleanupChannels();
			if (m_dataSelection != null)
			{
				m_dataSelection.CaptionChanged -= m_dataSelection_CaptionChanged;
				m_dataSelection.ColorChanged -= m_dataSelection_ColorChanged;
				m_dataSelection.OutingChanged -= m_dataSelection_OutingChanged;
				m_dataSelection.Terminating -= m_dataSelection_Terminating;
				m_dataSelection.TimesChanged -= m_dataSelection_TimesChanged;
				m_dataSelection = null;
			}
		}

		private void CleanupChannels()
		{
			foreach (ChannelDataItem cdi in m_channels)
			{
				cdi.Dispose();
			}
			m_channels.Clear();
		}

		/// <summary>
		/// Gets the caption associated with the data.
		/// </summary>
		/// <value>The caption.</value>
		public string Caption
		{
			get
			{
				return m_caption;
			}
		}

		/// <summary>
		/// Gets the color associated with the data.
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
		/// Gets a value indicating whether the data is in real time.
		/// </summary>
		/// <value>
		/// <c>true</c> if the data is in real time; otherwise, <c>false</c>.
		/// </value>
		public bool RealTime
		{
			get
			{
				return m_realTime;
			}
		}

		/// <summary>
		/// Gets the start time.
		/// </summary>
		/// <value>The start time.</value>
		public long StartTime
		{
			get
			{
				return m_startTime;
			}
		}

		/// <summary>
		/// Gets the end time.
		/// </summary>
		/// <value>The end time.</value>
		public long EndTime
		{
			get
			{
				return m_endTime;
			}
		}

		/// <summary>
		/// Gets a reference to the DataSelection.
		/// </summary>
		/// <value>The <see cref="DataSelection"/>.</value>
		public DataSelection DataSelection
		{
			get
			{
				return m_dataSelection;
			}
		}

		/// <summary>
		/// Gets a list of the channels.
		/// </summary>
		/// <value>The list of channels.</value>
		public IEnumerable<ChannelDataItem> Channels
		{
			get
			{
				return m_channels;
			}
		}
		
		/// <summary>
		/// Gets or sets the names of the channels.
		/// </summary>
		/// <value>The channel names.</value>
		public IEnumerable<QuantifiedName> ChannelNames
		{
			get
			{
				return m_channels.Select(c => c.Name);
			}
			set
			{
				// Existing items whose names appear again are reused; any left over are disposed
				// at the end.
				List<ChannelDataItem> rem = new List<ChannelDataItem>(m_channels);
				m_channels.Clear();
				if (value != null)
				{
					foreach (QuantifiedName name in value)
					{
						// Items whose channel has already ended are not reused, so a fresh channel
						// is created for that name.
						ChannelDataItem cdi = rem.SingleOrDefault(c => c.Channel != null && c.Name == name);
						if (cdi == null)
						{
							Channel channel = Channel.GetChannel(name);
							// The selection is assigned before wrapping, because ChannelDataItem
							// reads its properties through it.
							channel.DataSelection = m_dataSelection;
							cdi = new ChannelDataItem(channel);
						}
						else
						{
							rem.Remove(cdi);
						}
						m_channels.Add(cdi);
					}
				}
				foreach (ChannelDataItem cdi in rem)
				{
					cdi.Dispose();
				}
			}
		}

		/// <summary>
		/// Occurs when the caption changes.
		/// </summary>
		public event EventHandler CaptionChanged;

		/// <summary>
		/// Occurs when the color changes.
		/// </summary>
		public event EventHandler ColorChanged;

		/// <summary>
		/// Occurs when the start time changes.
		/// </summary>
		public event EventHandler StartTimeChanged;

		/// <summary>
		/// Occurs when the end time changes.
		/// </summary>
		public event EventHandler EndTimeChanged;

		private void m_outing_Terminating(object sender, EventArgs e)
		{
			CleanupOuting();
		}

		private void m_dataSelection_Terminating(object sender, EventArgs e)
		{
			// The outing is released first, because CleanupOuting reads m_realTime and the
			// handlers attached to the outing.
			CleanupOuting();
			CleanupDataSelection();
		}

		private void m_dataSelection_CaptionChanged(object sender, EventArgs e)
		{
			string c = m_dataSelection.Caption;
			if (c != m_caption)
			{
				m_caption = c;
				if (CaptionChanged != null)
				{
					CaptionChanged(this, EventArgs.Empty);
				}
			}
		}

		private void m_dataSelection_ColorChanged(object sender, EventArgs e)
		{
			Color c = m_dataSelection.Color;
			if (c != m_color)
			{
				m_color = c;
				if (ColorChanged != null)
				{
					ColorChanged(this, EventArgs.Empty);
				}
			}
		}

		private void m_dataSelection_OutingChanged(object sender, EventArgs e)
		{
			// Detaches from the previous outing before taking the new one, so there is never more
			// than one subscription.
			CleanupOuting();
			m_outing = m_dataSelection.Outing;
			if (m_outing != null)
			{
				m_outing.Terminating += m_outing_Terminating;
				if (m_realTime)
				{
					m_outing.LapMarkers.OutingTimesChanged += LapMarkers_OutingTimesChanged;
					// Seeds the end time straight away from the current lap markers instead of
					// waiting for their first change.
					LapMarkers_OutingTimesChanged(null, new TimesChangedEventArgsHelper().GetTimesChangedEventArgs(
						m_outing.LapMarkers.OutingStartTime, m_outing.LapMarkers.OutingEndTime));
				}
			}
			m_dataSelection_TimesChanged(null, EventArgs.Empty);
		}

		private void m_dataSelection_TimesChanged(object sender, EventArgs e)
		{
			// Only the start time comes from the selection; the end time is updated only from the
			// lap markers of a real-time outing.
			long l = m_dataSelection.StartTime;
			if (l != m_startTime)
			{
				m_startTime = l;
				if (StartTimeChanged != null)
				{
					StartTimeChanged(this, EventArgs.Empty);
				}
			}
		}

		private void LapMarkers_OutingTimesChanged(object sender, TimesChangedEventArgs e)
		{
			// Only the end of the region is used, and the event is raised only when it differs.
			if (e.Region.End != m_endTime)
			{
				m_endTime = e.Region.End;
				if (EndTimeChanged != null)
				{
					EndTimeChanged(this, EventArgs.Empty);
				}
			}
		}
	}
}
