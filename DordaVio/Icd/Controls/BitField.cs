using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Describes a bit field with <see cref="Entries"/> describing each used bit.
    /// </summary>
    [DebuggerDisplay("{BitFieldName}")]
    public class BitField : DependencyObject
    {
        /// <summary>
        /// The default value for the <see cref="BitFieldName"/> property.
        /// </summary>
        public const string DefaultBitFieldName = "";
        /// <summary>
        /// The default value for the <see cref="Abbr"/> property.
        /// </summary>
        public const string DefaultAbbr = "";
        /// <summary>
        /// The default value for the <see cref="Bitmask"/> property.
        /// </summary>
        public const uint DefaultMask = 1;
        /// <summary>
        /// The default value for the <see cref="DefaultColor"/> property.
        /// </summary>
        public static Color DefaultDefaultColor = Colors.Gray;
        /// <summary>
        /// The default value for the <see cref="DefaultText"/> property.
        /// </summary>
        public const string DefaultDefaultText = "Unknown";

        /// <summary>
        /// A <see cref="DependencyProperty"/> for the <see cref="BitFieldName"/> property.
        /// </summary>
        public static DependencyProperty BitFieldNameProperty = DependencyProperty.Register("BitFieldName",
            typeof(string), typeof(BitField), new PropertyMetadata(DefaultBitFieldName, OnNamePropertyChanged));
        /// <summary>
        /// A <see cref="DependencyProperty"/> for the <see cref="Abbr"/> property.
        /// </summary>
        public static DependencyProperty AbbrProperty = DependencyProperty.Register("Abbr",
            typeof(string), typeof(BitField), new PropertyMetadata(DefaultAbbr, OnAbbrPropertyChanged));
        /// <summary>
        /// A <see cref="DependencyProperty"/> for the <see cref="Bitmask"/> property.
        /// </summary>
        public static DependencyProperty MaskProperty = DependencyProperty.Register("Mask",
            typeof(uint), typeof(BitField), new PropertyMetadata(DefaultMask, OnMaskPropertyChanged));
        /// <summary>
        /// A <see cref="DependencyProperty"/> for the <see cref="DefaultColor"/> property.
        /// </summary>
        public static DependencyProperty DefaultColorProperty = DependencyProperty.Register("DefaultColor",
            typeof(Color), typeof(BitField), new PropertyMetadata(DefaultDefaultColor, OnDefaultColorPropertyChanged));
        /// <summary>
        /// A <see cref="DependencyProperty"/> for the <see cref="DefaultText"/> property.
        /// </summary>
        public static DependencyProperty DefaultTextProperty = DependencyProperty.Register("DefaultText",
            typeof(string), typeof(BitField), new PropertyMetadata(DefaultDefaultText, OnDefaultTextPropertyChanged));
        /// <summary>
        /// A <see cref="DependencyProperty"/> for the <see cref="Entries"/> property.
        /// </summary>
        public static DependencyProperty EntriesProperty = DependencyProperty.Register("Entries",
            typeof(ObservableCollection<BitFieldEntry>), typeof(BitField), new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Initializes a <see cref="BitField"/>.
        /// </summary>
        public BitField()
        {
            // The collection is created per instance here. A collection given as the
            // PropertyMetadata default would be a single object shared by every BitField.
            SetValue(EntriesProperty, new ObservableCollection<BitFieldEntry>());
            // Entries has no CLR setter, so this collection and the handler on it normally last
            // for the life of the BitField.
            Entries.CollectionChanged += Entries_CollectionChanged;
        }

        /// <summary>
        /// Gets or sets the name of the <see cref="BitField"/>.
        /// </summary>
        [System.ComponentModel.Description("The name of the bit field")]
        public string BitFieldName
        {
            get { return (string)GetValue(BitFieldNameProperty); }
            set { SetValue(BitFieldNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the abbreviation of the <see cref="BitField"/>.
        /// </summary>
        [System.ComponentModel.Description("The abbreviation of the bit field")]
        public string Abbr
        {
            get { return (string)GetValue(AbbrProperty); }
            set { SetValue(AbbrProperty, value); }
        }

        /// <summary>
        /// Gets or sets the bit mask of the <see cref="BitField"/>.
        /// </summary>
        [System.ComponentModel.Description("The bit mask for the bit field")]
        public uint Bitmask
        {
            get { return (uint)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        /// <summary>
        /// Gets or sets the default color of the <see cref="BitField"/>.
        /// </summary>
        [System.ComponentModel.Description("The default color for the bit field")]
        public Color DefaultColor
        {
            get { return (Color)GetValue(DefaultColorProperty); }
            set { SetValue(DefaultColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the default text of the <see cref="BitField"/>.
        /// </summary>
        [System.ComponentModel.Description("The default text for the bit field")]
        public string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }

        /// <summary>
        /// Gets the entries of the <see cref="BitField"/>.
        /// </summary>
        [System.ComponentModel.Description("The entries for the bit field")]
        public ObservableCollection<BitFieldEntry> Entries
        {
            get { return (ObservableCollection<BitFieldEntry>)GetValue(EntriesProperty); }
        }

        /// <summary>
        /// Old items are detached before new ones are attached, so a Replace moves the handlers
        /// from the outgoing entry to the incoming one. Adding the same entry twice attaches its
        /// handlers twice, so each of its changes raises EntriesChanged twice; removing one copy
        /// detaches one set.
        /// </summary>
        private void Entries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (BitFieldEntry entry in e.OldItems)
                {
                    entry.ColorChanged -= Entry_Changed;
                    entry.TextChanged -= Entry_Changed;
                    entry.ValueChanged -= Entry_Changed;
                }
            }

            if (e.NewItems != null)
            {
                foreach (BitFieldEntry entry in e.NewItems)
                {
                    entry.ColorChanged += Entry_Changed;
                    entry.TextChanged += Entry_Changed;
                    entry.ValueChanged += Entry_Changed;
                }
            }
        }

        /// <summary>
        /// Forwards any entry change as EntriesChanged, with the entry rather than the BitField as
        /// sender, so listeners can tell which entry changed. Adding or removing entries does not
        /// by itself raise EntriesChanged.
        /// </summary>
        private void Entry_Changed(object sender, EventArgs e)
        {
            if (EntriesChanged != null)
                EntriesChanged.Invoke(sender, e);
        }

        /// <summary>
        /// An event raised when a property has changed.
        /// </summary>
        public event EventHandler BitFieldNameChanged;
        /// <summary>
        /// An event raised when a property has changed.
        /// </summary>
        public event EventHandler AbbrChanged;
        /// <summary>
        /// An event raised when a property has changed.
        /// </summary>
        public event EventHandler BitmaskChanged;
        /// <summary>
        /// An event raised when a property has changed.
        /// </summary>
        public event EventHandler DefaultColorChanged;
        /// <summary>
        /// An event raised when a property has changed.
        /// </summary>
        public event EventHandler DefaultTextChanged;
        /// <summary>
        /// An event raised when a property has changed.
        /// </summary>
        public event EventHandler EntriesChanged;

        /// <summary>
        /// WPF calls property-changed callbacks only when the effective value changes, so setting a
        /// property to its current value raises no event. The event arguments are always
        /// EventArgs.Empty; old and new values are not passed on.
        /// </summary>
        private static void OnNamePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BitField)obj).OnNameChanged(EventArgs.Empty);
        }

        private void OnNameChanged(EventArgs args)
        {
            if (BitFieldNameChanged != null)
                BitFieldNameChanged.Invoke(this, EventArgs.Empty);
        }

        private static void OnAbbrPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BitField)obj).OnAbbrChanged(EventArgs.Empty);
        }

        private void OnAbbrChanged(EventArgs args)
        {
            if (AbbrChanged != null)
                AbbrChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The dependency property behind Bitmask is registered under the name "Mask"; changes to
        /// it raise BitmaskChanged.
        /// </summary>
        private static void OnMaskPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BitField)obj).OnMaskChanged(EventArgs.Empty);
        }

        private void OnMaskChanged(EventArgs args)
        {
            if (BitmaskChanged != null)
                BitmaskChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Color is a struct, so only assigning a whole new Color to DefaultColor raises
        /// DefaultColorChanged.
        /// </summary>
        private static void OnDefaultColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BitField)obj).OnDefaultColorChanged(EventArgs.Empty);
        }

        private void OnDefaultColorChanged(EventArgs args)
        {
            if (DefaultColorChanged != null)
                DefaultColorChanged.Invoke(this, EventArgs.Empty);
        }

        private static void OnDefaultTextPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BitField)obj).OnDefaultTextChanged(EventArgs.Empty);
        }

        private void OnDefaultTextChanged(EventArgs args)
        {
            if (DefaultTextChanged != null)
                DefaultTextChanged.Invoke(this, EventArgs.Empty);
        }

        private static void OnEntriesPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((BitField)obj).OnEntriesChanged(EventArgs.Empty);
        }

        private void OnEntriesChanged(EventArgs args)
        {
            if (EntriesChanged != null)
                EntriesChanged.Invoke(this, EventArgs.Empty);
        }
    }
}
