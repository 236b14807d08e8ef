/*
 * Holds the configuration of one display channel (names, units, color, range, alarm limits,
 * anchor, tick layout, gradient and bit fields) together with a live value, and persists the
 * configuration in a versioned binary layout. Load reads versions 1 to 3 and converts older data
 * into the current shape, while Save always writes version 3, so a loaded channel is written back
 * in the newest layout. Load sets IsReadOnly, after which every configuration setter throws; a
 * channel built by the constructor stays editable. Each setter raises its own change event only
 * when the value actually changes. Value and SnappedValue are runtime state that Save never
 * writes, and subscribing to ValueChanged drives IsConsumed.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Media;
using DordaVio.Icd.Controls;
using GradientStop = DordaVio.Icd.ChannelSpec.GradientStop;

namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs
{
   // Inside the namespace, so that they win over DordaVio.BitField/BitFieldEntry of the same assembly.
   using BitField = DordaVio.Icd.Controls.BitField;
   using BitFieldEntry = DordaVio.Icd.Controls.BitFieldEntry;

   //------------------------------------------------------------------------------------
   // Version 1:  Initial version

   // Version 2:  Added a new value to 'TickColorSource' (an enumeration), and also started saving the
   //             new 'TickPrecision' property.

   // Version 3:  Added 'ProportionMode', 'ColorSourceType', and 'Ticks'. Also, 'TickColorSource' is
   //             no longer an enumeration.

   [DebuggerDisplay("{Name} ({SourceName})")]
   public sealed class
   DisplayChannel : IChannel
   {
//------------------------------------------------------------------------------------
      internal
      DisplayChannel()
      {
      }
//------------------------------------------------------------------------------------
      internal Boolean
      Load(BinaryReader reader, Action<String> addErrorMessage)
      {
         // success becomes true as soon as the version is accepted and nothing later resets it, so
         // false means only a too-new version; a truncated stream or an unknown stored enum value
         // ends in an exception instead.
         var success = false;
         // Marking read-only before reading is harmless because the reads below assign fields
         // directly rather than through the guarded setters; it also means a channel that went
         // through Load cannot be edited, even when the version was rejected.
         IsReadOnly = true;
         var version = reader.ReadInt32();
         // Fields are read in exactly the order Save writes them, with fields added by later
         // versions appended near the end, which is why version checks appear both here and after
         // the shared part.
         if (version <= s_currentVersion)
         {
            success = true;

            m_name = reader.ReadString();
            m_sourceName = reader.ReadString();

            m_quantity = reader.ReadEnum<Quantity>();
            m_userUnit = reader.ReadString();
            m_unit = reader.ReadEnum<Unit>();
            // Colors travel as one Int32 in ARGB form: Save writes ToArgb and Load turns it back
            // with ToColor.
            m_color = reader.ReadInt32().ToColor();
            m_decimalPlaces = reader.ReadInt32();
            // Minimum and Maximum must be read before LoadTicks, which uses them to rebuild the
            // percentages of version 1 and 2 ticks.
            m_minimum = reader.ReadDouble();
            m_maximum = reader.ReadDouble();

            m_alarmMinimum = reader.ReadDouble();
            m_alarmMaximum = reader.ReadDouble();
            m_alarmEnabled = reader.ReadBoolean();

            m_anchor = reader.ReadDouble();
            m_anchorEnabled = reader.ReadBoolean();

            // Versions 1 and 2 stored the tick color source as an enumeration at this point in the
            // stream; it is mapped to a ColorSource object so the rest of the class only sees the
            // current form. Theme becomes Default, and any other stored value throws rather than
            // returning false.
            if (version < 3)
            {
               var tickColorSource = reader.ReadEnum<DordaVio.Icd.Controls.TickColorSource>();
               switch (tickColorSource)
               {
                  case DordaVio.Icd.Controls.TickColorSource.Channel:
                     m_tickColorSource = new ColorSource() { ColorSourceType = ColorSourceType.Channel };
                     break;

                  case DordaVio.Icd.Controls.TickColorSource.Gradient:
                     m_tickColorSource = new ColorSource() { ColorSourceType = ColorSourceType.Gradient };
                     break;

                  case DordaVio.Icd.Controls.TickColorSource.Theme:
                     m_tickColorSource = new ColorSource() { ColorSourceType = ColorSourceType.Default };
                     break;

                  default: throw new UnexpectedEnumValueException("tickColorSource", (Int32)tickColorSource, typeof(DordaVio.Icd.Controls.TickColorSource));
               }
            }

            // From here on, up to the bit fields, the layout is shared by all three versions.
            m_tickSnapMode = reader.ReadEnum<TickSnapMode>();
            m_majorIncrement = reader.ReadDouble();
            m_showMajorLabels = reader.ReadBoolean();
            m_minorIncrement = reader.ReadDouble();
            m_showMinorLabels = reader.ReadBoolean();
            m_interpolateGradient = reader.ReadBoolean();

            // Ticks, gradient and bit fields are read in the same order as SaveTicks, SaveGradient
            // and SaveBitFields write them.
            LoadTicks(reader, version);
            LoadGradient(reader);
            LoadBitFields(reader);

            // Version 1 data ends here and leaves m_tickPrecision at its default of 3; version 2
            // appends the tick precision, and version 3 also appends the color source (replacing
            // the enumeration read above) and the proportion mode.
            if (version > 1)
            {
               m_tickPrecision = reader.ReadInt32();

               if (version > 2)
               {
                  // LoadColorSource fills in the object already held by TickColorSource instead of
                  // creating one; for version 3 data the legacy branch was skipped, so that is the
                  // ColorSource from the field initializer.
                  LoadColorSource(reader, TickColorSource);
                  m_proportionMode = reader.ReadEnum<ProportionMode>();
               }
            }
         }
         else
         {
            // The rejected version is reported through the callback and no field is read, but
            // IsReadOnly is already set.
            addErrorMessage.Invoke(BlobResources.PersistenceVersionTooNew);
         }
         return success;
      }
//------------------------------------------------------------------------------------
      private void
      LoadTicks(BinaryReader reader, Int32 version)
      {
         // Version 3 stores each tick fully as value, percentage, type, label and color, in that
         // order, matching SaveTicks.
         if (version > 2)
         {
            var count = reader.ReadInt32();
            for (var x = 0; x < count; ++x)
            {
               var tick = new Tick()
               {
                  Value = reader.ReadDouble(),
                  Percentage = reader.ReadDouble(),
                  TickType = reader.ReadEnum<TickType>(),
                  Label = reader.ReadString(),
                  Color = reader.ReadInt32().ToColor(),
               };

               m_ticks.Add(tick);
            }
         }
         else
         {
            // Older versions stored only a single-precision value, a major flag, a label flag and
            // a color, so percentage and label are derived here. With Minimum 0, Maximum 200 and a
            // value of 50 the percentage is (50 - 0) / 200 * 100 = 25; a zero range gives 0
            // instead of a division by zero.
            var xmin = Minimum;
            var range = Maximum - xmin;
            var count = reader.ReadInt32();
            for (var x = 0; x < count; ++x)
            {
               // The value is widened from Single to Double, so it may not equal the decimal the
               // user first entered, for example 0.1f becomes 0.100000001490116.
               var value = reader.ReadSingle();
               var isMajor = reader.ReadBoolean();
               var showLabel = reader.ReadBoolean();
               var color = reader.ReadInt32().ToColor();

               // Recompute some stuff, and build a new tick
               var tickType = isMajor ? TickType.Major : TickType.Minor;
               var percentage = range != 0.0 ? ((value - xmin) / range) * 100.0 : 0.0;
               // The old format stored no label text: a hidden label becomes an empty string, and
               // a shown one is regenerated by GetTickLabel from the value and the major or minor
               // type.
               var label = showLabel ? this.GetTickLabel(value, tickType) : String.Empty;

               var tick = new Tick()
               {
                  Value = value,
                  Percentage = percentage,
                  TickType = tickType,
                  Label = label,
                  Color = color,
               };

               m_ticks.Add(tick);
            }
         }
      }
//------------------------------------------------------------------------------------
      private void
      LoadGradient(BinaryReader reader)
      {
         // Each gradient stop is a Double value followed by an ARGB color; stops are appended to
         // the collection already held.
         var count = reader.ReadInt32();
         for (var x = 0; x < count; ++x)
         {
            var stop = new GradientStop() { Value = reader.ReadDouble(), Color = reader.ReadInt32().ToColor() };
            m_gradient.Add(stop);
         }
      }
//------------------------------------------------------------------------------------
      private void
      LoadBitFields(BinaryReader reader)
      {
         // Each bit field is a header (name, abbreviation, unsigned 32-bit mask, default color,
         // default text) followed by its own Int32 entry count and entries of color, text and
         // Int32 value, so the counts nest two levels deep.
         var count = reader.ReadInt32();
         for (var x = 0; x < count; ++x)
         {
            var bitField = new BitField()
            {
               BitFieldName = reader.ReadString(),
               Abbr = reader.ReadString(),
               Bitmask = reader.ReadUInt32(),
               DefaultColor = reader.ReadInt32().ToColor(),
               DefaultText = reader.ReadString(),
            };

            var entryCount = reader.ReadInt32();
            for (var y = 0; y < entryCount; ++y)
            {
               var entry = new BitFieldEntry()
               {
                  Color = reader.ReadInt32().ToColor(),
                  Text = reader.ReadString(),
                  Value = reader.ReadInt32(),
               };

               bitField.Entries.Add(entry);
            }

            m_bitFields.Add(bitField);
         }
      }
//------------------------------------------------------------------------------------
      private void
      LoadColorSource(BinaryReader reader, IColorSource colorSource)
      {
         // The type is stored as an Int32 and cast with no range check; an undefined number
         // reaches the default branch and throws.
         colorSource.ColorSourceType = (ColorSourceType)reader.ReadInt32();
         switch (colorSource.ColorSourceType)
         {
            // Fixed and Channel both carry a color, ChannelValue carries a channel name, and
            // Default, None and Gradient carry nothing more, so the bytes that follow depend on
            // the type just read.
            case ColorSourceType.Fixed:
            case ColorSourceType.Channel:
               colorSource.FixedColor = reader.ReadInt32().ToColor();
               break;

            case ColorSourceType.ChannelValue:
               colorSource.Channel = reader.ReadString();
               break;

            case ColorSourceType.Default:
            case ColorSourceType.None:
            case ColorSourceType.Gradient:
               break;

            default:
               throw new UnexpectedEnumValueException("colorSource.ColorSourceType", (Int32)colorSource.ColorSourceType, typeof(ColorSourceType));
         }
      }
//------------------------------------------------------------------------------------
      internal void
      Save(BinaryWriter writer)
      {
         // Always writes the current version 3 layout; the order below must stay in step with the
         // version 3 path of Load, and any new field belongs at the end together with a version
         // increase.
         writer.Write(s_currentVersion);

         writer.Write(m_name);
         writer.Write(m_sourceName);

         // Enum values are written through the overload that ReadEnum in Load reads back.
         writer.Write(m_quantity);
         writer.Write(m_userUnit);
         writer.Write(m_unit);
         writer.Write(m_color.ToArgb());
         writer.Write(m_decimalPlaces);
         writer.Write(m_minimum);
         writer.Write(m_maximum);

         writer.Write(m_alarmMinimum);
         writer.Write(m_alarmMaximum);
         writer.Write(m_alarmEnabled);

         writer.Write(m_anchor);
         writer.Write(m_anchorEnabled);

         // No tick color enumeration is written here any more; in version 3 the color source goes
         // near the end, after the tick precision.
         writer.Write(m_tickSnapMode);
         writer.Write(m_majorIncrement);
         writer.Write(m_showMajorLabels);
         writer.Write(m_minorIncrement);
         writer.Write(m_showMinorLabels);

         writer.Write(m_interpolateGradient);

         SaveTicks(writer);
         SaveGradient(writer);
         SaveBitFields(writer);

         // These three values are the fields that versions 2 and 3 appended, written last so older
         // readers of the shared part stay aligned.
         writer.Write(m_tickPrecision);
         SaveColorSource(writer, TickColorSource);
         writer.Write(m_proportionMode);
      }
//------------------------------------------------------------------------------------
      private void
      SaveTicks(BinaryWriter writer)
      {
         writer.Write(m_ticks.Count);
         foreach (var tick in m_ticks)
         {
            writer.Write(tick.Value);
            writer.Write(tick.Percentage);
            writer.Write(tick.TickType);
            // A null label is stored as an empty string, since BinaryWriter.Write(String) throws
            // on null.
            writer.Write(tick.Label ?? String.Empty);
            writer.Write(tick.Color.ToArgb());
         }
      }
//------------------------------------------------------------------------------------
      private void
      SaveGradient(BinaryWriter writer)
      {
         writer.Write(m_gradient.Count);
         foreach (GradientStop stop in m_gradient)
         {
            writer.Write(stop.Value);
            writer.Write(stop.Color.ToArgb());
         }
      }
//------------------------------------------------------------------------------------
      private void
      SaveBitFields(BinaryWriter writer)
      {
         writer.Write(m_bitFields.Count);
         foreach (BitField bitField in m_bitFields)
         {
            // Unlike tick labels and channel names, these strings are written without a null
            // substitute, so bit field names, abbreviations, default texts and entry texts need to
            // be non-null when saving.
            writer.Write(bitField.BitFieldName);
            writer.Write(bitField.Abbr);
            writer.Write(bitField.Bitmask);
            writer.Write(bitField.DefaultColor.ToArgb());
            writer.Write(bitField.DefaultText);

            writer.Write(bitField.Entries.Count);
            foreach (BitFieldEntry entry in bitField.Entries)
            {
               writer.Write(entry.Color.ToArgb());
               writer.Write(entry.Text);
               writer.Write(entry.Value);
            }
         }
      }
//------------------------------------------------------------------------------------
      private void
      SaveColorSource(BinaryWriter writer, IColorSource colorSource)
      {
         // Mirrors LoadColorSource case for case, so a source saved here reads back with the same
         // type and payload; a null channel name is written as an empty string.
         writer.Write((Int32)colorSource.ColorSourceType);
         switch (colorSource.ColorSourceType)
         {
            case ColorSourceType.Fixed:
            case ColorSourceType.Channel:
               writer.Write(colorSource.FixedColor.ToArgb());
               break;

            case ColorSourceType.ChannelValue:
               writer.Write(colorSource.Channel ?? String.Empty);
               break;

            case ColorSourceType.Default:
            case ColorSourceType.None:
            case ColorSourceType.Gradient:
               break;

            default:
               throw new UnexpectedEnumValueException("colorSource.ColorSourceType", (Int32)colorSource.ColorSourceType, typeof(ColorSourceType));
         }
      }
//------------------------------------------------------------------------------------
      public Boolean
      IsReadOnly { get; private set; }
//------------------------------------------------------------------------------------
      public String
      Name
      {
         get { return m_name; }
         set
         {
            // Every configuration setter below follows this pattern: throw once Load has set
            // IsReadOnly, do nothing when the new value equals the old one, otherwise store it and
            // raise that property's own event.
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_name)
            {
               // Null is stored as an empty string, yet the check above compares before that
               // conversion, so assigning null while the name is already empty still stores ""
               // again and raises NameChanged.
               m_name = value ?? String.Empty;
               NameChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler NameChanged;
//------------------------------------------------------------------------------------
      public String
      SourceName
      {
         get { return m_sourceName; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_sourceName)
            {
               // Same null handling as Name: null is kept as an empty string and still counts as a
               // change from an empty value.
               m_sourceName = value ?? String.Empty;
               SourceNameChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler SourceNameChanged;
//------------------------------------------------------------------------------------
      public Quantity
      Quantity
      {
         get { return m_quantity; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_quantity)
            {
               m_quantity = value;
               QuantityChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler QuantityChanged;
//------------------------------------------------------------------------------------
      public String
      UserUnit
      {
         get { return m_userUnit; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_userUnit)
            {
               m_userUnit = value ?? String.Empty;
               UserUnitChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler UserUnitChanged;
//------------------------------------------------------------------------------------
      public Unit
      Unit
      {
         get { return m_unit; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_unit)
            {
               m_unit = value;
               UnitChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler UnitChanged;
//------------------------------------------------------------------------------------
      public Color
      Color
      {
         get { return m_color; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            // Color is a struct, so this compares channel by channel rather than by reference.
            if (value != m_color)
            {
               m_color = value;
               ColorChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler ColorChanged;
//------------------------------------------------------------------------------------
      public Int32
      DecimalPlaces
      {
         get { return m_decimalPlaces; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_decimalPlaces)
            {
               m_decimalPlaces = value;
               DecimalPlacesChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler DecimalPlacesChanged;
//------------------------------------------------------------------------------------
      public Double
      Minimum
      {
         get { return m_minimum; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_minimum)
            {
               m_minimum = value;
               MinimumChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler MinimumChanged;
//------------------------------------------------------------------------------------
      public Double
      Maximum
      {
         get { return m_maximum; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_maximum)
            {
               m_maximum = value;
               MaximumChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler MaximumChanged;
//------------------------------------------------------------------------------------
      public Double
      AlarmMinimum
      {
         get { return m_alarmMinimum; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_alarmMinimum)
            {
               m_alarmMinimum = value;
               AlarmMinimumChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler AlarmMinimumChanged;
//------------------------------------------------------------------------------------
      public Double
      AlarmMaximum
      {
         get { return m_alarmMaximum; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_alarmMaximum)
            {
               m_alarmMaximum = value;
               AlarmMaximumChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler AlarmMaximumChanged;
//------------------------------------------------------------------------------------
      public Boolean
      AlarmEnabled
      {
         get { return m_alarmEnabled; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_alarmEnabled)
            {
               m_alarmEnabled = value;
               AlarmEnabledChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler AlarmEnabledChanged;
//------------------------------------------------------------------------------------
      public Double
      Anchor
      {
         get { return m_anchor; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_anchor)
            {
               m_anchor = value;
               AnchorChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler AnchorChanged;
//------------------------------------------------------------------------------------
      public Boolean
      AnchorEnabled
      {
         get { return m_anchorEnabled; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_anchorEnabled)
            {
               m_anchorEnabled = value;
               AnchorEnabledChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler AnchorEnabledChanged;
//------------------------------------------------------------------------------------
      public IColorSource
      TickColorSource
      {
         get { return m_tickColorSource; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            // IColorSource is compared by reference, so editing properties of the object already
            // held raises no TickColorSourceChanged; only assigning a different object does.
            if (value != m_tickColorSource)
            {
               m_tickColorSource = value;
               TickColorSourceChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler TickColorSourceChanged;
//------------------------------------------------------------------------------------
      public TickSnapMode
      TickSnapMode
      {
         get { return m_tickSnapMode; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_tickSnapMode)
            {
               m_tickSnapMode = value;
               TickSnapModeChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler TickSnapModeChanged;
//------------------------------------------------------------------------------------
      public Double
      MajorIncrement
      {
         get { return m_majorIncrement; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_majorIncrement)
            {
               m_majorIncrement = value;
               MajorIncrementChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler MajorIncrementChanged;
//------------------------------------------------------------------------------------
      public Boolean
      ShowMajorLabels
      {
         get { return m_showMajorLabels; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_showMajorLabels)
            {
               m_showMajorLabels = value;
               ShowMajorLabelsChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler ShowMajorLabelsChanged;
//------------------------------------------------------------------------------------
      public Double
      MinorIncrement
      {
         get { return m_minorIncrement; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_minorIncrement)
            {
               m_minorIncrement = value;
               MinorIncrementChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler MinorIncrementChanged;
//------------------------------------------------------------------------------------
      public Boolean
      ShowMinorLabels
      {
         get { return m_showMinorLabels; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_showMinorLabels)
            {
               m_showMinorLabels = value;
               ShowMinorLabelsChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler ShowMinorLabelsChanged;
//------------------------------------------------------------------------------------
      public System.Collections.Generic.IEnumerable<ITick>
      Ticks
      {
         // Returns the internal list itself, typed as IEnumerable, so callers see it without a
         // copy.
         get { return m_ticks; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            // Comparison is by reference: passing back the exact list returned by the getter
            // counts as no change, while any other sequence, even with equal content, is copied
            // with ToList and raises TicksChanged. Null is replaced by a new empty list, so
            // m_ticks is never null.
            if (value != m_ticks || (value == null && m_ticks.Any()))
            {
               m_ticks = value != null ? value.ToList() : new System.Collections.Generic.List<ITick>();
               TicksChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler TicksChanged;
//------------------------------------------------------------------------------------
      public Int32
      MaxTickCount
      {
         // A fixed limit of 400, with no setter and not persisted.
         get { return 400; }
      }
//------------------------------------------------------------------------------------
      public Int32
      TickPrecision
      {
         get { return m_tickPrecision; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            // Stays at the default of 3 for version 1 data, which has no stored precision.
            if (value != m_tickPrecision)
            {
               m_tickPrecision = value;
               TickPrecisionChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler TickPrecisionChanged;
//------------------------------------------------------------------------------------
      public ProportionMode
      ProportionMode
      {
         get { return m_proportionMode; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_proportionMode)
            {
               m_proportionMode = value;
               ProportionModeChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler ProportionModeChanged;
//------------------------------------------------------------------------------------
      public ObservableCollection<GradientStop>
      Gradient
      {
         get { return m_gradient; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            // Compared by reference: adding or removing stops in the current collection raises no
            // GradientChanged, only assigning a different collection does.
            if (value != m_gradient)
            {
               m_gradient = value;
               GradientChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler GradientChanged;
//------------------------------------------------------------------------------------
      public Boolean
      InterpolateGradient
      {
         get { return m_interpolateGradient; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            if (value != m_interpolateGradient)
            {
               m_interpolateGradient = value;
               InterpolateGradientChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler InterpolateGradientChanged;
//------------------------------------------------------------------------------------
      public ObservableCollection<BitField>
      BitFields
      {
         get
         {
            return m_bitFields;
         }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }
            // Same as Gradient: only replacing the collection raises BitFieldsChanged; edits
            // inside it do not.
            if (value != m_bitFields)
            {
               m_bitFields = value;
               BitFieldsChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public event EventHandler BitFieldsChanged;
//------------------------------------------------------------------------------------
      public Double?
      Value
      {
         get
         {
            return m_value;
         }
         set
         {
            // Unlike the configuration properties, Value has no IsReadOnly check, so it can be set
            // on a loaded channel. NaN never equals itself, so assigning NaN again always counts
            // as a change and raises the event.
            if (value != m_value)
            {
               m_value = value;
               // The snapped value is computed once here with Snap, not on every read; assigning
               // null leaves the previous snapped number in the field.
               if (value.HasValue)
               {
                  m_snappedValue = this.Snap(value.Value);
               }
               // Raised through the backing delegate, because ValueChanged has custom accessors
               // and cannot be invoked directly.
               m_valueChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
//------------------------------------------------------------------------------------
      public Double?
      SnappedValue
      {
         get
         {
            // Hides the stale snapped number while Value is null: after Value = 4.7 it returns
            // Snap(4.7), and after Value = null it returns null even though m_snappedValue still
            // holds the earlier result.
            return m_value.HasValue ? m_snappedValue : (Double?)null;
         }
      }
      /// <summary>
      /// The custom accessors keep IsConsumed in step with subscriptions: adding raises
      /// IsConsumedChanged when the first handler arrives, and removing raises it whenever no
      /// handler is left afterwards.
      /// </summary>
      public event EventHandler ValueChanged
      {
         add
         {
            // Captured before adding, so the event fires only on the change from no handlers to
            // one.
            var wasConsumed = m_valueChanged != null;
            m_valueChanged += value;
            if (!wasConsumed)
            {
               IsConsumedChanged?.Invoke(this, EventArgs.Empty);
            }
         }
         remove
         {
            m_valueChanged -= value;
            if (m_valueChanged == null)
            {
               IsConsumedChanged?.Invoke(this, EventArgs.Empty);
            }
         }
      }
//------------------------------------------------------------------------------------
      public Boolean
      IsConsumed
      {
         // True while at least one ValueChanged handler is attached.
         get { return m_valueChanged != null; }
      }
      public event EventHandler IsConsumedChanged;
//------------------------------------------------------------------------------------
      private String m_name = String.Empty;
      private String m_sourceName = String.Empty;
      private Quantity m_quantity;
      private String m_userUnit = String.Empty;
      private Unit m_unit;
      private Color m_color;
      /// <summary>
      /// Default of 2 decimal places for channels not loaded from a stream.
      /// </summary>
      private Int32 m_decimalPlaces = 2;
      private Double m_minimum;
      private Double m_maximum;
      private Double m_alarmMinimum;
      private Double m_alarmMaximum;
      private Boolean m_alarmEnabled;
      private Double m_anchor;
      private Boolean m_anchorEnabled;
      /// <summary>
      /// Starts as a new ColorSource, so TickColorSource is not null unless a caller assigns null;
      /// version 3 loading fills in this same object.
      /// </summary>
      private IColorSource m_tickColorSource = new ColorSource();
      private TickSnapMode m_tickSnapMode;
      private Double m_majorIncrement;
      private Boolean m_showMajorLabels;
      private Double m_minorIncrement;
      private Boolean m_showMinorLabels;
      private Boolean m_interpolateGradient;
      /// <summary>
      /// Replaced wholesale by the Ticks setter and appended to by LoadTicks.
      /// </summary>
      private System.Collections.Generic.List<ITick> m_ticks = new System.Collections.Generic.List<ITick>();
      private Int32 m_tickPrecision = 3;
      private ProportionMode m_proportionMode;
      private ObservableCollection<GradientStop> m_gradient = new ObservableCollection<GradientStop>();
      private ObservableCollection<BitField> m_bitFields = new ObservableCollection<BitField>();
      private Double? m_value;
      /// <summary>
      /// Only meaningful while m_value has a value; SnappedValue checks m_value before returning
      /// it.
      /// </summary>
      private Double m_snappedValue;
      /// <summary>
      /// Backing delegate for ValueChanged; its being non-null is what IsConsumed reports.
      /// </summary>
      private EventHandler m_valueChanged;
//------------------------------------------------------------------------------------
      private const Int32 s_currentVersion = 3;
   }
}
