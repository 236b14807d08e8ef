using System;
using System.Linq;
using System.Windows;

namespace DordaVio.Icd.Controls
{
	/// <summary>
	/// Consumer of color values from a <see cref="IChannel"/> instance
	/// </summary>
	public class ColorSource : DependencyObject, IColorSource, IChannelConsumer
	{
		#region " Constructor "

		/// <summary>
		/// Initializes a new instance of <see cref="ColorSource"></see>.
		/// </summary>
		public ColorSource() : base()
		{
		}

		#endregion

		#region " Events "

		/// <summary>
		/// Each time the current value of the color source changes, 
		/// this event is fired. This can happen when a property of the source changes
		/// or the <see cref="DordaVio.Icd.Controls.ColorSource.ActiveChannel"/> reports that its <see cref="DordaVio.Icd.Controls.IChannel.ValueChanged"/> event has been raised.
		/// </summary>
		public event EventHandler ColorChanged;

		/// <summary>
		/// Each time the value of the <see cref="DordaVio.Icd.Controls.ColorSource.ColorSourceType"/> property has changed, this event is raised
		/// </summary>
		public event EventHandler ColorSourceTypeChanged;

		/// <summary>
		/// Each time the value of the <see cref="DordaVio.Icd.Controls.ColorSource.FixedColor"/> property has changed, this event is raised
		/// </summary>
		public event EventHandler FixedColorChanged;

		/// <summary>
		/// Each time the value of the <see cref="DordaVio.Icd.Controls.ColorSource.Channel"/> property has changed, this event is raised
		/// </summary>
		public event EventHandler ChannelChanged;

		#endregion

		#region " Fields "

		/// <summary>
		/// Version number to use when User Serialization is in use.
		/// </summary>
		private const int s_currentVersion = 1;

		/// <summary>
		/// Current color value of the Color Source
		/// </summary>
		private System.Windows.Media.Color m_color;

		/// <summary>
		/// Typed instance of the <see cref="DordaVio.Icd.Controls.ColorSource.Brush"/> represented by the ColorSource instance
		/// </summary>
		private System.Windows.Media.SolidColorBrush m_brush;

		/// <summary>
		/// Instance of the <see cref="DordaVio.Icd.Controls.IChannel"/> object which provides the 
		/// data or state for this color source.
		/// </summary>
		private IChannel m_activeChannel;


		/// <summary>
		/// If <c>true</c>, we have hooked up an event handler to the active channel
		/// </summary>
		private bool m_activeChannelHookedUp;

		/// <summary>
		/// Current value of the <see cref="DordaVio.Icd.Controls.ColorSource.m_activeChannel"/> object.
		/// </summary>
		private uint m_activeChannelValue;

		/// <summary>
		/// Color setting for the active channel value
		/// </summary>
		private System.Windows.Media.Color m_activeChannelColorValue;

		#endregion

		#region " Properties "

		/// <summary>
		/// Provides access to the <see cref="System.Windows.Media.Color"/> value stored in the source.
		/// </summary>
		/// <value>
		/// Returns the current color value in the source
		/// </value>
		public System.Windows.Media.Color Color
		{
			get
			{
				return m_color;
			}
			private set
			{
				// Setting an equal color does nothing, so ColorChanged fires only on a real
				// change.
				if (value != m_color)
				{
					m_color = value;
					//
					// if we've created a default brush already, update it
					//
					if (m_brush != null)
					{
						// The brush is created lazily by Brush. Once created it is kept in step
						// here, so callers holding it see updates.
						m_brush.Color = m_color;
					}
					//
					// raise changed event
					//
					if (ColorChanged != null)
					{
						ColorChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Provides a "simple" object to work with when <see cref="DordaVio.Icd.Controls.ColorSource.Color"/> is required.
		/// </summary>
		/// <value>
		/// Returns a <see cref="System.Windows.Media.SolidColorBrush"/> instance representing the 
		/// fixed color or pattern for the source.
		/// </value>
		public System.Windows.Media.SolidColorBrush Brush
		{
			get
			{
				if (m_brush == null)
				{
					m_brush = new System.Windows.Media.SolidColorBrush(m_color);
				}
				return m_brush;
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="DordaVio.Icd.Controls.ColorSourceType"/> for this instance.
		/// </summary>
		/// <value>
		/// Defines how the discrete color value is obtained from this source.
		/// </value>
		public ColorSourceType ColorSourceType
		{
			get
			{
				return (ColorSourceType)GetValue(ColorSourceTypeProperty);
			}
			set
			{
				SetValue(ColorSourceTypeProperty, value);
			}
		}

		/// <summary>
		/// Store the property descriptor for the <see cref="DordaVio.Icd.Controls.ColorSource.ColorSourceType"/> property.
		/// </summary>
		public static DependencyProperty ColorSourceTypeProperty =
				DependencyProperty.Register(
					"ColorSourceType",
					typeof(ColorSourceType),
					typeof(ColorSource),
					new PropertyMetadata(ColorSourceType.Default, OnColorSourceTypePropertyChanged)
				);

		/// <summary>
		/// Method invoked when the value of the <see cref="DordaVio.Icd.Controls.ColorSource.ColorSourceType"/> property is changed
		/// </summary>
		/// <param name="obj">Object invoking the event</param>
		/// <param name="args">Event Args for this event</param>
		private static void OnColorSourceTypePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			((ColorSource)obj).OnColorSourceTypePropertyChanged(args);
		}

		/// <summary>
		/// Method invoked when the value of the <see cref="DordaVio.Icd.Controls.ColorSource.ColorSourceType"/> property is changed
		/// </summary>
		/// <param name="args">Event Args for this event</param>
		private void OnColorSourceTypePropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			// Unhook and rehook because HookupActiveChannel only subscribes while the type is
			// Channel or ChannelValue. Leaving those types therefore drops the handler, and entering
			// one adds the handler.
			UnhookActiveChannel();
			HookupActiveChannel();

			if (ColorSourceTypeChanged != null)
			{
				ColorSourceTypeChanged(this, EventArgs.Empty);
			}

			// UpdateColor runs after ColorSourceTypeChanged, so handlers of that event still see
			// the previous Color.
			UpdateColor();
		}

		/// <summary>
		/// Typed value of the "FixedColor" Dependency Property
		/// </summary>
		/// <value>
		/// Returns the current value of the <see cref="DordaVio.Icd.Controls.ColorSource.FixedColor"/> property.
		/// </value>
		public System.Windows.Media.Color FixedColor
		{
			get
			{
				return (System.Windows.Media.Color)GetValue(FixedColorProperty);
			}
			set
			{
				SetValue(FixedColorProperty, value);
			}
		}

		/// <summary>
		/// <see cref="DependencyProperty"/> instance describing the <see cref="DordaVio.Icd.Controls.ColorSource.FixedColor"/> property.
		/// </summary>
		public static DependencyProperty FixedColorProperty =
				DependencyProperty.Register(
					"FixedColor",
					typeof(System.Windows.Media.Color),
					typeof(ColorSource),
					new PropertyMetadata(System.Windows.Media.Colors.Black, OnFixedColorPropertyChanged)
				);

		/// <summary>
		/// Method invoked when a property change is raised
		/// </summary>
		/// <param name="obj">Instance (of non-static properties) raising the change event.</param>
		/// <param name="args">Event Arguments for the property.</param>
		private static void OnFixedColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			((ColorSource)obj).OnFixedColorPropertyChanged(args);
		}

		/// <summary>
		/// Method invoked when a property change is raised
		/// </summary>
		/// <param name="args">Event Arguments for the property.</param>
		private void OnFixedColorPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			if (FixedColorChanged != null)
			{
				FixedColorChanged(this, EventArgs.Empty);
			}

			UpdateColor();
		}

		/// <summary>
		/// Gets the name of the currently active channel or specifies which channel should be the active channel
		/// </summary>
		/// <value>
		/// If <see cref="DordaVio.Icd.Controls.ColorSourceType"/> is set to <see cref="DordaVio.Icd.Controls.ColorSourceType.Channel"/> or <see cref="DordaVio.Icd.Controls.ColorSourceType.ChannelValue"/>, 
		/// returns the name of the channel from which the color is obtained.
		/// </value>
		public string Channel
		{
			get
			{
				// A non-empty CompiledChannelName overrides the ChannelProperty value for reads,
				// while writes always go to the dependency property.
				if (string.IsNullOrEmpty(CompiledChannelName))
				{
					return (string)GetValue(ChannelProperty);
				}
				else
				{
					return CompiledChannelName;
				}
			}
			set
			{
				SetValue(ChannelProperty, value);
			}
		}

		/// <summary>
		/// <see cref="DependencyProperty"/> instance describing the <see cref="DordaVio.Icd.Controls.ColorSource.Channel"/> property.
		/// </summary>
		public static DependencyProperty ChannelProperty =
				DependencyProperty.Register(
					"Channel",
					typeof(string),
					typeof(ColorSource),
					new PropertyMetadata(string.Empty, OnChannelPropertyChanged)
				);

		/// <summary>
		/// Method invoked when a property change is raised
		/// </summary>
		/// <param name="obj">Instance (of non-static properties) raising the change event.</param>
		/// <param name="args">Event Arguments for the property.</param>
		private static void OnChannelPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			((ColorSource)obj).OnChannelPropertyChanged(args);
		}

		/// <summary>
		/// Method invoked when a property change is raised
		/// </summary>
		/// <param name="args">Event Arguments for the property.</param>
		private void OnChannelPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			if (ChannelChanged != null)
			{
				ChannelChanged(this, EventArgs.Empty);
			}

			// Only ChannelValue sources recompute on a channel name change. The color itself comes
			// from m_activeChannel, not from the name.
			if (ColorSourceType == ColorSourceType.ChannelValue)
			{
				UpdateColor();
			}
		}

		#endregion

		#region " IChannelConsumer Members "

		/// <summary>
		/// Provides access to the name of this Channel
		/// </summary>
		/// <remarks>
		/// Not all color sources make use of channel names, or use channel names, because in some
		/// cases they use a reference to a Channel instance.
		/// </remarks>
		public string CompiledChannelName { get; set; }

		/// <summary>
		/// Gets the name of the channel on which this source depends or uses.
		/// </summary>
		/// <value>If <see cref="DordaVio.Icd.Controls.ColorSource.ColorSourceType"/> is set
		/// to <see cref="ColorSourceType.ChannelValue"/>,
		/// ConsumedChannelName returns the name of the channel from which this instance
		/// obtains its value, otherwise, it returns an empty string.
		/// </value>
		public string ConsumedChannelName
		{
			get
			{
				switch (this.ColorSourceType)
				{
					case ColorSourceType.ChannelValue:
						return Channel;

					default:
						return string.Empty;
				}
			}
		}

		/// <summary>
		/// The active channel for this color source.
		/// </summary>
		/// <value>The active channel for this color source, if any.</value>
		public IChannel ActiveChannel
		{
			get
			{
				return m_activeChannel;
			}
			set
			{
				// Reassigning the same channel is a no-op, so the handler is never subscribed
				// twice.
				if (value != m_activeChannel)
				{
					//
					// release ourself from the existing object
					//
					UnhookActiveChannel();
					//
					// if the ActiveChannel is changed, we need to get rid of any previous handlers.
					// Assign our internal varialble to the new channel
					//
					m_activeChannel = value;
					//
					// Deal with registering for notification
					//
					HookupActiveChannel();
				}
			}
		}

		#endregion

		#region " Methods "

		void HookupActiveChannel()
		{
			//
			// Deal with registering for notification
			//
			if (!m_activeChannelHookedUp && m_activeChannel != null && (ColorSourceType == Icd.Controls.ColorSourceType.ChannelValue || ColorSourceType == Icd.Controls.ColorSourceType.Channel))
			{
				//
				// set up notification for value/state changed
				//
				m_activeChannel.ValueChanged += new EventHandler(m_activeChannel_ValueChanged);
				// UnhookActiveChannel relies on this flag meaning m_activeChannel is non-null and
				// subscribed. ActiveChannel's setter therefore unhooks before replacing the field.
				m_activeChannelHookedUp = true;

				// refresh the cached value from the channel's current value
				if (m_activeChannel.Value.HasValue)
				{
					m_activeChannelValue = unchecked((uint)m_activeChannel.Value.Value);
					m_activeChannelColorValue = unchecked((int)m_activeChannelValue).ToColor();
				}

				// update the color
				UpdateColor();
			}
		}

		void UnhookActiveChannel()
		{
			//
			// Deal with unregistering from notification
			//
			if (m_activeChannelHookedUp)
			{
				//
				// remove notification for value/state changed
				//
				m_activeChannel.ValueChanged -= new EventHandler(m_activeChannel_ValueChanged);
				// Cleared so that a later HookupActiveChannel may subscribe again.
				m_activeChannelHookedUp = false;
			}
		}

		/// <summary>
		/// Interface method for <see cref="DordaVio.Icd.Controls.IColorSource"/> interface.
		/// </summary>
		/// <param name="defaultColor">Color value to use for the various Default Color source type values.</param>
		/// <param name="displayChannel">Active channel to use for channel-driven color source types.</param>
		/// <returns>
		/// Current color value of the color source based on its current state for channel-driven values.
		/// </returns>
		/// <remarks>
		/// This method actually defines the behavior for the <see cref="DordaVio.Icd.Controls.ColorSource.ColorSourceType"/> parameter.
		/// </remarks>
		public System.Windows.Media.Color GetColor(System.Windows.Media.Color defaultColor, IChannel displayChannel)
		{
			System.Windows.Media.Color sourceColor;

			switch (ColorSourceType)
			{
				case ColorSourceType.Default:
					sourceColor = defaultColor;
					break;

				// These types return the cached Color. Gradient instead is evaluated per call
				// against displayChannel, and Default defers to the caller's color.
				case ColorSourceType.ChannelValue:
				case ColorSourceType.Channel:
				case ColorSourceType.Fixed:
				case ColorSourceType.None:
					sourceColor = Color;
					break;

				case ColorSourceType.Gradient:
					// With no channel, or a channel without a value, the gradient falls back to
					// defaultColor.
					if (displayChannel != null && displayChannel.Value.HasValue)
					{
						sourceColor = displayChannel.GetColorAtValue(displayChannel.Value.Value);
					}
					else
					{
						sourceColor = defaultColor;
					}
					break;

				default:
					throw new UnexpectedEnumValueException("ColorSourceType", (int)ColorSourceType, typeof(ColorSourceType));
			}

			return sourceColor;
		}

		/// <summary>
		/// Method invoked when the <see cref="DordaVio.Icd.Controls.ColorSource.ActiveChannel"/> object <see cref="DordaVio.Icd.Controls.IChannel.Value"/> 
		/// has changed
		/// </summary>
		/// <param name="sender">Object raising the event</param>
		/// <param name="e">Event arguments for the event</param>
		private void m_activeChannel_ValueChanged(object sender, EventArgs e)
		{
			if (m_activeChannel.Value.HasValue)
			{
				// The channel value is reinterpreted bitwise as a packed ARGB word, not scaled or
				// clamped.
				uint newValue = unchecked((uint)m_activeChannel.Value.Value);

				// Repeated notifications with the same value neither recompute the color nor raise
				// ColorChanged. The cached value starts at zero, so a first value of zero is
				// ignored and the color stays at its initial default.
				if (newValue != m_activeChannelValue)
				{
					m_activeChannelValue = newValue;
					// The cached color is refreshed even when the type is not ChannelValue, so
					// switching to ChannelValue later uses the latest value.
					m_activeChannelColorValue = unchecked((int)m_activeChannelValue).ToColor();
					if (ColorSourceType == ColorSourceType.ChannelValue)
					{
						UpdateColor();
					}
				}
			}

			if (ColorSourceType == ColorSourceType.Channel)
			{
				UpdateColor();
			}
		}

		/// <summary>
		/// Updates the value of the <see cref="DordaVio.Icd.Controls.ColorSource.Color"/> property based on
		/// the <see cref="ColorSourceType"/> property.
		/// </summary>
		private void UpdateColor()
		{
			System.Windows.Media.Color newColor;

			switch (ColorSourceType)
			{
				case Icd.Controls.ColorSourceType.Default:
				case Icd.Controls.ColorSourceType.None:
					// Default and None cache Transparent. GetColor still returns defaultColor for
					// Default.
					newColor = System.Windows.Media.Colors.Transparent;
					break;

				case Icd.Controls.ColorSourceType.Fixed:
					newColor = FixedColor;
					break;

				case Icd.Controls.ColorSourceType.Channel:
					// Without an active channel, Channel and ChannelValue fall back to FixedColor.
					newColor = (m_activeChannel != null) ? m_activeChannel.Color : FixedColor;
					break;

				case Icd.Controls.ColorSourceType.ChannelValue:
					newColor = (m_activeChannel != null) ? m_activeChannelColorValue : FixedColor;
					break;

				case Icd.Controls.ColorSourceType.Gradient:
					// Gradient caches FixedColor, because the real gradient color depends on the
					// channel passed to GetColor.
					newColor = FixedColor;
					break;

				default:
					throw new UnexpectedEnumValueException("ColorSourceType", (int)ColorSourceType, typeof(ColorSourceType));
			}

			Color = newColor;
		}

		#endregion
	}
}
