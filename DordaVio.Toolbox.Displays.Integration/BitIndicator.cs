/*
 * Wraps a bit-indicator ActiveX control, hosted through TbxControlHost, as a Windows Forms control
 * with designer metadata. Once the host has the OCX, AttachInterfaces casts it to the control
 * interface and hands it to a channel-configuration helper and a single-data-selection helper.
 * Setting Source subscribes to DataSelectionChanged, and each change finds the source's current
 * selection in its task's list and passes that index to the selection helper. Most appearance
 * properties forward to the OCX and throw until it is attached, while Enabled, colours and Font
 * fall back to the base control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
using DordaVio;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration;
using DordaVio.Toolbox.Integration.Enumerations;
using DordaVio.Toolbox.Integration.Native;
using AxHost = System.Windows.Forms.AxHost;
using Appearance = DordaVio.Toolbox.Integration.Enumerations.Appearance;
using BorderStyle = DordaVio.Toolbox.Integration.Enumerations.BorderStyle;

namespace DordaVio.Toolbox.Displays.Integration
{
    #region BitIndicator

    [DordaVio.ConfigurationPage("Channels", typeof(ChannelSelect))]
    [ToolboxBitmap(typeof(BitIndicator), "Resources.Bitmaps.BitIndicator.bmp")]
    [ToolboxItem(true)]
    public sealed class BitIndicator : TbxControlHost, ICustomTypeDescriptor
    {
        #region Fields
        
        /// <summary>
        /// Null until AttachInterfaces succeeds and again after Dispose; every OCX property
        /// accessor checks it before use.
        /// </summary>
        private ITbxBitIndicatorCtl2 m_ocx;

        /// <summary>
        /// Created in the constructor so it exists before the OCX does, but it only reaches the OCX
        /// once AttachInterfaces calls Initialise.
        /// </summary>
        private ChannelConfig1D m_channelConfigHelper;

        /// <summary>
        /// Receives the OCX in AttachInterfaces and the selection index from ConnectToSource.
        /// </summary>
        private SingleDataSelectionControlHelper m_singleDataSelectionControlHelper;

        /// <summary>
        /// Kept separately from base.Source so the DataSelectionChanged handler can be detached
        /// from the exact object it was attached to.
        /// </summary>
        private ISingleDataSelectionSource m_source;
        #endregion

        #region Constructor

        public BitIndicator()
            : base("B46DAC2E-5BE1-11D5-B83C-0080AD70AB48")
        {
            m_channelConfigHelper = new ChannelConfig1D();

            // The delegate reads Source each time it runs, so it follows later Source changes; it
            // casts Source to ITaskSource and dereferences the result, so it needs a non-null
            // Source of that kind.
            m_singleDataSelectionControlHelper = new SingleDataSelectionControlHelper(
                delegate() { return ((ITaskSource)Source).Task; }
                );
        }

        #endregion

        #region Overloads

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaching stops a live source from calling ConnectToSource on a disposed
                // control; removal with a new delegate works because delegates compare equal by
                // target and method.
                if (m_source != null)
                    m_source.DataSelectionChanged -= new EventHandler(m_source_DataSelectionChanged);
                // Both helpers are disposed unconditionally, since the constructor always creates
                // them.
                m_channelConfigHelper.Dispose();
                m_singleDataSelectionControlHelper.Dispose();

                if (m_ocx != null)
                    m_ocx = null;
            }
            
            base.Dispose(disposing);
        }

        #endregion
               
        #region Properties
        [Category("Configuration"),
        Editor(typeof(ChannelSelectEditor), typeof(UITypeEditor)),
        TypeConverter(typeof(ChannelsPropertyConverter)),
        Browsable(true)]
        public override IList<QuantifiedName> DisplayedChannels
        {
            get
            {
                return base.DisplayedChannels;
            }
        }

        public ISingleDataSelectionSource Source
        {
            get { return m_source; }
            set
            {
                // The old source is detached first so only the current source can trigger
                // ConnectToSource.
                if (m_source != null)
                    m_source.DataSelectionChanged -= new EventHandler(m_source_DataSelectionChanged);

                m_source = value;
                // The base host also keeps the source, so both views of Source stay the same.
                base.Source = value;

                if (m_source != null)
                {
                    // Syncing right away makes the helper match the selection the new source
                    // already holds, without waiting for the first change event. Setting null
                    // skips this and leaves the helper's last index in place.
                    ConnectToSource();
                    m_source.DataSelectionChanged += new EventHandler(m_source_DataSelectionChanged);
                }
                    
            }
        }

        #endregion

        #region Methods

        private void m_source_DataSelectionChanged(object sender, EventArgs e)
        {
            ConnectToSource();
        }

        /// <summary>
        /// Requires m_source to be non-null and to implement ITaskSource, otherwise the cast
        /// throws. If the task is null, or the selection is not in its list, the helper's index
        /// stays unchanged.
        /// </summary>
        private void ConnectToSource()
        {
            int index = -1;
            DataSelection selection = m_source.DataSelection;
            DordaVio.DataAnalysis.Task task = ((ITaskSource)m_source).Task;

            if (task != null)
            {
                bool found = false;
                int end = task.DataSelections.Count;
                // Example: with three selections where the current one is the third, the loop
                // breaks at index 2 and sets 2. If none match, index ends at 3 with found false,
                // so nothing is set.
                for (index = 0; index < end; index++)
                    if ((object)selection == task.DataSelections[index])
                    {
                        found = true;
                        break;
                    }
                if (found)
                    m_singleDataSelectionControlHelper.DataSelectionIndex = index;
            }
        }


        #endregion
        
        #region OCX Properties

        /// <summary>
        /// Like the other pass-through properties below, this needs an attached OCX and throws
        /// InvalidActiveXStateException before attachment or after Dispose. Hidden serialization
        /// keeps designer code from writing the value.
        /// </summary>
        [Browsable(true),
        Category("Appearance"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Appearance Appearance
        {
            get { if (m_ocx == null) throw new InvalidActiveXStateException("Appearance", ActiveXInvokeKind.PropertyGet); return m_ocx.Appearance; }
            set { if (m_ocx == null) throw new InvalidActiveXStateException("Appearance", ActiveXInvokeKind.PropertySet); m_ocx.Appearance = value; }
        }

        [Category("Appearance"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(true)]
        public BorderStyle BorderStyle
        {
            get { if (m_ocx == null) throw new InvalidActiveXStateException("BorderStyle", ActiveXInvokeKind.PropertyGet); return m_ocx.BorderStyle; }
            set { if (m_ocx == null) throw new InvalidActiveXStateException("BorderStyle", ActiveXInvokeKind.PropertySet); m_ocx.BorderStyle = value; }
        }

        [Category("Color"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(true)]
        public Color BorderColor
        {
            // The OCX stores OLE colours, so AxHost converts in both directions, as for BackColor,
            // ForeColor and GridColor.
            get { if (m_ocx == null) throw new InvalidActiveXStateException("BorderColor", ActiveXInvokeKind.PropertyGet); return AxHost.GetColorFromOleColor(m_ocx.BorderColor); }
            set { if (m_ocx == null) throw new InvalidActiveXStateException("BorderColor", ActiveXInvokeKind.PropertySet); m_ocx.BorderColor = AxHost.GetOleColorFromColor(value); }
        }

        [Browsable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Category("Appearance")]
        public string Caption
        {
            get { if (m_ocx == null) throw new InvalidActiveXStateException("Caption", ActiveXInvokeKind.PropertyGet); return m_ocx.Caption; }
            set { if (m_ocx == null) throw new InvalidActiveXStateException("Caption", ActiveXInvokeKind.PropertySet); m_ocx.Caption = value; }
        }



        [Category("Behavior"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(true)]
        public bool TabStop
        {
            get { if (m_ocx == null) throw new InvalidActiveXStateException("TabStop", ActiveXInvokeKind.PropertyGet); return m_ocx.TabStop; }
            set { if (m_ocx == null) throw new InvalidActiveXStateException("TabStop", ActiveXInvokeKind.PropertySet); m_ocx.TabStop = value; }
        }

        [Category("Behavior"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(true)]
        public override bool Enabled
        {
            // Before the OCX is attached, or while PropsValid is false, the base control's value
            // is returned instead of throwing, so Forms can still query it.
            get { if (m_ocx != null && PropsValid()) return m_ocx.Enabled; else return base.Enabled; }
            // The base is updated first, so a value set before attachment is kept by the base
            // control even though the OCX does not see it here.
            set { base.Enabled = value; if (m_ocx != null) m_ocx.Enabled = value; }
        }

        [Category("Color"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(true)]
        public override Color BackColor
        {
            get { if (m_ocx != null && PropsValid()) return AxHost.GetColorFromOleColor(m_ocx.BackColor); else return base.BackColor; }
            set { base.BackColor = value; if (m_ocx != null) m_ocx.BackColor = AxHost.GetOleColorFromColor(value); }
        }

        [Category("Color"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(true)]
        public override Color ForeColor
        {
            get { if (m_ocx != null && PropsValid()) return AxHost.GetColorFromOleColor(m_ocx.ForeColor); else return base.ForeColor; }
            set { base.ForeColor = value; if (m_ocx != null) m_ocx.ForeColor = AxHost.GetOleColorFromColor(value); }
        }

        [Category("Font"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(true)]
        public override Font Font
        {
            // Fonts pass to the OCX as OLE IFont objects, converted by AxHost each way.
            get { if (m_ocx != null && PropsValid()) return AxHost.GetFontFromIFont(m_ocx.Font); else return base.Font; }
            set { base.Font = value; if (m_ocx != null) m_ocx.Font = AxHost.GetIFontFromFont(value); }
        }

        [Category("Color"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(true)]
        public Color GridColor
        {
            get { if (m_ocx == null) throw new InvalidActiveXStateException("GridColor", ActiveXInvokeKind.PropertyGet); return AxHost.GetColorFromOleColor(m_ocx.GridColor); }
            set { if (m_ocx == null) throw new InvalidActiveXStateException("GridColor", ActiveXInvokeKind.PropertySet); m_ocx.GridColor = AxHost.GetOleColorFromColor(value); }
        }

        [Category("Layout"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(true)]
        public LayoutOrderType ControlLayout
        {
            get { if (m_ocx == null) throw new InvalidActiveXStateException("ControlLayout", ActiveXInvokeKind.PropertyGet); return m_ocx.ControlLayout; }
            set { if (m_ocx == null) throw new InvalidActiveXStateException("ControlLayout", ActiveXInvokeKind.PropertySet); m_ocx.ControlLayout = value; }
        }

        [Category("Layout"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(true)]
        public bool ShowBitsBorder
        {
            get { if (m_ocx == null) throw new InvalidActiveXStateException("ShowBitsBorder", ActiveXInvokeKind.PropertyGet); return m_ocx.ShowBitsBorder; }
            set { if (m_ocx == null) throw new InvalidActiveXStateException("ShowBitsBorder", ActiveXInvokeKind.PropertySet); m_ocx.ShowBitsBorder = value; }
        }

        [Category("Layout"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(true)]
        public bool ShowChannelsBorder
        {
            get { if (m_ocx == null) throw new InvalidActiveXStateException("ShowChannelsBorder", ActiveXInvokeKind.PropertyGet); return m_ocx.ShowChannelsBorder; }
            set { if (m_ocx == null) throw new InvalidActiveXStateException("ShowChannelsBorder", ActiveXInvokeKind.PropertySet); m_ocx.ShowChannelsBorder = value; }
        }

        [Category("Layout"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(true)]
        public bool ShowHeaders
        {
            get { if (m_ocx == null) throw new InvalidActiveXStateException("ShowHeaders", ActiveXInvokeKind.PropertyGet); return m_ocx.ShowHeaders; }
            set { if (m_ocx == null) throw new InvalidActiveXStateException("ShowHeaders", ActiveXInvokeKind.PropertySet); m_ocx.ShowHeaders = value; }
        }
        [Category("Layout"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(true)]
        public BitCaptionPositionType BitCaptionPosition
        {
            get { if (m_ocx == null) throw new InvalidActiveXStateException("BitCaptionPosition", ActiveXInvokeKind.PropertyGet); return m_ocx.BitCaptionPosition; }
            set { if (m_ocx == null) throw new InvalidActiveXStateException("BitCaptionPosition", ActiveXInvokeKind.PropertySet); m_ocx.BitCaptionPosition = value; }
        }

        [Category("Layout"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(true)]
        public bool ShowCaption
        {
            get { if (m_ocx == null) throw new InvalidActiveXStateException("ShowCaption", ActiveXInvokeKind.PropertyGet); return m_ocx.ShowCaption; }
            set { if (m_ocx == null) throw new InvalidActiveXStateException("ShowCaption", ActiveXInvokeKind.PropertySet); m_ocx.ShowCaption = value; }
        }

        #endregion

        #region OCX Attached Object Properties

        [Category("Channels"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(false)]
        public ChannelConfig1D ChannelConfig
        {
            // Gives access to the channel helper for configuration pages; before AttachInterfaces
            // it exists but has not been initialised with the OCX.
            get { if (m_channelConfigHelper == null) throw new InvalidActiveXStateException("ChannelConfiguration", ActiveXInvokeKind.PropertyGet); return m_channelConfigHelper; }
        }
       
        #endregion

        #region OCX Helpers


        /// <summary>
        /// The order matters: m_ocx is set first so both helpers can be initialised from it before
        /// the base host finishes attaching.
        /// </summary>
        protected override void AttachInterfaces()
        {
            try
            {
                // If this or a later cast fails, the InvalidCastException is swallowed and
                // base.AttachInterfaces is skipped; m_ocx may then stay null, or be set while a
                // helper is left uninitialised.
                m_ocx = (ITbxBitIndicatorCtl2)GetOcx();
                m_channelConfigHelper.Initialise((ITbx1DChannelConfig2)m_ocx);
                m_singleDataSelectionControlHelper.Initialise((ITbxSingleDataSelectionControl)m_ocx);
                base.AttachInterfaces();
            }catch(InvalidCastException)
            {
            }
        }
        #endregion

        #region ICustomTypeDescriptor Members

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            // Passing true for noCustomTypeDesc makes TypeDescriptor skip this
            // ICustomTypeDescriptor implementation, so the call cannot recurse back into this
            // method.
            return TypeDescriptor.GetProperties(this, true);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // Same as the parameterless overload, filtered by the given attributes, such as
            // Browsable, to decide which properties the grid shows.
            return TypeDescriptor.GetProperties(this, attributes, true);
        }

        #endregion
    }
    #endregion

}
