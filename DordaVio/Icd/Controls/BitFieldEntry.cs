using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Describes a single entry in a bit field.
    /// </summary>
    [DebuggerDisplay("[{Value}] {Text}")]
    public class BitFieldEntry : DependencyObject
    {
        /// <summary>
        /// The default value for the <see cref="Color"/> property.
        /// </summary>
        public static Color DefaultColor = Color.FromArgb(255, 50, 205, 50);
        /// <summary>
        /// The default value for the <see cref="Text"/> property.
        /// </summary>
        public const string DefaultText = "Off";
        /// <summary>
        /// The default value for the <see cref="Value"/> property.
        /// </summary>
        public const int DefaultValue = 0;

        /// <summary>
        /// A <see cref="DependencyProperty"/> for the <see cref="Color"/> property.
        /// </summary>
        public static DependencyProperty ColorProperty = DependencyProperty.Register("Color",
            typeof(Color), typeof(BitFieldEntry), new PropertyMetadata(DefaultColor, OnColorPropertyChanged));
        /// <summary>
        /// A <see cref="DependencyProperty"/> for the <see cref="Text"/> property.
        /// </summary>
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text",
            typeof(string), typeof(BitFieldEntry), new PropertyMetadata(DefaultText, OnTextPropertyChanged));
        /// <summary>
        /// A <see cref="DependencyProperty"/> for the <see cref="Value"/> property.
        /// </summary>
        public static DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(int), typeof(BitFieldEntry), new PropertyMetadata(DefaultValue, OnValuePropertyChanged));

        /// <summary>
        /// Initializes a <see cref="BitFieldEntry"/>.
        /// </summary>
        public BitFieldEntry()
        {
        }

        /// <summary>
        /// Gets or sets the color used for the <see cref="BitFieldEntry"/>.
        /// </summary>
        [System.ComponentModel.Description("The color of the bit field entry")]
        public Color Color
        {
            // Color is a struct, so editing a copy read from here changes nothing. Assign a whole
            // new Color to store it and raise ColorChanged.
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text used for the <see cref="BitFieldEntry"/>.
        /// </summary>
        [System.ComponentModel.Description("The text for the bit field entry")]
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the value used for the <see cref="BitFieldEntry"/>.
        /// </summary>
        [System.ComponentModel.Description("The value for the bit field entry")]
        public int Value
        {
            // A signed int with a default of 0. Nothing here limits it to the bits of the owning
            // field's Bitmask.
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// An event raised when a property has changed.
        /// </summary>
        public event EventHandler ColorChanged;
        /// <summary>
        /// An event raised when a property has changed.
        /// </summary>
        public event EventHandler TextChanged;
        /// <summary>
        /// An event raised when a property has changed.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Fires only when the effective value changes. A BitField holding this entry subscribes to
        /// ColorChanged, TextChanged and ValueChanged, and forwards each one as its own
        /// EntriesChanged.
        /// </summary>
        private static void OnColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BitFieldEntry)obj).OnColorChanged(EventArgs.Empty);
        }

        private void OnColorChanged(EventArgs args)
        {
            if (ColorChanged != null)
                ColorChanged.Invoke(this, EventArgs.Empty);
        }

        private static void OnTextPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BitFieldEntry)obj).OnTextChanged(EventArgs.Empty);
        }

        private void OnTextChanged(EventArgs args)
        {
            if (TextChanged != null)
                TextChanged.Invoke(this, EventArgs.Empty);
        }

        private static void OnValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BitFieldEntry)obj).OnValueChanged(EventArgs.Empty);
        }

        /// <summary>
        /// The event carries no old or new value; handlers read Value from the sender.
        /// </summary>
        private void OnValueChanged(EventArgs args)
        {
            if (ValueChanged != null)
                ValueChanged.Invoke(this, EventArgs.Empty);
        }
    }
}
