using System;
using System.Globalization;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.PopUpAlarms.Monitoring;

namespace DordaVio.Toolbox.PopUpAlarms.Engine.ViewModels
{
  internal static class BitFieldExtensions
  {
    /// <summary>
    /// Masks the raw value first, then returns the text of the first entry whose Value equals the
    /// result, or DefaultText when none does.
    /// </summary>
    public static string Format(this BitFieldDefinition bitField, uint value)
    {
      bool hasValue = false;
      string displayValue = String.Empty;

      // Mask values outside of our range.
      value &= bitField.BitMask;

      foreach (BitFieldDefinitionEntry possibleValue in bitField.Values)
      {
        if (value == possibleValue.Value)
        {
          hasValue = true;
          displayValue = possibleValue.Text;
          break;
        }
      }

      if (!hasValue)
      {
        displayValue = bitField.DefaultText;
      }

      return displayValue;
    }
  }

  /// <summary>
  /// A view model for a channel to be presented in a monitor.
  /// </summary>
  public sealed class DisplayChannelViewModel : ViewModelBase
  {
    #region Constructors
    /// <summary>
    /// Creates a new instance of a view model for a specific channel.
    /// </summary>
    /// <param name="channel">The channel to be displayed.</param>
    /// <param name="definition">Definition for the display of it.</param>
    /// <param name="unit">The base unit of the channel value.</param>
    /// <param name="userUnit">The base user unit string of the channel value.</param>
    /// <param name="decimalPlaces">The decimal places to display.</param>
    /// <param name="allowBitFields">Whether to allow bit fields in place of numeric values.</param>
    /// <param name="specificBitField">The name of a single bit field to display, or empty for all of them.</param>
    internal DisplayChannelViewModel(DisplayChannel channel, ChannelDefinition definition, Unit unit, string userUnit, int decimalPlaces, bool allowBitFields, string specificBitField)
      : base(channel)
    {
      if (channel == null)
      {
        throw new ArgumentNullException("channel");
      }
      if (definition == null)
      {
        throw new ArgumentNullException("definition");
      }
      m_channel = channel;
      m_channel.ValueChanged += m_channel_ValueChanged;

      // Store incoming information for configuration of value display.
      Name = definition.Name.Name;
      // Unit and decimal places are set only when no single bit field is named, and stay at their
      // defaults otherwise.
      if (String.IsNullOrEmpty(specificBitField))
      {
        m_unit = unit;
        m_unitString = definition.Name.Quantity != Quantity.None ? UnitsDatabase.Instance.UnitAbbr(definition.Name.Quantity, unit) : userUnit;
        if(!String.IsNullOrEmpty(m_unitString))
        {
          // Unit still returns the unprefixed string at this point, so this stores a space
          // followed by that string, for example " km/h".
          m_unitString = " " + Unit;
        }
        m_decimalPlaces = decimalPlaces;
      }
      Definition = definition;
      m_allowBitFields = allowBitFields;
      m_specificBitField = specificBitField;

      // Bit field text depends on the status definition, so it is reformatted whenever that
      // definition changes.
      if (allowBitFields)
      {
        Definition.StatusChannelDefinitionChanged += m_definition_StatusChannelDefinitionChanged;
      }

      // Sets Current once at construction so the view has text before the first value change.
      UpdateCurrent();
    }
    #endregion

    #region Methods
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (m_allowBitFields)
        {
          Definition.StatusChannelDefinitionChanged -= m_definition_StatusChannelDefinitionChanged;
        }

        m_channel.ValueChanged -= m_channel_ValueChanged;
      }

      base.Dispose(disposing);
    }
    #endregion

    #region Properties

    /// <summary>
    /// The name of the display channel.
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// The definition for the channel being displayed.
    /// </summary>
    public ChannelDefinition Definition { get; private set; }

    /// <summary>
    /// The units required.
    /// </summary>
    public string Unit
    {
      get { return m_unitString; }
    }

    public string Current
    {
      get { return m_current; }
      private set
      {
        if (value != m_current)
        {
          m_current = value;
          OnPropertyChanged("Current");
        }
      }
    }
    #endregion

    #region Private Methods
    void m_channel_ValueChanged(object sender, EventArgs e)
    {
      UpdateCurrent();
    }

    void m_definition_StatusChannelDefinitionChanged(object sender, EventArgs e)
    {
      UpdateCurrent();
    }

    private void UpdateCurrent()
    {
      if (m_channel.HasValue)
      {
        Current = Format(m_channel.Value);
      }
      else
      {
        Current = EngineResources.NoValue;
      }
    }

    internal string Format(double value)
    {
      string formattedValue;

      if (m_allowBitFields && Definition.StatusChannelDefinition != null)
      {
        // This is a bit field. We need to retrieve the right status.

        uint statusValue = (uint)value;
        formattedValue = FormatBitFieldValue(statusValue);
      }
      else
      {
        double convertedValue =
  UnitsDatabase.Instance.Convert(value, Definition.Name.Quantity, global::DordaVio.Unit.SI, m_unit);

        // A "F2" format rounds 12.345 to "12.35", using the current culture's decimal separator.
        formattedValue = convertedValue.ToString("F" + m_decimalPlaces, CultureInfo.CurrentCulture);
      }

      return formattedValue;
    }

    private string FormatBitFieldValue(uint value)
    {
      string formatted = String.Empty;

      if (!String.IsNullOrEmpty(m_specificBitField))
      {
        BitFieldDefinition bitField;
        if (Definition.StatusChannelDefinition.TryGetValue(m_specificBitField, out bitField))
        {
          formatted = bitField.Format(value);
        }
        else
        {
          // An unknown bit field name falls back to the raw integer instead of empty text.
          formatted = value.ToString(CultureInfo.CurrentCulture);
        }
      }
      else
      {
        // With no specific field named, every bit field is formatted and the results joined with
        // ", ".
        foreach (BitFieldDefinition bitField in Definition.StatusChannelDefinition.Values)
        {
          if (!String.IsNullOrEmpty(formatted))
          {
            formatted += ", ";
          }
          formatted += bitField.Format(value);
        }
      }

      return formatted;
    }
    #endregion

    #region Variables
    readonly string m_unitString;
    readonly int m_decimalPlaces;
    readonly bool m_allowBitFields;
    readonly string m_specificBitField;
    readonly Unit m_unit;

    string m_current;
    DisplayChannel m_channel;
    #endregion
  }
}
