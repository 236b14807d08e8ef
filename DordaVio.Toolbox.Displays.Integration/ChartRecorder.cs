/*
 * Hosts a chart recorder ActiveX control inside Windows Forms; the base class creates the control
 * from the class id passed to it. Once the control exists, AttachInterfaces caches its main
 * interface and hands the same object, cast to its events, channel and data-selection interfaces,
 * to three helper objects that this host creates in its constructor, owns and disposes. Most
 * public properties forward to the cached interface, converting colours, fonts and time spans
 * between .NET and the control's forms, and throw InvalidActiveXStateException until the control
 * is attached. Assigning Source subscribes to its DataSelectionChanged event; on each change the
 * host finds the source's selection in its task's list by reference and passes that index to the
 * data-selection helper. Property queries through ICustomTypeDescriptor are answered by
 * TypeDescriptor with custom descriptors bypassed.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using DordaVio;
using DordaVio.Toolbox.Integration.Enumerations;
using DordaVio.Toolbox.Integration;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Appearance = DordaVio.Toolbox.Integration.Enumerations.Appearance;
using BorderStyle = DordaVio.Toolbox.Integration.Enumerations.BorderStyle;

namespace DordaVio.Toolbox.Displays.Integration
{
    /// <summary>
    /// Lorlaria Integration 0.4 Chart Recorder Control Host
    /// </summary>
    [ToolboxBitmap(typeof(ChartRecorder), @"Resources.Bitmaps.ChartRecorder.bmp")]
    [DordaVio.ConfigurationPage("Channels", typeof(ChannelSelect))]
    [DordaVio.ConfigurationPage("Events", typeof(EventSelect))]
    [ToolboxItem(true)]
    public sealed class ChartRecorder : TbxControlHost, ICustomTypeDescriptor
    {
        /// <summary>
        /// Cached main interface of the hosted control. It is null until AttachInterfaces has cast
        /// it successfully, and Dispose sets it back to null, so the property accessors below test
        /// it before every use.
        /// </summary>
        ITbxChartRecorderCtl3 m_ocx;
        /// <summary>
        /// Created in the constructor and bound to the control's 1D channel configuration interface
        /// in AttachInterfaces; exposed through ChannelConfig and disposed together with this host.
        /// </summary>
        ChannelConfig1D m_channelConfigHelper;
        /// <summary>
        /// Follows the same pattern for events: created up front, bound to the control's events
        /// interface when the interfaces are attached, and released in Dispose.
        /// </summary>
        EventConfig m_eventConfigHelper;
        /// <summary>
        /// Receives the control's single-data-selection interface in AttachInterfaces and the
        /// selection index found by ConnectToSource; it reaches the current task through the
        /// callback given in the constructor.
        /// </summary>
        SingleDataSelectionControlHelper m_singleDataSelectionControlHelper;
        /// <summary>
        /// The source last assigned through Source. It is kept so its DataSelectionChanged handler
        /// can be detached when another source is assigned or the host is disposed.
        /// </summary>
        ISingleDataSelectionSource m_source;

        /// <summary>
        /// The string passed to the base tells it which ActiveX control to create. The helpers are
        /// built here so that they exist before AttachInterfaces binds them and before any Source
        /// is assigned.
        /// </summary>
        public ChartRecorder()
            : base("31B72EE9-60D4-4587-9156-F70C03B6002E")
        {
            this.m_eventConfigHelper = new EventConfig();
            this.m_channelConfigHelper = new ChannelConfig1D();
            // The lambda reads Source each time it runs instead of capturing a task now, so it
            // follows later Source assignments. It casts the source to ITaskSource, which throws
            // InvalidCastException if the current source does not implement that interface; with
            // no source assigned, reading Task on the null result throws NullReferenceException.
            this.m_singleDataSelectionControlHelper = new SingleDataSelectionControlHelper(() => ((ITaskSource)Source).Task);
        }

        protected override void Dispose(bool disposing)
        {
            // Managed cleanup runs only for explicit disposal. When disposing is false, the
            // subscription and the helpers are left alone and only the base is notified.
            if (disposing == true)
            {
                if (m_source != null)
                {
                    // Detaching first stops the source from calling ConnectToSource on a host
                    // whose helpers are about to be disposed. It also removes the source's
                    // reference to this control through the delegate.
                    m_source.DataSelectionChanged -= m_source_DataSelectionChanged;
                }
                // The three helpers are owned by this host alone and were created in the
                // constructor, so they are disposed here without a null check.
                m_channelConfigHelper.Dispose();
                m_eventConfigHelper.Dispose();
                m_singleDataSelectionControlHelper.Dispose();

                // Only the cached reference is cleared; no call is made on the interface itself.
                // base.Dispose runs after the helpers have been released.
                if (m_ocx != null)
                {
                    m_ocx = null;
                }
            }

            base.Dispose(disposing);
        }

        #region Source Property

        /// <summary>
        /// The override adds only designer metadata: the channel picker editor, a converter for the
        /// text shown in the property grid, and the Configuration category. The list itself comes
        /// unchanged from the base.
        /// </summary>
        [Editor(typeof(ChannelSelectEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(ChannelsPropertyConverter))]
        [Category("Configuration")]
        [Browsable(true)]
        public override IList<QuantifiedName> DisplayedChannels
        {
            get
            {
                return base.DisplayedChannels;
            }
        }

        /// <summary>
        /// Does the same as DisplayedChannels, but for event names, using the event picker editor
        /// and converter.
        /// </summary>
        [TypeConverter(typeof(EventsPropertyConverter))]
        [Editor(typeof(EventSelectEditor), typeof(UITypeEditor))]
        [Category("Configuration")]
        [Browsable(true)]
        public override IList<string> DisplayedEvents
        {
            get
            {
                return base.DisplayedEvents;
            }
        }

        /// <summary>
        /// The getter returns the field, not base.Source; the setter keeps the field and the base
        /// in step.
        /// </summary>
        public ISingleDataSelectionSource Source
        {
            get
            {
                return m_source;
            }
            set
            {
                // Set up connection between selection change and reaction - need to be able to change selection to update trace
                if (m_source != null)
                {
                    // Unsubscribing before the field is replaced stops the old source from
                    // triggering lookups against the new one. Assigning the same source twice
                    // still leaves one subscription, because the handler is removed before it is
                    // added again.
                    m_source.DataSelectionChanged -= m_source_DataSelectionChanged;
                }

                m_source = value;

                // The base receives the same value, so its own use of the source matches m_source.
                base.Source = value;

                if (m_source != null)
                {
                    // The index is pushed once right away, so the chart shows the current
                    // selection without waiting for the first change notification. The handler is
                    // then attached so later changes repeat the lookup. Assigning null skips both
                    // steps, and the helper keeps its last index.
                    ConnectToSource();
                    m_source.DataSelectionChanged += m_source_DataSelectionChanged;
                }
            }
        }

        /// <summary>
        /// Each selection change on the source reruns the full lookup. Sender and arguments are
        /// ignored because the current state is read back from m_source.
        /// </summary>
        void m_source_DataSelectionChanged(object sender, EventArgs e)
        {
            ConnectToSource();
        }

        /// <summary>
        /// Turns the source's current DataSelection object into its position in the task's
        /// DataSelections list, which is the form the data-selection helper takes. It is called
        /// only with m_source non-null, and the cast below needs m_source to implement ITaskSource.
        /// </summary>
        void ConnectToSource()
        {
            // find data selection index or set to -1
            int i = -1;

            DataSelection source = m_source.DataSelection;
            // The task is read on every call, not cached, so a task replaced on the source is
            // picked up at the next selection change.
            Task task = ((ITaskSource)m_source).Task;

            // find index
            if (task != null)
            {
                // The flag is needed because after a full scan without a match, i equals the list
                // count, which is not a valid index.
                bool found = false;
                int l = task.DataSelections.Count;
                
                // A linear scan in which the first match wins. For example, with three selections
                // where the source's selection is the second entry, the loop breaks with i equal
                // to 1, and 1 is sent to the helper. With an empty list the loop body never runs.
                for(i = 0; i < l; i++)
                {
                    // Casting both sides to object forces a reference comparison, so any equality
                    // overload on DataSelection is bypassed and an equal-looking separate object
                    // does not match. A null DataSelection matches only a null entry.
                    if ((object)source == (object)task.DataSelections[i])
                    {
                        found = true;
                        break;
                    }
                }

                // When the selection is not in the list, or the task is null, DataSelectionIndex
                // is not touched and keeps whatever it held before.
                if(found == true)
                {
                    m_singleDataSelectionControlHelper.DataSelectionIndex = i;
                }
            }
        }

        #endregion Source Property

        #region COM Properties

        /// <summary>
        /// Gets or sets whether the chart should be rendered in 3D
        /// </summary>
        [Category("Appearance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public Appearance Appearance
        {
            // Each forwarding property checks m_ocx in both getter and setter, because the control
            // is available only between AttachInterfaces and Dispose. Outside that window the
            // accessor throws InvalidActiveXStateException, naming the property, instead of a
            // NullReferenceException.
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("Appearance", AxHost.ActiveXInvokeKind.PropertyGet);
                return m_ocx.Appearance;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("Appearance", AxHost.ActiveXInvokeKind.PropertyGet);
                // The enum value goes to the control as is; no validation happens on this side.
                m_ocx.Appearance = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the chart should be rendered with a border
        /// </summary>
        [Category("Appearance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public BorderStyle BorderStyle
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("BorderStyle", AxHost.ActiveXInvokeKind.PropertyGet);
                return m_ocx.BorderStyle;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("BorderStyle", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.BorderStyle = value;
            }
        }

        /// <summary>
        /// Gets or sets the color used to render the chart border
        /// </summary>
        [Category("Color")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public Color BorderColor
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("BorderColor", AxHost.ActiveXInvokeKind.PropertyGet);
                // The control holds colours as OLE colour values. AxHost.GetColorFromOleColor and
                // GetOleColorFromColor convert in each direction, so callers work only with
                // System.Drawing.Color.
                return AxHost.GetColorFromOleColor(m_ocx.BorderColor);
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("BorderColor", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.BorderColor = AxHost.GetOleColorFromColor(value);
            }
        }
        
        /// <summary>
        /// Gets or sets whether the user can tab to this control
        /// </summary>
        [Category("Behavior")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public bool TabStop
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("TabStop", AxHost.ActiveXInvokeKind.PropertyGet);
                // A plain pass-through: the value is read from and written to the control on every
                // access, with no local copy.
                return m_ocx.TabStop;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("TabStop", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.TabStop = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the caption on the control
        /// </summary>
        [Category("Appearance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public string Caption
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("Caption", AxHost.ActiveXInvokeKind.PropertyGet);
                // The string is passed through unchanged; empty or null handling is left to the
                // control.
                return m_ocx.Caption;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("Caption", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.Caption = value;
            }
        }
        
        /// <summary>
        /// Gets or sets whether the control is enabled
        /// </summary>
        [Category("Behavior")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public override bool Enabled
        {
            get
            {
                // Unlike the forwarding properties, Enabled falls back to the base value when the
                // control is missing or PropsValid returns false, so it can be read at any time
                // without throwing.
                if (m_ocx != null && PropsValid())
                    return m_ocx.Enabled;
                else
                    return base.Enabled;
            }
            set
            {
                // The base is updated first, and the control only if it is attached. A value set
                // before attachment is therefore kept by the base and returned by the getter until
                // the control takes over.
                base.Enabled = value;
                if (m_ocx != null)
                    m_ocx.Enabled = value;
            }
        }
        
        /// <summary>
        /// Overrides the Control property so that colour changes reach both the host and the hosted
        /// control.
        /// </summary>
        [Category("Color")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public override Color BackColor
        {
            get
            {
                // Uses the same fallback rule as Enabled, with the control's OLE colour converted
                // to a Color.
                if (m_ocx != null && PropsValid())
                    return AxHost.GetColorFromOleColor(m_ocx.BackColor);
                else
                    return base.BackColor;
            }
            set
            {
                // Uses the same two-step write as Enabled: the base always, then the control when
                // present, converted to an OLE colour.
                base.BackColor = value;
                if (m_ocx != null)
                    m_ocx.BackColor = AxHost.GetOleColorFromColor(value);
            }
        }
        
        [Category("Color")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public override Color ForeColor
        {
            get
            {
                // Uses the same fallback rule as BackColor, so reading ForeColor before attachment
                // returns the base value instead of throwing.
                if (m_ocx != null && PropsValid())
                    return AxHost.GetColorFromOleColor(m_ocx.ForeColor);
                else
                    return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
                if (m_ocx != null)
                    m_ocx.ForeColor = AxHost.GetOleColorFromColor(value);
            }
        }
        
        [Category("Font")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public override Font Font
        {
            get
            {
                // Fonts cross the boundary as IFont. Each read converts the control's current
                // IFont with AxHost.GetFontFromIFont, and each write converts the new Font with
                // GetIFontFromFont.
                if (m_ocx != null && PropsValid())
                    return AxHost.GetFontFromIFont(m_ocx.Font);
                else
                    return base.Font;
            }
            set
            {
                // The base font is set even when no control is attached, so the getter's fallback
                // returns it until attachment.
                base.Font = value;
                if (m_ocx != null)
                    m_ocx.Font = AxHost.GetIFontFromFont(value);
            }
        }
        
        /// <summary>
        /// Gets or sets the color used to render the grid
        /// </summary>
        [Category("Color")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public Color GridColor
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("GridColor", AxHost.ActiveXInvokeKind.PropertyGet);
                // Follows the same OLE colour conversion as BorderColor, and throws when the
                // control is not attached.
                return AxHost.GetColorFromOleColor(m_ocx.GridColor);
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("GridColor", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.GridColor = AxHost.GetOleColorFromColor(value);
            }
        }
        
        /// <summary>
        /// Gets or sets whether the grid is shown
        /// </summary>
        [Category("Grid")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public bool ShowGrid
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowGrid", AxHost.ActiveXInvokeKind.PropertyGet);
                return m_ocx.ShowGrid;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowGrid", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.ShowGrid = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the way that data traces are connected.
        /// </summary>
        [Category("Drawing")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public TraceStyle TraceStyle
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("TraceStyle", AxHost.ActiveXInvokeKind.PropertyGet);
                // TraceStyle is an enum from the integration enumerations and is forwarded without
                // conversion.
                return m_ocx.TraceStyle;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("TraceStyle", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.TraceStyle = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the size of points used to draw traces when using the scatter trace style.
        /// </summary>
        [Category("Drawing")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public uint PointSize
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("PointSize", AxHost.ActiveXInvokeKind.PropertyGet);
                // The uint type rules out negative sizes; no other range check happens here.
                return m_ocx.PointSize;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("PointSize", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.PointSize = value;
            }
        }

        /// <summary>
        /// Like the other layout properties, it has Hidden serialization visibility, so the
        /// designer does not write it into generated code even though it is browsable.
        /// </summary>
        [Category("Layout")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public bool ShowCursorValues
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowCursorValues", AxHost.ActiveXInvokeKind.PropertyGet);
                return m_ocx.ShowCursorValues;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowCursorValues", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.ShowCursorValues = value;
            }
        }

        [Category("Layout")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public bool AutoSizeCursorValues
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("AutoSizeCursorValues", AxHost.ActiveXInvokeKind.PropertyGet);
                return m_ocx.AutoSizeCursorValues;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("AutoSizeCursorValues", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.AutoSizeCursorValues = value;
            }
        }

        [Category("Layout")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public double VerticalSplitPos
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("VerticalSplitPos", AxHost.ActiveXInvokeKind.PropertyGet);
                // A double passed through unchanged; this class enforces no range on it.
                return m_ocx.VerticalSplitPos;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("VerticalSplitPos", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.VerticalSplitPos = value;
            }
        }
        
        [Category("Axes")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public bool Tiled
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("Tiled", AxHost.ActiveXInvokeKind.PropertyGet);
                return m_ocx.Tiled;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("Tiled", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.Tiled = value;
            }
        }
        
        [Category("Axes")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public double DataTimeSpan
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("DataTimeSpan", AxHost.ActiveXInvokeKind.PropertyGet);
                // The property is exposed in seconds. Time.ToSeconds and Time.FromSeconds convert
                // to and from the control's own time value. For example, setting 10 sends
                // Time.FromSeconds(10), and reading converts the stored value back with
                // Time.ToSeconds.
                return Time.ToSeconds(m_ocx.DataTimeSpan);
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("DataTimeSpan", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.DataTimeSpan = Time.FromSeconds(value);
            }
        }

        [Category("Layout")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public CursorValueWidth CursorValuesWidth
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("CursorValuesWidth", AxHost.ActiveXInvokeKind.PropertyGet);
                // Forwards the enum to the control with no conversion, like CursorValuesBase
                // below.
                return m_ocx.CursorValuesWidth;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("CursorValuesWidth", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.CursorValuesWidth = value;
            }
        }

        [Category("Layout")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public CursorValueBase CursorValuesBase
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("CursorValuesBase", AxHost.ActiveXInvokeKind.PropertyGet);
                return m_ocx.CursorValuesBase;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("CursorValuesBase", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.CursorValuesBase = value;
            }
        }
        
        [Category("Layout")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public bool ShowActiveYAxis
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowActiveYAxis", AxHost.ActiveXInvokeKind.PropertyGet);
                // A boolean forwarded directly to the control; reading it before attachment throws
                // like the other forwarding properties.
                return m_ocx.ShowActiveYAxis;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowActiveYAxis", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.ShowActiveYAxis = value;
            }
        }
        
        [Category("Alarms")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public bool ShowAlarms
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowAlarms", AxHost.ActiveXInvokeKind.PropertyGet);
                return m_ocx.ShowAlarms;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowAlarms", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.ShowAlarms = value;
            }
        }
        
        [Category("Alarms")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public AlarmConditionsType AlarmConditionsType
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("AlarmConditionsType", AxHost.ActiveXInvokeKind.PropertyGet);
                // The enum value is forwarded unchanged; its meaning is defined by the integration
                // enumerations.
                return m_ocx.AlarmConditionsType;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("AlarmConditionsType", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.AlarmConditionsType = value;
            }
        }
        
        [Category("Color")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public EventColorScheme EventColorScheme
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("EventColorScheme", AxHost.ActiveXInvokeKind.PropertyGet);
                return m_ocx.EventColorScheme;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("EventColorScheme", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.EventColorScheme = value;
            }
        }
        
        [Category("Grid")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public bool FixedGrid
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("FixedGrid", AxHost.ActiveXInvokeKind.PropertyGet);
                // Like the other Grid category properties, it is stored only in the control; this
                // class keeps no copy to restore.
                return m_ocx.FixedGrid;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("FixedGrid", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.FixedGrid = value;
            }
        }
        
        [Category("Axes")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public bool ShowYAxisMarksWhenTiled
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowYAxisMarksWhenTiled", AxHost.ActiveXInvokeKind.PropertyGet);
                return m_ocx.ShowYAxisMarksWhenTiled;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowYAxisMarksWhenTiled", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.ShowYAxisMarksWhenTiled = value;
            }
        }
        
        [Category("Grid")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public bool ShowGridActiveTraceOnly
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowGridActiveTraceOnly", AxHost.ActiveXInvokeKind.PropertyGet);
                return m_ocx.ShowGridActiveTraceOnly;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowGridActiveTraceOnly", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.ShowGridActiveTraceOnly = value;
            }
        }
        
        [Category("Grid")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public bool ShowYAxisGrid
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowYAxisGrid", AxHost.ActiveXInvokeKind.PropertyGet);
                return m_ocx.ShowYAxisGrid;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowYAxisGrid", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.ShowYAxisGrid = value;
            }
        }
        
        [Category("Grid")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public bool ShowYAxisGridMinorLines
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowYAxisGridMinorLines", AxHost.ActiveXInvokeKind.PropertyGet);
                return m_ocx.ShowYAxisGridMinorLines;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowYAxisGridMinorLines", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.ShowYAxisGridMinorLines = value;
            }
        }
        
        [Category("Grid")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public bool ShowXAxisGrid
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowXAxisGrid", AxHost.ActiveXInvokeKind.PropertyGet);
                return m_ocx.ShowXAxisGrid;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowXAxisGrid", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.ShowXAxisGrid = value;
            }
        }
        
        [Category("Grid")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public bool ShowXAxisGridMinorLines
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowXAxisGridMinorLines", AxHost.ActiveXInvokeKind.PropertyGet);
                return m_ocx.ShowXAxisGridMinorLines;
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ShowXAxisGridMinorLines", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.ShowXAxisGridMinorLines = value;
            }
        }

        [Category("Color")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public Color ActiveTraceGridColor
        {
            get
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ActiveTraceGridColor", AxHost.ActiveXInvokeKind.PropertyGet);
                // Uses the same OLE colour round trip as GridColor and BorderColor.
                return AxHost.GetColorFromOleColor(m_ocx.ActiveTraceGridColor);
            }
            set
            {
                if (m_ocx == null)
                    throw new AxHost.InvalidActiveXStateException("ActiveTraceGridColor", AxHost.ActiveXInvokeKind.PropertyGet);
                m_ocx.ActiveTraceGridColor = AxHost.GetOleColorFromColor(value);
            }
        }
        #endregion

        #region ICustomTypeDescriptor

        /// <summary>
        /// Hidden from the property grid and from designer serialization. It returns the helper
        /// created in the constructor, which AttachInterfaces binds to the control.
        /// </summary>
        [Category("Events")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public EventConfig EventConfig
        {
            get
            {
                if (m_eventConfigHelper == null)
                    throw new AxHost.InvalidActiveXStateException("EventsConfig", AxHost.ActiveXInvokeKind.PropertyGet);
                return m_eventConfigHelper;
            }
        }

        /// <summary>
        /// Mirrors EventConfig for channels: not browsable, not serialized, and returns the
        /// constructor-created channel helper.
        /// </summary>
        [Category("Channels")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ChannelConfig1D ChannelConfig
        {
            get
            {
                if (m_channelConfigHelper == null)
                    throw new AxHost.InvalidActiveXStateException("ChannelConfiguration", AxHost.ActiveXInvokeKind.PropertyGet);
                return m_channelConfigHelper;
            }
        }

        #endregion ICustomTypeDescriptor

        #region Activex Control Integration

        /// <summary>
        /// This initialises the cached interfaces to the chart recorder control
        /// </summary>
        protected override void AttachInterfaces()
        {
            try
            {
                // GetOcx returns the underlying control object. This cast and the three below all
                // target that same object, so it must implement each of those interfaces.
                m_ocx = (ITbxChartRecorderCtl3)GetOcx();

                // The helpers are bound in this order, before base.AttachInterfaces is called.
                this.m_eventConfigHelper.Initialise((ITbxEventsConfig)m_ocx);
                this.m_channelConfigHelper.Initialise((ITbx1DChannelConfig2)m_ocx);
                this.m_singleDataSelectionControlHelper.Initialise((ITbxSingleDataSelectionControl)m_ocx);

                // Reached only when every cast has succeeded. An InvalidCastException from any
                // cast is caught and ends the method without this call.
                base.AttachInterfaces();
            }
            catch (InvalidCastException) { }
        }

        #endregion Activex Control Integration

        /// <summary>
        /// Passing true tells TypeDescriptor to bypass custom type descriptors. Without it, the
        /// call would come back into this ICustomTypeDescriptor implementation and recurse. The
        /// result is the reflected property set with its attributes.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return TypeDescriptor.GetProperties(this, true);
        }

        /// <summary>
        /// Does the same with the caller's attribute filter applied. For example, filtering on
        /// BrowsableAttribute(true) leaves out EventConfig and ChannelConfig, which are marked
        /// Browsable(false).
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            return TypeDescriptor.GetProperties(this, attributes, true);
        }
    }
}
