/*
 * Hosts the native event-selection control. It serves as EventDisplay's configuration page and as
 * the body of EventSelectEditorForm. Its properties pass through to the native interface in the
 * same way as EventDisplay's, but the setters report PropertySet when they fail. Built for a host
 * control, the page takes that host's Source and targets the host, so selections apply to the
 * host's event list.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DordaVio.Toolbox.Integration;
using DordaVio.Toolbox.Integration.Enumerations;
using DordaVio.Toolbox.Integration.Native;
using Appearance = DordaVio.Toolbox.Integration.Enumerations.Appearance;
using BorderStyle = DordaVio.Toolbox.Integration.Enumerations.BorderStyle;

namespace DordaVio.Toolbox.Displays.Integration
{
    [ToolboxItem(true)]
    public sealed class EventSelect : ConfigurationPageBase, ICustomTypeDescriptor
    {
        /// <summary>
        /// Null until AttachInterfaces casts the hosted object, and cleared again on an explicit
        /// dispose.
        /// </summary>
        private ITbxEventSelect m_ocx;

        /// <summary>
        /// Leaves Source and Control unset. Callers such as the editor form assign them after
        /// construction.
        /// </summary>
        public EventSelect()
            : base("370013BD-463A-4F7A-A0BD-639CB4C458C2")
        {
        }

        public EventSelect(Control control)
            : base("370013BD-463A-4F7A-A0BD-639CB4C458C2")
        {
            var help = control as TbxControlHost;
            // Only a TbxControlHost provides a Source. Any other control, or null, leaves both
            // Source and Control unset.
            if (help != null)
            {
                this.Source = help.Source;
                this.Control = help;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing the reference sends later property access down the null paths.
                if (m_ocx != null)
                {
                    m_ocx = null;
                }
            }
            base.Dispose(disposing);
        }

        [Browsable(true)]
        [Category("Appearance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Appearance Appearance
        {
            get
            {
                if (m_ocx == null)
                {
                    // Throws while the native control is not attached, since no value is cached
                    // here.
                    throw new InvalidActiveXStateException("Appearance", ActiveXInvokeKind.PropertyGet);
                }

                return m_ocx.Appearance;
            }
            set
            {
                if (m_ocx == null)
                {
                    // The setters report PropertySet, so the exception shows whether a read or a
                    // write failed.
                    throw new InvalidActiveXStateException("Appearance", ActiveXInvokeKind.PropertySet);
                }

                m_ocx.Appearance = value;
            }
        }

        [Browsable(true)]
        [Category("Appearance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color BorderColor
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("BorderColor", ActiveXInvokeKind.PropertyGet);
                }
                // OLE colour values are converted with the inherited helpers, both when reading
                // and when writing.
                return GetColorFromOleColor(m_ocx.BorderColor);
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("BorderColor", ActiveXInvokeKind.PropertySet);
                }
                m_ocx.BorderColor = GetOleColorFromColor(value);
            }
        }

        [Browsable(true)]
        [Category("Appearance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BorderStyle BorderStyle
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("BorderStyle", ActiveXInvokeKind.PropertyGet);
                }

                return m_ocx.BorderStyle;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("BorderStyle", ActiveXInvokeKind.PropertySet);
                }

                m_ocx.BorderStyle = value;
            }
        }

        [Browsable(true)]
        [Category("Appearance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Caption
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("Caption", ActiveXInvokeKind.PropertyGet);
                }

                return m_ocx.Caption;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("Caption", ActiveXInvokeKind.PropertySet);
                }

                m_ocx.Caption = value;
            }
        }

        [Browsable(true)]
        [Category("Behaviour")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool TabStop
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("TabStop", ActiveXInvokeKind.PropertyGet);
                }

                return m_ocx.TabStop;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("TabStop", ActiveXInvokeKind.PropertySet);
                }

                m_ocx.TabStop = value;
            }
        }

        [Browsable(true)]
        [Category("Behaviour")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool Enabled
        {
            get
            {
                // Falls back to the base control when the native control is missing or PropsValid
                // is false. The setter writes the base control first so the value is kept either
                // way.
                if (m_ocx != null && PropsValid())
                {
                    return m_ocx.Enabled;
                }

                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
                if (m_ocx != null)
                {
                    m_ocx.Enabled = value;
                }
            }
        }

        protected override void AttachInterfaces()
        {
            try
            {
                // Only InvalidCastException is caught, so other exceptions from GetOcx or
                // base.AttachInterfaces still propagate. A failed cast skips base.AttachInterfaces
                // and leaves m_ocx unchanged.
                this.m_ocx = (ITbxEventSelect)this.GetOcx();
                base.AttachInterfaces();
            }
            catch (InvalidCastException)
            {
            }
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            // Passing true for noCustomTypeDesc stops TypeDescriptor from calling back into this
            // interface.
            return TypeDescriptor.GetProperties(this, true);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            return TypeDescriptor.GetProperties(this, attributes, true);
        }
    }
}
