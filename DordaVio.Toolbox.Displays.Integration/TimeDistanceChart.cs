/*
 * Wraps a hosted native time-distance chart in a Windows Forms control and exposes its settings as
 * .NET properties and methods for code and the property grid. Nothing reaches the native control
 * until AttachInterfaces runs: it takes the COM object from the base host, keeps it under two
 * interfaces, and binds the channel and event configuration helpers that the constructor created.
 * Until then, and again after Dispose drops the references, the plain pass-through members throw
 * InvalidActiveXStateException, while the overridden Font, Enabled, BackColor and ForeColor fall
 * back to the values held by the base control. Colours and fonts are converted between .NET and
 * OLE forms with the AxHost helpers on every read and write.
 */
#pragma warning disable 1591

namespace DordaVio.Toolbox.Displays.Integration {

    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Windows.Forms;
    using DordaVio.DataAnalysis;
    using Toolbox.Integration;
    using Toolbox.Integration.Native;
    using Toolbox.Integration.Enumerations;
    using Enumerations = DordaVio.Toolbox.Integration.Enumerations;

    /// <summary>
    /// The toolbox image is loaded from an embedded bitmap resource whose name is resolved relative
    /// to this type's namespace, so moving the class to another namespace or renaming the resource
    /// breaks the lookup silently. The two ConfigurationPage attributes link the page names
    /// "Channels" and "Events" to the ChannelSelect and EventSelect types.
    /// </summary>
    [ToolboxBitmap(typeof(TimeDistanceChart), "Resources.Bitmaps.TimeDistanceChart.bmp")]
    [ToolboxItem(true),
    DordaVio.ConfigurationPage("Channels", typeof(ChannelSelect)),
    DordaVio.ConfigurationPage("Events", typeof(EventSelect))]
    public sealed class TimeDistanceChart : TbxControlHost, ICustomTypeDescriptor {
        /// <summary>
        /// Main interface on the native control. It stays null until AttachInterfaces succeeds and
        /// is set back to null by Dispose, and nearly every member below tests it before touching
        /// the control.
        /// </summary>
        private ITbxTimeDistanceCtl4 m_ocx;
        /// <summary>
        /// The same COM object as m_ocx, held under a second interface. Only ZoomIn, ZoomOut and
        /// ResetZoom use it, and they test this field rather than m_ocx, so the two can disagree if
        /// AttachInterfaces fails between assigning them.
        /// </summary>
        private ITbxTimeDistanceCtlInternal m_internalOcx;

        /// <summary>
        /// Created in the constructor, so it exists before any native control does. It is bound to
        /// the control in AttachInterfaces and disposed in Dispose, and ChannelConfig hands out
        /// this same instance.
        /// </summary>
        private ChannelConfig1D m_channelConfigHelper;
        /// <summary>
        /// Event-side counterpart of m_channelConfigHelper, with the same lifetime: created in the
        /// constructor, bound in AttachInterfaces, disposed in Dispose, and returned by
        /// EventConfig.
        /// </summary>
        private EventConfig m_eventConfigHelper;
        /// <summary>
        /// Set on the first managed Dispose so a second call does not dispose the two helpers
        /// again.
        /// </summary>
        private bool m_isDisposed;

        /// <summary>
        /// Only builds the two helpers; no native interface exists yet, so every pass-through
        /// property would throw if called here. The helpers get their native interfaces later, in
        /// AttachInterfaces.
        /// </summary>
        public TimeDistanceChart() :
                base("f8a28608-63a0-481d-b537-f290a7916b33") {
            m_channelConfigHelper = new ChannelConfig1D();
            m_eventConfigHelper = new EventConfig();
        }

        /// <summary>
        /// The managed clean-up runs only when disposing is true and only once. On the finalizer
        /// path (disposing false) or on a repeated call, just base.Dispose runs.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing && !m_isDisposed) {
                // The flag is set before the helpers are disposed, so if a helper's Dispose
                // throws, a later call still skips this block instead of retrying it.
                m_isDisposed = true;

                // The helpers are disposed before the interface fields are cleared, so they are
                // released while the native control they were bound to can still be reached.
                m_channelConfigHelper.Dispose();
                m_eventConfigHelper.Dispose();
                // Clearing both references means any later property or method call fails with
                // InvalidActiveXStateException instead of reaching a control that is being torn
                // down.
                if(m_ocx != null)
                    m_ocx = null;

                if(m_internalOcx != null)
                    m_internalOcx = null;
            }
            // Runs on every path, including the finalizer path and repeated calls, so the base
            // host always does its own clean-up.
            base.Dispose(disposing);
        }

        /// <summary>
        /// The value comes unchanged from the base class. This override only adds the attributes
        /// that let the property grid show the list with ChannelSelectEditor and format it with
        /// ChannelsPropertyConverter.
        /// </summary>
        [Browsable(true), Category("Configuration"), Editor(typeof(ChannelSelectEditor),
                typeof(UITypeEditor)), TypeConverter(typeof(ChannelsPropertyConverter))]
        public override IList<QuantifiedName> DisplayedChannels {
            get {
                return base.DisplayedChannels;
            }
        }

        /// <summary>
        /// Like DisplayedChannels: it returns the base list unchanged and only adds the
        /// EventSelectEditor and EventsPropertyConverter attributes for the property grid.
        /// </summary>
        [Browsable(true), Category("Configuration"), Editor(typeof(EventSelectEditor),
        typeof(UITypeEditor)), TypeConverter(typeof(EventsPropertyConverter))]
        public override IList<String> DisplayedEvents {
            get {
                return base.DisplayedEvents;
            }
        }

        /// <summary>
        /// Pattern shared by most of the properties below: Hidden serialization stops the Windows
        /// Forms designer from writing the value into generated code, and both accessors throw
        /// InvalidActiveXStateException while m_ocx is null. These properties keep no value of
        /// their own; every read and write goes straight to the native control.
        /// </summary>
        [Category("Color"),
        Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color BorderColor {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("BorderColor", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // The native value is an OLE colour. GetColorFromOleColor turns it back into a
                // Color, and the setter does the reverse with GetOleColorFromColor; for example,
                // Color.Red becomes 0x000000FF, with red in the low byte.
                return AxHost.GetColorFromOleColor(m_ocx.BorderColor);
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("BorderColor", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.BorderColor = AxHost.GetOleColorFromColor(value);
            }
        }

        /// <summary>
        /// The enumeration value is passed through unchanged in both directions, with no range
        /// check on this side.
        /// </summary>
        [Category("Appearance"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Enumerations.BorderStyle BorderStyle {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("BorderStyle", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.BorderStyle;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("BorderStyle", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.BorderStyle = value;
            }
        }

        /// <summary>
        /// Reads and writes the native control's own tab-stop flag directly; no Windows Forms state
        /// is updated alongside it.
        /// </summary>
        [Category("Behavior"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool TabStop {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("TabStop", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.TabStop;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("TabStop", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.TabStop = value;
            }
        }

        /// <summary>
        /// The string goes to the native control as given; this wrapper does not check or trim it.
        /// </summary>
        [Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Category("Appearance")]
        public string Caption {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("Caption", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.Caption;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("Caption", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.Caption = value;
            }
        }

        /// <summary>
        /// Passed through unchanged; like BorderStyle it throws while the native control is not
        /// attached.
        /// </summary>
        [Category("Appearance"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Enumerations.Appearance Appearance {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("Appearance", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.Appearance;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("Appearance", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.Appearance = value;
            }
        }

        /// <summary>
        /// Font, Enabled, BackColor and ForeColor follow a second pattern. Reads come from the
        /// native control only when m_ocx exists and the base PropsValid() returns true, and
        /// otherwise return the base Control value. Writes always update the base value first and
        /// then, if attached, the native control.
        /// </summary>
        [Category("Font"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Font Font {
            get {
                // If PropsValid() returns false, the base value is returned even when m_ocx is
                // set, so a read never touches the native control at that point.
                if(m_ocx != null && PropsValid()) {
                    return AxHost.GetFontFromIFont(m_ocx.Font);
                }
                else {
                    return base.Font;
                }
            }
            set {
                // Storing the font on the base control first means it survives when no native
                // control is attached, and the getter's fallback then returns it.
                base.Font = value;
                if(m_ocx != null) {
                    // GetIFontFromFont builds an OLE IFont from the .NET font, and the getter
                    // turns the native IFont back with GetFontFromIFont.
                    m_ocx.Font = AxHost.GetIFontFromFont(value);
                }
            }
        }

        [Category("Behavior"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool Enabled {
            get {
                if(m_ocx != null && PropsValid()) {
                    return m_ocx.Enabled;
                }
                else {
                    return base.Enabled;
                }
            }
            set {
                // base.Enabled is written first so input handling on the host follows the value
                // even while no native control is attached.
                base.Enabled = value;
                if(m_ocx != null) {
                    m_ocx.Enabled = value;
                }
            }
        }

        [Category("Color"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Color BackColor {
            get {
                if(m_ocx != null && PropsValid()) {
                    return AxHost.GetColorFromOleColor(m_ocx.BackColor);
                }
                else {
                    return base.BackColor;
                }
            }
            set {
                base.BackColor = value;
                if(m_ocx != null) {
                    m_ocx.BackColor = AxHost.GetOleColorFromColor(value);
                }
            }
        }

        [Category("Color"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Color ForeColor {
            get {
                if(m_ocx != null && PropsValid()) {
                    return AxHost.GetColorFromOleColor(m_ocx.ForeColor);
                }
                else {
                    return base.ForeColor;
                }
            }
            set {
                base.ForeColor = value;
                if(m_ocx != null) {
                    m_ocx.ForeColor = AxHost.GetOleColorFromColor(value);
                }
            }
        }

        /// <summary>
        /// A strict property: unlike BackColor it has no base fallback and throws until the native
        /// control is attached. Values are converted with the same OLE colour helpers.
        /// </summary>
        [Category("Color"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color GridColor {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("GridColor", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return AxHost.GetColorFromOleColor(m_ocx.GridColor);
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("GridColor", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.GridColor = AxHost.GetOleColorFromColor(value);
            }
        }


        /// <summary>
        /// The enumeration is forwarded unchanged, and its valid members are defined by the native
        /// interface.
        /// </summary>
        [Category("Drawing"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Enumerations.TraceStyle TraceStyle {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("TraceStyle", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.TraceStyle;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("TraceStyle", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.TraceStyle = value;
            }
        }

        /// <summary>
        /// Declared as short, matching the native property type. Values are passed on unchanged,
        /// with no clamping on this side, unlike TraceColorVariation.
        /// </summary>
        [Category("Drawing"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public short PointSize {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("PointSize", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.PointSize;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("PointSize", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.PointSize = value;
            }
        }

        /// <summary>
        /// Boolean pass-through; the flag is stored only in the native control.
        /// </summary>
        [Category("Layout"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowCursorValues {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowCursorValue", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowCursorValues;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowCursorValue", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.ShowCursorValues = value;
            }
        }

        /// <summary>
        /// Boolean pass-through to the native control, with the same null check as the other strict
        /// properties.
        /// </summary>
        [Category("Layout"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AutoSizeCursorValues {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("AutoSizeCursorValues", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.AutoSizeCursorValues;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("AutoSizeCursorValues", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.AutoSizeCursorValues = value;
            }
        }

        /// <summary>
        /// Boolean pass-through. The separate Min, Max, Mean and Rate flags further down are
        /// independent native properties that this wrapper neither combines nor checks against this
        /// one.
        /// </summary>
        [Category("Layout"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowStatistics {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowStatistics", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowStatistics;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowStatistics", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.ShowStatistics = value;
            }
        }

        /// <summary>
        /// Boolean pass-through to the native control.
        /// </summary>
        [Category("Layout"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowMap {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowMap", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowMap;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowMap", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.ShowMap = value;
            }
        }

        /// <summary>
        /// Boolean pass-through. The X and Y grid flags and FixedGrid below are separate native
        /// properties, and none of them is derived from this one here.
        /// </summary>
        [Category("Grid"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowGrid {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowGrid", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowGrid;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowGrid", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.ShowGrid = value;
            }
        }

        /// <summary>
        /// Boolean pass-through to the native control.
        /// </summary>
        [Category("Layout"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowSegmentBar {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowSegmentBar", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowSegmentBar;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowSegmentBar", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.ShowSegmentBar = value;
            }
        }

        /// <summary>
        /// The enumeration is forwarded unchanged to the native control.
        /// </summary>
        [Category("Layout"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Enumerations.MarkerType MarkerType {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("MarkerType", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.MarkerType;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("MarkerType", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.MarkerType = value;
            }
        }

        /// <summary>
        /// Split positions are doubles passed through unchanged; this wrapper applies no range
        /// check or rounding, so any limits are enforced only by the native control.
        /// </summary>
        [Category("Layout"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double HorizontalSplitPos {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("HorizontalSplitPos", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.HorizontalSplitPos;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("HorizontalSplitPos", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.HorizontalSplitPos = value;
            }
        }

        /// <summary>
        /// Same as HorizontalSplitPos: the double is forwarded unchanged.
        /// </summary>
        [Category("Layout"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double VerticalSplitPos {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("VerticalSplitPos", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.VerticalSplitPos;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("VerticalSplitPos", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.VerticalSplitPos = value;
            }
        }

        /// <summary>
        /// Boolean pass-through; ShowYAxisMarksWhenTiled below is a separate native flag.
        /// </summary>
        [Category("Axes"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Tiled {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("Tiled", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.Tiled;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("Tiled", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.Tiled = value;
            }
        }

        /// <summary>
        /// Boolean pass-through to the native control.
        /// </summary>
        [Category("Axes"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool DistanceMode {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("DistanceMode", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.DistanceMode;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("DistanceMode", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.DistanceMode = value;
            }
        }

        /// <summary>
        /// The enumeration is forwarded unchanged.
        /// </summary>
        [Category("Layout"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Enumerations.CursorValueWidth CursorValueWidth {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("CursorValueWidth", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.CursorValueWidth;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("CursorValueWidth", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.CursorValueWidth = value;
            }
        }

        /// <summary>
        /// The enumeration is forwarded unchanged.
        /// </summary>
        [Category("Values"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Enumerations.CursorValueBase CursorValueBase {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("CursorValueBase", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.CursorValueBase;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("CursorValueBase", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.CursorValueBase = value;
            }
        }

        /// <summary>
        /// The only property that alters its input: the setter clamps the value into the range 0 to
        /// 255 before passing it on, while the getter returns whatever the native control reports.
        /// </summary>
        [Category("Color"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int TraceColorVariation {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("TraceColorVariation", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.TraceColorVariation;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("TraceColorVariation", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // For example, setting -5 stores 0, setting 300 stores 255, and setting 128 passes
                // through as 128; values already in range are not changed.
                if(value < 0)
                    value = 0;
                if(value > 255)
                    value = 255;
                m_ocx.TraceColorVariation = value;
            }
        }

        /// <summary>
        /// Boolean pass-through to the native control.
        /// </summary>
        [Category("Axes"), Browsable(true),
         DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowActiveYAxis {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowActiveYAxis", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowActiveYAxis;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowActiveYAxis", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.ShowActiveYAxis = value;
            }
        }

        /// <summary>
        /// One of four independent statistics flags; each forwards its own native property.
        /// </summary>
        [Category("Statistics"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowStatisticsMin {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowStatisticsMin", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowStatisticsMin;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowStatisticsMin", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.ShowStatisticsMin = value;
            }
        }

        /// <summary>
        /// Boolean pass-through, independent of the other statistics flags.
        /// </summary>
        [Category("Statistics"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowStatisticsMax {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowStatisticsMax", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowStatisticsMax;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowStatisticsMax", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.ShowStatisticsMax = value;
            }
        }

        /// <summary>
        /// Boolean pass-through, independent of the other statistics flags.
        /// </summary>
        [Category("Statistics"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowStatisticsMean {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowStatisticsMean", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowStatisticsMean;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowStatisticsMean", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.ShowStatisticsMean = value;
            }
        }

        /// <summary>
        /// Boolean pass-through, independent of the other statistics flags.
        /// </summary>
        [Category("Statistics"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowStatisticsRate {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowStatisticsRate", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowStatisticsRate;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowStatisticsRate", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.ShowStatisticsRate = value;
            }
        }

        /// <summary>
        /// Boolean pass-through to the native control.
        /// </summary>
        [Category("Layout"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AutoSizeStatistics {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("AutoSizeStatistics", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.AutoSizeStatistics;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("AutoSizeStatistics", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.AutoSizeStatistics = value;
            }
        }

        /// <summary>
        /// The enumeration is forwarded unchanged.
        /// </summary>
        [Category("Statistics"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Enumerations.TraceStatisticsType TraceStatisticsType {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("TraceStatisticsType", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.TraceStatisticsType;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("TraceStatisticsType", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.TraceStatisticsType = value;
            }
        }

        /// <summary>
        /// A double forwarded unchanged, with no range check here, like the other split positions.
        /// </summary>
        [Category("Layout"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double StatisticsSplitPos {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("StatisticsSplitPos", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.StatisticsSplitPos;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("StatisticsSplitPos", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.StatisticsSplitPos = value;
            }
        }

        /// <summary>
        /// Boolean pass-through; AlarmConditionsType below is set separately.
        /// </summary>
        [Category("Alarms"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowAlarms {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowAlarms", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowAlarms;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowAlarms", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.ShowAlarms = value;
            }
        }

        /// <summary>
        /// The enumeration is forwarded unchanged.
        /// </summary>
        [Category("Alarms"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Enumerations.AlarmConditionsType AlarmConditionsType {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("AlarmConditionsType", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.AlarmConditionsType;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("AlarmConditionsType", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.AlarmConditionsType = value;
            }
        }

        /// <summary>
        /// The enumeration is forwarded unchanged.
        /// </summary>
        [Category("Color"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Enumerations.EventColorScheme EventColorScheme {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("EventColorScheme", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.EventColorScheme;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("EventColorScheme", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.EventColorScheme = value;
            }
        }

        /// <summary>
        /// Boolean pass-through to the native control.
        /// </summary>
        [Category("Grid"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool FixedGrid {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("FixedGrid", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.FixedGrid;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("FixedGrid", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.FixedGrid = value;
            }
        }

        /// <summary>
        /// Boolean pass-through; this wrapper does not tie it to the Tiled value.
        /// </summary>
        [Category("Axes"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowYAxisMarksWhenTiled {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowYAxisMarksWhenTiles", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowYAxisMarksWhenTiled;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowYAxisMarksWhenTiles", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.ShowYAxisMarksWhenTiled = value;
            }
        }

        /// <summary>
        /// Boolean pass-through to the native control.
        /// </summary>
        [Category("Grid"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowGridActiveTraceOnly {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowGridActiveTraceOnly", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowGridActiveTraceOnly;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowGridActiveTraceOnly", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.ShowGridActiveTraceOnly = value;
            }
        }

        /// <summary>
        /// The X and Y grid flags and their minor-line flags are four independent native
        /// properties, each forwarded as is.
        /// </summary>
        [Category("Grid"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowYAxisGrid {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowYAxisGrid", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowYAxisGrid;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowYAxisGrid", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.ShowYAxisGrid = value;
            }
        }

        /// <summary>
        /// Boolean pass-through to the native control.
        /// </summary>
        [Category("Grid"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowYAxisGridMinorLines {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowYAxisGridMinorLines", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowYAxisGridMinorLines;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowYAxisGridMinorLines", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.ShowYAxisGridMinorLines = value;
            }
        }

        /// <summary>
        /// Boolean pass-through to the native control.
        /// </summary>
        [Category("Grid"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowXAxisGrid {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowXAxisGrid", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowXAxisGrid;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowXAxisGrid", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.ShowXAxisGrid = value;
            }
        }

        /// <summary>
        /// Boolean pass-through to the native control.
        /// </summary>
        [Category("Grid"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowXAxisGridMinorLines {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowXAxisGridMinorLines", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowXAxisGridMinorLines;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowXAxisGridMinorLines", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.ShowXAxisGridMinorLines = value;
            }
        }

        /// <summary>
        /// Converted with the same OLE colour helpers as GridColor, and it throws while the native
        /// control is not attached.
        /// </summary>
        [Category("Color"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color ActiveTraceGridColor {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ActiveTraceGridColor", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return AxHost.GetColorFromOleColor(m_ocx.ActiveTraceGridColor);
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ActiveTraceGridColor", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.ActiveTraceGridColor = AxHost.GetOleColorFromColor(value);
            }
        }

        /// <summary>
        /// Boolean pass-through to the native control.
        /// </summary>
        [Category("Values"), Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowReferenceCursor {
            get {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowReferenceCursor", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowReferenceCursor;
            }
            set {
                if(m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowReferenceCursor", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.ShowReferenceCursor = value;
            }
        }

        /// <summary>
        /// A method, so the exception is raised with MethodInvoke. The call goes straight to the
        /// native control, and any result or failure comes from there.
        /// </summary>
        public void MoveToMax() {
            if(m_ocx == null) {
                throw new AxHost.InvalidActiveXStateException("MoveToMax", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            m_ocx.MoveToMax();
        }

        /// <summary>
        /// Same shape as MoveToMax, calling the native MoveToMin.
        /// </summary>
        public void MoveToMin() {
            if(m_ocx == null) {
                throw new AxHost.InvalidActiveXStateException("MoveToMin", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            m_ocx.MoveToMin();
        }

        /// <summary>
        /// Unlike the properties above it carries no attributes, so it takes the default browsable
        /// state and default designer serialization visibility. Both accessors still throw while
        /// m_ocx is null.
        /// </summary>
        public bool ShowSegmentLabels {
            get {
                if(this.m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowSegmentLabels", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowSegmentLabels;
            }
            set {
                if(this.m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowSegmentLabels", AxHost.ActiveXInvokeKind.PropertySet);
                }
                m_ocx.ShowSegmentLabels = value;
            }
        }

        /// <summary>
        /// Attribute-free pass-through like ShowSegmentLabels.
        /// </summary>
        public bool ShowSplitsBar {
            get {
                if(this.m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowSplitsBar", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowSplitsBar;
            }
            set {
                if(this.m_ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("ShowSPlitsBar", AxHost.ActiveXInvokeKind.PropertySet);
                }
                m_ocx.ShowSplitsBar = value;

            }
        }

        /// <summary>
        /// The zoom methods go through m_internalOcx, not m_ocx, so they depend on the second cast
        /// in AttachInterfaces having succeeded.
        /// </summary>
        public void ZoomIn() {
            if(this.m_internalOcx == null) {
                throw new AxHost.InvalidActiveXStateException("ZoomIn", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            m_internalOcx.ZoomIn();
        }

        /// <summary>
        /// Same null check and interface as ZoomIn.
        /// </summary>
        public void ZoomOut() {
            if(this.m_internalOcx == null) {
                throw new AxHost.InvalidActiveXStateException("ZoomOut", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            m_internalOcx.ZoomOut();
        }

        /// <summary>
        /// Same null check and interface as ZoomIn.
        /// </summary>
        public void ResetZoom() {
            if(this.m_internalOcx == null) {
                throw new AxHost.InvalidActiveXStateException("ResetZoom", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            m_internalOcx.ResetZoom();
        }

        /// <summary>
        /// This flag is reached through a third interface on the native object, obtained by casting
        /// m_ocx on every access instead of being cached in a field.
        /// </summary>
        [Browsable(true), Category("Behavior"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool DisableMenus {
            get {
                // Casting a null m_ocx gives null, which the next check turns into
                // InvalidActiveXStateException. If m_ocx is set but the object does not support
                // ITbxControlRestrictions, the cast itself throws InvalidCastException.
                ITbxControlRestrictions ocx = (ITbxControlRestrictions)m_ocx;
                if(ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("DisableMenus", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                bool retVal = false;
                // The native getter returns the flag through an out parameter, so retVal's initial
                // false is replaced by whatever the control reports.
                ocx.get_DisableMenus(out retVal);
                ocx = null;
                return retVal;
            }
            set {
                ITbxControlRestrictions ocx = (ITbxControlRestrictions)m_ocx;
                if(ocx == null) {
                    throw new AxHost.InvalidActiveXStateException("DisableMenus", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // The setter uses the matching put_ call, since this interface exposes accessor
                // methods rather than a property.
                ocx.put_DisableMenus(value);
                ocx = null;
            }
        }

        /// <summary>
        /// Hidden from the property grid and from designer serialization. It returns the same
        /// helper instance every time; the helper is bound to the native control only once
        /// AttachInterfaces has run, and Dispose disposes it without clearing the field.
        /// </summary>
        [Category("Channels"),
        Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ChannelConfig1D ChannelConfig {
            get {
                if(m_channelConfigHelper == null) {
                    throw new AxHost.InvalidActiveXStateException("ChannelConfiguration", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_channelConfigHelper;
            }
        }

        /// <summary>
        /// The base host calls this override to bind the native object. Order matters: both
        /// interface fields are assigned first, then the helpers are bound using m_ocx, and
        /// base.AttachInterfaces runs last.
        /// </summary>
        protected override void AttachInterfaces() {
            try {
                // Both casts query the same object returned by GetOcx(). If the object lacks
                // either interface, the cast throws and the catch below ends the method, with
                // m_ocx possibly already set.
                this.m_ocx = (ITbxTimeDistanceCtl4)GetOcx();
                this.m_internalOcx = (ITbxTimeDistanceCtlInternal)GetOcx();
                // Each helper gets m_ocx cast to the interface it needs; a helper that is not
                // initialised here stays unbound.
                m_channelConfigHelper.Initialise((ITbx1DChannelConfig2)m_ocx);
                m_eventConfigHelper.Initialise((ITbxEventsConfig)m_ocx);
                // Reached only if every earlier step succeeded; any exception above skips it.
                base.AttachInterfaces();
            }
            catch(System.Exception) {
            }
        }

        /// <summary>
        /// Event-side counterpart of ChannelConfig. It returns the helper created in the
        /// constructor and bound in AttachInterfaces.
        /// </summary>
        [Category("Events"),
        Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public EventConfig EventConfig {
            get {
                if(m_eventConfigHelper == null) {
                    throw new AxHost.InvalidActiveXStateException("EventConfiguration", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_eventConfigHelper;
            }
        }

        /// <summary>
        /// Passing true as noCustomTypeDesc makes TypeDescriptor skip this object's own
        /// ICustomTypeDescriptor and use the default reflection-based description. Without it, the
        /// call would come straight back into this method and recurse.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() {
            return System.ComponentModel.TypeDescriptor.GetProperties(this, true);
        }

        /// <summary>
        /// Same as the parameterless overload, but the returned set is filtered by the given
        /// attributes, for example only members marked Browsable(true).
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes) {
            return System.ComponentModel.TypeDescriptor.GetProperties(this, attributes, true);
        }
    }
}
#pragma warning restore 1591
