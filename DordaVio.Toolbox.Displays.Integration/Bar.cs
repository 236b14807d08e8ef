/*
 * Wraps a native bar display control so it can be placed on a Windows Forms surface and edited in
 * the designer. The base host is given a fixed class identifier. When AttachInterfaces runs, the
 * hosted object is cast to ITbxBarCtl2 and also handed to a one-dimensional channel configuration
 * helper. Most properties forward straight to that native object and throw
 * InvalidActiveXStateException while it is absent. Enabled, BackColor, ForeColor and Font instead
 * keep the base control in step and fall back to its values, and colors and fonts are converted
 * between OLE and .NET forms by inherited helpers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;
using System.Collections.Generic;

namespace DordaVio.Toolbox.Displays.Integration
{
  using DordaVio.Toolbox.Integration;
  using DordaVio.Toolbox.Integration.Native;
  using DordaVio;
  using DataAnalysis;

  /// <summary>
  /// The toolbox bitmap resource is looked up relative to the ChannelDisplay type, and the
  /// "Channels" configuration page is served by ChannelSelect.
  /// </summary>
  [ToolboxBitmap(typeof(ChannelDisplay), "Resources.Bitmaps.Bar.bmp")]
  [DordaVio.ConfigurationPage("Channels", typeof(ChannelSelect))]
  [ToolboxItem(true)]
  public sealed class Bar : TbxControlHost, ICustomTypeDescriptor
  {
    /// <summary>
    /// Native interface of the hosted control; null until AttachInterfaces casts it successfully,
    /// and set back to null on Dispose, which is what every forwarding property tests.
    /// </summary>
    ITbxBarCtl2
      m_ocx;

    /// <summary>
    /// Created in the constructor but only bound to the native control inside AttachInterfaces, so
    /// it exists before the control does.
    /// </summary>
    ChannelConfig1D
      m_channelConfigHelper;

    /// <summary>
    /// The string passed to the base constructor identifies which native control the host creates.
    /// </summary>
    public Bar()
      : base("A5AE7761-6653-48D1-A464-21D84A713C50")
    {
      // Created eagerly so Dispose and ChannelConfig can reach it even if AttachInterfaces never
      // succeeds.
      m_channelConfigHelper = new ChannelConfig1D();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The helper is disposed before the native reference is dropped, while the interface it
        // was initialised with may still be referenced here.
        m_channelConfigHelper.Dispose();

        if (m_ocx != null)
        {
          // After this, the forwarding properties throw and the overridden WinForms properties
          // fall back to base values.
          m_ocx = null;
        }
      }

      // Base disposal runs last, after this wrapper has released its own references.
      base.Dispose(disposing);
    }

    /// <summary>
    /// The override exists to attach the channel selection editor and converter for the property
    /// grid; only the getter is declared and the list comes from the base class.
    /// </summary>
    [Editor(typeof(ChannelSelectEditor), typeof(UITypeEditor))]
    [TypeConverter(typeof(ChannelsPropertyConverter))]
    [Browsable(true)]
    [Category("Configuration")]
    public override IList<QuantifiedName> DisplayedChannels
    {
      get { return base.DisplayedChannels; }
    }

    /// <summary>
    /// Gets or sets the appearance of the control (3D or flat).
    /// </summary>
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Appearance")]
    public DordaVio.Toolbox.Integration.Enumerations.Appearance Appearance
    {
      get
      {
        // Throwing here, rather than returning a default, surfaces use before attachment or after
        // disposal; Hidden keeps the designer from writing this value into generated code.
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("Appearance", ActiveXInvokeKind.PropertyGet); }

        return m_ocx.Appearance;
      }
      set
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("Appearance", ActiveXInvokeKind.PropertySet); }

        this.m_ocx.Appearance = value;
      }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Color")]
    public System.Drawing.Color BorderColor
    {
      get
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("BorderColor", ActiveXInvokeKind.PropertyGet); }

        // The native side stores colors as an OLE color number, so each read and write goes
        // through the inherited conversion helpers.
        return GetColorFromOleColor(m_ocx.BorderColor);
      }
      set
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("BorderColor", ActiveXInvokeKind.PropertySet); }

        this.m_ocx.BorderColor = GetOleColorFromColor(value);
      }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Appearance")]
    public DordaVio.Toolbox.Integration.Enumerations.BorderStyle BorderStyle
    {
      get
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("BorderStyle", ActiveXInvokeKind.PropertyGet); }
        // Forwards the native border style enum value unchanged, with the same absent-control
        // check as the other forwarding properties.
        return m_ocx.BorderStyle;
      }
      set
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("BorderStyle", ActiveXInvokeKind.PropertySet); }
        this.m_ocx.BorderStyle = value;
      }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Appearance")]
    public string Caption
    {
      get
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("Caption", ActiveXInvokeKind.PropertyGet); }
        return m_ocx.Caption;
      }
      set
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("Caption", ActiveXInvokeKind.PropertySet); }
        // The caption string is passed to the native control as is.
        this.m_ocx.Caption = value;
      }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Behavior")]
    public bool TabStop
    {
      get
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("TabStop", ActiveXInvokeKind.PropertyGet); }
        // Unlike Enabled and the color properties, TabStop is not overridden and never consults
        // the base control's value.
        return m_ocx.TabStop;
      }
      set
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("TabStop", ActiveXInvokeKind.PropertySet); }
        this.m_ocx.TabStop = value;
      }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Behavior")]
    public override bool Enabled
    {
      get
      {
        // The native value is used only when the object exists and PropsValid() agrees; otherwise
        // the base control's value is reported, so reads never throw.
        if (m_ocx != null && PropsValid())
        { return m_ocx.Enabled; }
        return base.Enabled;
      }
      set
      {
        // The base value is written first so WinForms state is updated even while no native object
        // is attached.
        base.Enabled = value;

        if (m_ocx != null)
        { m_ocx.Enabled = value; }
      }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Color")]
    public override System.Drawing.Color BackColor
    {
      get
      {
        // Same fallback pattern as Enabled: the native color is converted from OLE form only when
        // the native properties are valid.
        if (m_ocx != null && PropsValid())
        { return GetColorFromOleColor(m_ocx.BackColor); }
        return base.BackColor;
      }
      set
      {
        base.BackColor = value;
        // Without a native object, only the base color is stored.
        if (m_ocx != null)
        { m_ocx.BackColor = GetOleColorFromColor(value); }
      }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Color")]
    public override System.Drawing.Color ForeColor
    {
      get
      {
        if (m_ocx != null && PropsValid())
        {
          // The native color comes back as an unsigned OLE color value before conversion.
          uint color = m_ocx.ForeColor;
          return GetColorFromOleColor(color);
        }
        return base.ForeColor;
      }
      set
      {
        base.ForeColor = value;
        if (m_ocx != null)
        { m_ocx.ForeColor = GetOleColorFromColor(value); }
      }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Color")]
    public System.Drawing.Color GridColor
    {
      get
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("GridColor", ActiveXInvokeKind.PropertyGet); }
        // GridColor has no base counterpart, so it throws when the native object is missing
        // instead of falling back.
        uint color = m_ocx.GridColor;
        return GetColorFromOleColor(color);
      }
      set
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("GridColor", ActiveXInvokeKind.PropertySet); }
        m_ocx.GridColor = GetOleColorFromColor(value);
      }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Font")]
    public override System.Drawing.Font Font
    {
      get
      {
        // The native font interface is converted to a System.Drawing.Font on each read.
        if (m_ocx != null && PropsValid())
        { return GetFontFromIFont(m_ocx.Font); }
        return base.Font;
      }
      set
      {
        base.Font = value;
        // The setter converts the .NET font to the native font interface only when a native object
        // exists.
        if (m_ocx != null)
        { m_ocx.Font = GetIFontFromFont(value); }
      }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Layout")]
    public DordaVio.Toolbox.Integration.Enumerations.LayoutOrderType BarLayout
    {
      get
      {
        // The reported property name is "Layout", the native member this forwards to.
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("Layout", ActiveXInvokeKind.PropertyGet); }

        return m_ocx.Layout;
      }
      set
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("Layout", ActiveXInvokeKind.PropertySet); }

        m_ocx.Layout = value;
      }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Layout")]
    public DordaVio.Toolbox.Integration.Enumerations.LayoutOrderType Orientation
    {
      get
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("Orientation", ActiveXInvokeKind.PropertyGet); }

        // The value is read from the native Orientation member without conversion.
        return m_ocx.Orientation;
      }
      set
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("Orientation", ActiveXInvokeKind.PropertySet); }

        m_ocx.Orientation = value;
      }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Layout")]
    public bool ShowChannelValues
    {
      get
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("ShowChannelValues", ActiveXInvokeKind.PropertyGet); }

        // This and the following boolean properties are direct pass-throughs with the same
        // null-check and exception pattern.
        return m_ocx.ShowChannelValues;
      }
      set
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("ShowChannelValues", ActiveXInvokeKind.PropertySet); }

        m_ocx.ShowChannelValues = value;
      }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Layout")]
    public bool AutoSizeChannelValues
    {
      get
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("AutoSizeChannelValues", ActiveXInvokeKind.PropertyGet); }

        return m_ocx.AutoSizeChannelValues;
      }
      set
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("AutoSizeChannelValues", ActiveXInvokeKind.PropertySet); }

        m_ocx.AutoSizeChannelValues = value;
      }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Layout")]
    public bool DisplayChannelAlarms
    {
      get
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("DisplayChannelAlarms", ActiveXInvokeKind.PropertyGet); }

        return m_ocx.DisplayChannelAlarms;
      }
      set
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("DisplayChannelAlarms", ActiveXInvokeKind.PropertySet); }

        m_ocx.DisplayChannelAlarms = value;
      }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Layout")]
    public bool DisplayAlarmConditions
    {
      get
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("DisplayAlarmConditions", ActiveXInvokeKind.PropertyGet); }

        return m_ocx.DisplayAlarmConditions;
      }
      set
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("DisplayAlarmConditions", ActiveXInvokeKind.PropertySet); }

        m_ocx.DisplayAlarmConditions = value;
      }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Layout")]
    public bool ShowTicks
    {
      get
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("ShowTicks", ActiveXInvokeKind.PropertyGet); }

        return m_ocx.ShowTicks;
      }
      set
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("ShowTicks", ActiveXInvokeKind.PropertySet); }

        m_ocx.ShowTicks = value;
      }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Layout")]
    public bool ShowTickLabels
    {
      get
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("ShowTickLabels", ActiveXInvokeKind.PropertyGet); }

        return m_ocx.ShowTickLabels;
      }
      set
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("ShowTickLabels", ActiveXInvokeKind.PropertySet); }

        m_ocx.ShowTickLabels = value;
      }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Layout")]
    public bool ShowChannelNames
    {
      get
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("ShowChannelNames", ActiveXInvokeKind.PropertyGet); }

        return m_ocx.ShowChannelNames;
      }
      set
      {
        if (this.m_ocx == null)
        { throw new InvalidActiveXStateException("ShowChannelNames", ActiveXInvokeKind.PropertySet); }

        m_ocx.ShowChannelNames = value;
      }
    }

    /// <summary>
    /// Gets a helper object for the runtime configuration of the display parameters.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Channels")]
    public ChannelConfig1D ChannelConfig
    {
      get
      {
        // The helper is returned whether or not AttachInterfaces has bound it to the native
        // control yet.
        if (m_channelConfigHelper == null)
        { throw new InvalidActiveXStateException("ChannelConfiguration", ActiveXInvokeKind.PropertyGet); }
        return m_channelConfigHelper;
      }
    }

    protected override void AttachInterfaces()
    {
      try
      {
        // A native object that lacks ITbxBarCtl2 throws InvalidCastException here; the catch below
        // swallows it, leaving m_ocx unchanged and skipping the remaining steps.
        m_ocx = (ITbxBarCtl2)GetOcx();
        // The same native object also serves as the channel configuration interface; if this
        // second cast fails, m_ocx is already set but the helper stays unbound and base attachment
        // is skipped.
        m_channelConfigHelper.Initialise((ITbx1DChannelConfig2)m_ocx);
        // Base attachment runs only after both casts have succeeded.
        base.AttachInterfaces();
      }
      catch (InvalidCastException)
      {

      }
    }

    PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
    {
      // Passing true tells TypeDescriptor to ignore custom type description, so it reflects the
      // class's properties and attributes instead of calling back into this method.
      return TypeDescriptor.GetProperties(this, true);
    }

    PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
    {
      // Same as the parameterless overload, but only properties matching the given attributes,
      // such as a Browsable filter, are returned.
      return TypeDescriptor.GetProperties(this, attributes, true);
    }
  }
}
