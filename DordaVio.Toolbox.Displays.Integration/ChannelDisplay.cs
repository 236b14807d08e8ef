/*
 * Wraps a native channel-display ActiveX control so a Windows Forms host can show live numeric
 * channel values, and keeps that control pointed at the data selection its assigned source
 * currently reports. AttachInterfaces casts the hosted object to the control's interface. After
 * that, most properties pass straight through to it, and before that they throw
 * InvalidActiveXStateException. Enabled, BackColor, ForeColor and Font instead keep a managed copy
 * in the base class, so they work with no OCX attached. Assigning Source subscribes to its
 * DataSelectionChanged event. Each change finds the selection's position in the task's
 * DataSelections list and hands that index to the data selection helper, and Dispose unhooks the
 * event and disposes both helpers before calling the base Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Enumerations;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Displays.Integration
{
    /// <summary>
    /// A TBX control for displaying numerical channel values in real-time
    /// </summary>
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(ChannelDisplay), "Resources.Bitmaps.ChannelDisplay.bmp")]
    [DordaVio.ConfigurationPage("Channels", typeof(ChannelSelect))]
    public sealed class ChannelDisplay : TbxControlHost, ICustomTypeDescriptor
    {
        #region Fields
        /// <summary>
        /// Interface to OCX
        /// </summary>
        private ITbxChannelDisplayCtl2 m_ocx = null;

        /// <summary>
        /// Helper for ITbx1DChannelConfig programming interface
        /// </summary>
        private ChannelConfig1D m_channelConfigHelper = new ChannelConfig1D();
        /// <summary>
        /// Helper class that supports DataSelection control
        /// </summary>
        private SingleDataSelectionControlHelper m_singleDataSelectionControlHelper;
        /// <summary>
        /// Source that supplies data to graph
        /// </summary>
        private ISingleDataSelectionSource m_source;
        #endregion

        #region Construction
        /// <summary>
        /// Default constructor
        /// </summary>
        public ChannelDisplay() : base("a87d1f33-989f-11d5-a660-0080adf03226")
        {
            // The lambda is stored, not run, so Source is read again each time the helper asks for
            // the task. At that moment Source must implement ITaskSource, or the cast throws
            // InvalidCastException. A null Source makes the Task access throw
            // NullReferenceException.
            m_singleDataSelectionControlHelper = 
                new SingleDataSelectionControlHelper(() => ((ITaskSource)Source).Task);
        }

        /// <summary>
        /// Clean up the control
        /// </summary>
        /// <param name="disposing">True if called from IDisposable.Dispose</param>
        protected override void Dispose(bool disposing)
        {
            // Managed cleanup runs only on explicit disposal; on the finalizer path (disposing
            // false) the source and helpers are left alone and only the base Dispose runs.
            if (disposing)
            {
                if (m_source != null)
                {
                    // Removing the handler stops the source from calling into a disposed control
                    // and drops the source's reference to this object; a freshly created delegate
                    // removes the stored one because delegates compare equal by target and method.
                    m_source.DataSelectionChanged -= new EventHandler(m_source_DataSelectionChanged);
                }
                // Both helpers are disposed only on the explicit disposal path.
                m_channelConfigHelper.Dispose();
                m_singleDataSelectionControlHelper.Dispose();
                // Release pointers to external objects
                if (m_ocx != null)
                {
                    // Clearing the field means that after disposal the pass-through properties
                    // throw InvalidActiveXStateException, and Enabled, BackColor, ForeColor and
                    // Font fall back to the base values.
                    m_ocx = null;
                }
            }

            // Do the rest in the base class
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Gets the list of displayed channels
        /// </summary>
        [TypeConverter(typeof(ChannelsPropertyConverter))]
        [Browsable(true)]
        [Editor(typeof(ChannelSelectEditor), typeof(UITypeEditor))]
        [Category("Configuration")]
        public override IList<QuantifiedName> DisplayedChannels
        {
            // Only the attributes differ from the base member: they give the property grid a
            // channel list converter and the ChannelSelectEditor, while the value comes unchanged
            // from the base class.
            get { return base.DisplayedChannels; }
        }

        /// <summary>
        /// Gets/sets the data source for this control
        /// </summary>
        public ISingleDataSelectionSource Source
        {
            get { return m_source; }
            set
            {
                // The old source is unhooked first so that a change raised by a source no longer
                // assigned cannot reconnect this control.
                if (m_source != null)
                {
                    m_source.DataSelectionChanged -= new EventHandler(m_source_DataSelectionChanged);
                }
                m_source = value;
                // The value is also passed to the base Source, so both this class and
                // TbxControlHost work from the same source.
                base.Source = value;
                if (m_source != null)
                {
                    // Connecting before subscribing applies the source's current selection at once
                    // rather than waiting for its next change event. Assigning null skips both
                    // steps and leaves the helper on whatever index it last received.
                    ConnectToSource();
                    m_source.DataSelectionChanged += new EventHandler(m_source_DataSelectionChanged);
                }
            }
        }

        /// <summary>
        /// Handler for data selection change
        /// </summary>
        private void m_source_DataSelectionChanged(object sender, EventArgs e)
        {
            // Every selection change re-runs the full lookup, so the helper index follows the
            // source's current selection whenever that selection belongs to the task.
            ConnectToSource();
        }

        /// <summary>
        /// Connects to current data selection
        /// </summary>
        private void ConnectToSource()
        {
            // Start value only; the loop overwrites it, and it is passed on only when a match is
            // found.
            int index = -1;
            DataSelection selection = m_source.DataSelection;
            // m_source must also implement ITaskSource, or this cast throws InvalidCastException.
            // A null task skips the lookup and leaves the helper's index unchanged.
            Task task = ((ITaskSource)m_source).Task;
            if (task != null)
            {
                // Check the selection is in list of DataSelections for this task,
                bool found = false;
                int nSelections = task.DataSelections.Count;
                // Linear search using == over the task's selections. The first match wins, so a
                // selection listed twice yields its lower index.
                for (index = 0; index < nSelections; index++)
                {
                    if (selection == task.DataSelections[index])
                    {
                        found = true;
                        break;
                    }
                }
                // The flag is needed because a search with no match ends with index equal to
                // nSelections, one past the end. Example: with three selections and the current
                // one at position 1, the loop breaks at 1 and the helper gets 1. If the selection
                // is absent, index ends at 3, nothing is sent, and the helper keeps its previous
                // index.
                if (found)
                {
                    // ok, that's a valid selection - inform the helper class
                    m_singleDataSelectionControlHelper.DataSelectionIndex = index;
                }
            }
        }

        #region Public Properties
        // Properties in the ITbxChannelDisplayCtl interface

        /// <summary>
        /// Setting the appearance property makes the control have a flat or three-dimensional appearance
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        [Category("Appearance")]
        public DordaVio.Toolbox.Integration.Enumerations.Appearance Appearance
        {
            get
            {
                // Each pass-through property in this class follows this pattern: until
                // AttachInterfaces has stored the OCX interface, or after Dispose has cleared it,
                // both get and set throw InvalidActiveXStateException naming the property and the
                // access kind.
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("Appearance", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.Appearance;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("Appearance", AxHost.ActiveXInvokeKind.PropertySet);
                }
                m_ocx.Appearance = value;
            }
        }

        /// <summary>
        /// The border color specifies the border color of the control
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        [Category("Color")]
        public Color BorderColor
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("BorderColor", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // The OCX holds colors as a 32-bit OLE color in 0x00BBGGRR order, so AxHost
                // converts in both directions; for example, pure red travels as 0x000000FF.
                return AxHost.GetColorFromOleColor(m_ocx.BorderColor);
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("BorderColor", AxHost.ActiveXInvokeKind.PropertySet);
                }
                m_ocx.BorderColor = AxHost.GetOleColorFromColor(value);
            }
        }

        /// <summary>
        /// The border style property indicates whether borders are enabled
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Appearance")]
        [Browsable(true)]
        public DordaVio.Toolbox.Integration.Enumerations.BorderStyle BorderStyle
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("BorderStyle", AxHost.ActiveXInvokeKind.PropertyGet);
                }

                return m_ocx.BorderStyle;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("BorderStyle", AxHost.ActiveXInvokeKind.PropertySet);
                }

                m_ocx.BorderStyle = value;
            }
        }

        /// <summary>
        /// Setting the caption property specifies the label caption
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        [Category("Appearance")]
        public string Caption
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("Caption", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.Caption;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("Caption", AxHost.ActiveXInvokeKind.PropertySet);
                }
                m_ocx.Caption = value;
            }
        }

        /// <summary>
        /// The tab stop property indicates whether the user can TAB to the control
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Behavior")]
        [Browsable(true)]
        public bool TabStop
        {
            // This member hides the non-virtual Control.TabStop, so code holding the object
            // through a Control reference reads and writes the base value, not the OCX one.
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("TabStop", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.TabStop;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("TabStop", AxHost.ActiveXInvokeKind.PropertySet);
                }
                m_ocx.TabStop = value;
            }
        }

        /// <summary>
        /// Enabled property of the ITbxChannelDisplayCtl
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Behavior")]
        public override bool Enabled
        {
            get
            {
                // Unlike the pass-through properties, this getter never throws: it asks the OCX
                // only when one is attached and PropsValid() is true, and otherwise returns the
                // managed base value.
                if (m_ocx != null && PropsValid())
                {
                    return m_ocx.Enabled;
                }
                return base.Enabled;
            }
            set
            {
                // The base value is set first so the setting survives while no OCX is attached and
                // is what the getter returns then; the OCX is updated afterwards if present.
                base.Enabled = value;
                if (m_ocx != null)
                {
                    m_ocx.Enabled = value;
                }
            }
        }

        /// <summary>
        /// The back color property indicates the color used to display the background of the control
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        [Category("Color")]
        public override Color BackColor
        {
            get
            {
                // Same fallback as Enabled: with no attached OCX, or when PropsValid() is false,
                // the managed base color is returned.
                if (m_ocx != null && PropsValid())
                {
                    return AxHost.GetColorFromOleColor(m_ocx.BackColor);
                }
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
                if (m_ocx != null)
                {
                    m_ocx.BackColor = AxHost.GetOleColorFromColor(value);
                }
            }
        }

        /// <summary>
        /// ForeColor property
        /// </summary>
        [Category("Color")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public override Color ForeColor
        {
            get
            {
                if (m_ocx != null && PropsValid())
                {
                    // The raw OLE color is read as an unsigned 32-bit value and converted to a
                    // System.Drawing.Color.
                    UInt32 rgb = m_ocx.ForeColor;
                    return AxHost.GetColorFromOleColor(rgb);
                }
                return base.ForeColor;
            }
            set
            {
                // Keeping the base value in step lets the getter fall back to it when the OCX is
                // absent or PropsValid() is false.
                base.ForeColor = value;
                if (m_ocx != null)
                {
                    m_ocx.ForeColor = AxHost.GetOleColorFromColor(value);
                }
            }
        }

        /// <summary>
        /// Gets/sets the color of grid lines
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Color")]
        [Browsable(true)]
        public Color GridColor
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("GridColor", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                UInt32 rgb = m_ocx.GridColor;
                return AxHost.GetColorFromOleColor(rgb);
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("GridColor", AxHost.ActiveXInvokeKind.PropertySet);
                }
                m_ocx.GridColor = AxHost.GetOleColorFromColor(value);
            }
        }

        /// <summary>
        /// Font property of the ITbxChannelDisplayCtl
        /// </summary>
        [Browsable(true)]
        [Category("Font")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Font Font
        {
            get
            {
                if (m_ocx != null && PropsValid())
                {
                    // The OCX font is a COM IFont; AxHost converts it to a managed Font here, and
                    // back with GetIFontFromFont in the setter.
                    return AxHost.GetFontFromIFont(m_ocx.Font);
                }
                return base.Font;
            }
            set
            {
                base.Font = value;
                if (m_ocx != null)
                {
                    m_ocx.Font = AxHost.GetIFontFromFont(value);
                }
            }
        }

        /// <summary>
        /// True to show header row 
        /// </summary>
        [Category("Layout")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        public bool ShowHeader
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowHeader", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowHeader;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowHeader", AxHost.ActiveXInvokeKind.PropertySet);
                }
                m_ocx.ShowHeader = value;
            }
        }

        /// <summary>
        /// True to show grid creating a row around data
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Layout")]
        [Browsable(true)]
        public bool ShowGrid
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowGrid", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowGrid;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowGrid", AxHost.ActiveXInvokeKind.PropertySet);
                }
                m_ocx.ShowGrid = value;
            }
        }

        /// <summary>
        /// True to show the name column
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        [Category("Columns")]
        public bool ShowChannelName
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowChannelName", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowChannelName;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowChannelName", AxHost.ActiveXInvokeKind.PropertySet);
                }
                m_ocx.ShowChannelName = value;
            }
        }

        /// <summary>
        /// True to show the units column
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Columns")]
        public bool ShowUnits
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowUnits", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowUnits;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowUnits", AxHost.ActiveXInvokeKind.PropertySet);
                }
                m_ocx.ShowUnits = value;
            }
        }

        /// <summary>
        /// Kept internal and hidden from the property grid. Once an OCX is attached, both accessors
        /// throw NotSupportedException, and before that they throw InvalidActiveXStateException, so
        /// no value is ever read or written through this property.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Obsolete("The new ITbxChannelOrderingProperties interface should be obtained")]
        internal ITbxChannelsOrderCollection ChannelsOrder
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ChannelOrdering", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                throw new System.NotSupportedException("ITbxChannelOrderingProperties interface should be used");
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ChannelOrdering", AxHost.ActiveXInvokeKind.PropertySet);
                }
                throw new System.NotSupportedException("ITbxChannelOrderingProperties interface should be used");
            }
        }

        /// <summary>
        /// The font of the header row
        /// </summary>
        [Browsable(true)]
        [Category("Font")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Font HeaderFont
        {
            // get the font and convert to drawfont
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("HeaderFont", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // Unlike Font, the header font has no managed fallback, so both accessors need the
                // OCX.
                return AxHost.GetFontFromIFont(m_ocx.HeaderFont);
            }
            // Create a fontholder and set the font
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("HeaderFont", AxHost.ActiveXInvokeKind.PropertySet);
                }

                // The managed Font is converted to a COM IFont before it is handed to the OCX.
                m_ocx.HeaderFont = AxHost.GetIFontFromFont(value);
            }
        }
        /// <summary>
        /// True to show the alarms column
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Alarms")]
        public bool ShowChannelAlarms
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowChannelAlarms", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.ShowChannelAlarms;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowChannelAlarms", AxHost.ActiveXInvokeKind.PropertySet);
                }
                m_ocx.ShowChannelAlarms = value;
            }
        }

        #endregion

        #region ITbx1DChannelConfiguration Members
        /// <summary>
        /// Gets the channel configuration object
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Channels")]
        public ChannelConfig1D ChannelConfig
        {
            get
            {
                // The helper is created by the field initializer and is never set to null in this
                // class, so the getter returns it; it is bound to the OCX only once
                // AttachInterfaces has run.
                if (m_channelConfigHelper == null)
                {
                    throw new InvalidActiveXStateException("ChannelConfiguration", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_channelConfigHelper;
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Attach to the OCX
        /// </summary>
        protected override void AttachInterfaces()
        {
            // Order matters: m_ocx is stored first, then the same COM object is cast to the
            // channel-config and data-selection interfaces for the helpers, and
            // base.AttachInterfaces runs last. If any cast fails, the InvalidCastException is
            // swallowed and the base call is skipped. In that case m_ocx stays set if only a
            // helper cast failed.
            try
            {
                // Create the interface
                m_ocx = (ITbxChannelDisplayCtl2)GetOcx();

                // Initialise helpers
                m_channelConfigHelper.Initialise((ITbx1DChannelConfig2)m_ocx);
                // On a COM object, each of these casts queries the same OCX for a further
                // interface.
                m_singleDataSelectionControlHelper.Initialise((ITbxSingleDataSelectionControl)m_ocx);
                // Finish
                base.AttachInterfaces();
            }
            catch (System.InvalidCastException)
            {
            }
        }
        #endregion
        #region ICustomTypeDescriptor Members

        /// <summary>
        /// Passing true for noCustomTypeDesc makes TypeDescriptor read the class's own properties
        /// and attributes instead of calling back into this ICustomTypeDescriptor implementation,
        /// which would recurse.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return TypeDescriptor.GetProperties(this, true);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // Same as above, but filtered by the given attributes, such as the Browsable(true)
            // filter a property grid applies.
            return TypeDescriptor.GetProperties(this, attributes, true);
        }

        #endregion
    }
}
