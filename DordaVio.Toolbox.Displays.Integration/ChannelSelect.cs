/*
 * Hosts a native channel-selection ActiveX page, the one ChannelDisplay names as its "Channels"
 * configuration page, for choosing which channels a toolbox control shows. Built from a control,
 * it takes that control's source and the control itself. The base ConfigurationPageBase forwards
 * the ADM and the owning control to the OCX once attached, and again in CreateHandle.
 * AttachInterfaces casts the hosted object to the page's own interface before letting the base
 * class attach its configuration-page interface. After that, the appearance properties pass
 * straight through to the OCX.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Enumerations;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Displays.Integration
{
    /// <summary>
    /// A configuration page for selecting channels
    /// </summary>
    [ToolboxItem(true)]
    public sealed class ChannelSelect : ConfigurationPageBase, ICustomTypeDescriptor
    {
        #region Variables

        /// <summary>
        /// Interface to OCX
        /// </summary>
        private ITbxChannelSelect m_ocx;

        #endregion
        #region Construction
        /// <summary>
        /// Default constructor
        /// </summary>
        public ChannelSelect()
            : base("A05CD86E-4738-4576-813E-A3162B8846B8")
        {
        }

        /// <summary>
        /// Construct from a control
        /// </summary>
        /// <param name="control"></param>
        public ChannelSelect(Control control)
            : base("A05CD86E-4738-4576-813E-A3162B8846B8")
        {
            // Make the connections if a TbxControlHost derived control is provided
            TbxControlHost tbxControl = control as TbxControlHost;
            // A control that is not a TbxControlHost, including null, leaves the page with no
            // source and no owning control.
            if (tbxControl != null)
            {
                // Setting Source in the base class also sets the ADM from the source and
                // subscribes to its SourceChanged event, so the page follows later ADM changes of
                // that control.
                Source = tbxControl.Source;
                // If the OCX is not attached yet, the base class only stores the control, and
                // CreateHandle later passes it to the OCX.
                Control = tbxControl;
            }
        }

        /// <summary>
        /// Releases interfaces to the OCX
        /// </summary>
        /// <param name="disposing">True if the call is from
        /// IDisposable.Dispose</param>
        protected override void Dispose(bool disposing)
        {
            // Only this class's interface field is cleared here; the base Dispose still runs on
            // both paths and handles its own interface and the OleSite finalisation.
            if (disposing)
            {
                // Release pointers to external objects
                if (m_ocx != null)
                {
                    m_ocx = null;
                }
            }
            base.Dispose(disposing);
        }
        #endregion
        #region Public Properties

        /// <summary>
        /// Setting the appearance property makes the control have a flat or three-dimensional appearance
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Appearance")]
        public DordaVio.Toolbox.Integration.Enumerations.Appearance Appearance
        {
            get
            {
                // Each pass-through property in this class follows this pattern: until
                // AttachInterfaces has stored the interface, or after Dispose has cleared it, both
                // accessors throw InvalidActiveXStateException naming the property and access
                // kind.
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("Appearance", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.Appearance;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("Appearance", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                m_ocx.Appearance = value;
            }
        }

        /// <summary>
        /// The border color specifies the border color of the control
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Appearance")]
        public Color BorderColor
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("BorderColor", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // Colors cross to the OCX as 32-bit OLE colors, so AxHost converts them to and
                // from System.Drawing.Color in each direction.
                return System.Windows.Forms.AxHost.GetColorFromOleColor(m_ocx.BorderColor);
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("BorderColor", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                m_ocx.BorderColor = System.Windows.Forms.AxHost.GetOleColorFromColor(value);
            }
        }

        /// <summary>
        /// The border style property indicates whether borders are enabled
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Appearance")]
        public DordaVio.Toolbox.Integration.Enumerations.BorderStyle BorderStyle
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("BorderStyle", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }

                return m_ocx.BorderStyle;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("BorderStyle", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }

                m_ocx.BorderStyle = value;
            }
        }

        /// <summary>
        /// Setting the caption property specifies the label caption
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Appearance")]
        public string Caption
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("Caption", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.Caption;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("Caption", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                m_ocx.Caption = value;
            }
        }

        /// <summary>
        /// The tab stop property indicates whether the user can TAB to the control
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Behaviour")]
        public bool TabStop
        {
            // Like the other TabStop, this hides the non-virtual Control.TabStop, so access
            // through a Control reference bypasses the OCX.
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("TabStop", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_ocx.TabStop;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("TabStop", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                m_ocx.TabStop = value;
            }
        }

        /// <summary>
        /// Enabled property of the ITbxChannelSelect
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Behaviour")]
        public override bool Enabled
        {
            get
            {
                // Unlike ChannelDisplay.Enabled, no PropsValid() check is made: any attached OCX
                // is asked directly.
                if (m_ocx != null)
                {
                    return m_ocx.Enabled;
                }
                return base.Enabled;
            }
            set
            {
                // The base value is stored first so it remains the answer while no OCX is
                // attached.
                base.Enabled = value;
                if (m_ocx != null)
                {
                    m_ocx.Enabled = value;
                }
            }
        }
        #endregion
        #region Overrides
        /// <summary>
        /// Attach to the OCX
        /// </summary>
        protected override void AttachInterfaces()
        {
            // Any exception from the cast or from base.AttachInterfaces is caught. If the cast
            // fails, the base class never stores its configuration-page interface, so ADM,
            // Control, UseSmartFocus and AutoExpandGroups stay only in managed fields.
            try
            {
                // Create the interface
                m_ocx = (ITbxChannelSelect)GetOcx();
                // Finish
                base.AttachInterfaces();
            }
            catch (System.Exception)
            {
            }
        }
        #endregion
        #region ICustomTypeDescriptor Members

        /// <summary>
        /// Passing true bypasses this ICustomTypeDescriptor implementation, so TypeDescriptor reads
        /// the class's own properties without recursing back here.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return TypeDescriptor.GetProperties(this, true);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            return TypeDescriptor.GetProperties(this, attributes, true);
        }

        #endregion
    }
}
