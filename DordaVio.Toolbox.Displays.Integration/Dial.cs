/*
 * Hosts a COM dial display inside a Windows Forms control and exposes its settings to the
 * designer. The base class gets a class identifier, and AttachInterfaces later casts the created
 * COM object to the dial interface kept in m_ocx. It also hands that object to the channel
 * configuration helper. Most properties forward straight to m_ocx and throw while it is absent.
 * Enabled, BackColor, ForeColor and Font keep a managed copy in the base control and fall back to
 * it. The ICustomTypeDescriptor members return the properties found by reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration;
using DordaVio.Toolbox.Integration.Enumerations;
using DordaVio.Toolbox.Integration.Native;
using AxHost = System.Windows.Forms.AxHost;

namespace DordaVio.Toolbox.Displays.Integration
{	[ToolboxBitmap(typeof(ChannelDisplay), "Resources.Bitmaps.Dial.bmp")]
	[DordaVio.ConfigurationPage("Channels", typeof(ChannelSelect))]
	[ToolboxItem(true)]
	public sealed class Dial : TbxControlHost, ICustomTypeDescriptor
	{
		/// <summary>
		/// The helper is created here so that it already exists when AttachInterfaces passes it the
		/// COM object and when ChannelConfig returns it.
		/// </summary>
		public Dial() : base("7A188C93-301E-463E-8BF9-9625A6F88CB5")
		{
            m_channelConfigHelper = new ChannelConfig1D();
		}
        protected override void Dispose(bool disposing)
        {
            // Managed resources are released only on an explicit dispose. A finalizer pass skips
            // straight to base.Dispose.
            if(disposing) {
                // The helper is disposed first, and then the COM interface reference is dropped.
                // After this, every guarded property throws InvalidActiveXStateException.
                m_channelConfigHelper.Dispose();
                if(m_ocx != null) {
                    m_ocx = null;
                }
            }
            base.Dispose(disposing);
        }
        #region Designer Properties
		[Category("Configuration")]
        [Editor(typeof(ChannelSelectEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(ChannelsPropertyConverter))]
        [Browsable(true)]
        public override IList<QuantifiedName> DisplayedChannels
	    {
	        // The override exists only to attach the channel editor, converter and category
	        // attributes for the designer. The value itself still comes from the base class.
	        get { return base.DisplayedChannels; }
	    }

	    [Category("Appearance")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Appearance Appearance
		{
			get
			{
				// This guard repeats in every pass-through property. Without an attached COM
				// interface, either before AttachInterfaces succeeds or after Dispose, the get or
				// set throws rather than returning a default.
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("Appearance", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return m_ocx.Appearance;
			}
			set
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("Appearance", AxHost.ActiveXInvokeKind.PropertySet);
				}
				m_ocx.Appearance = value;
			}
		}

		[Category("Color")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		public Color BorderColor
		{
			get
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("BorderColor", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				// The COM side stores colors as OLE colors in uint form, with red in the low byte.
				// For example, Color.FromArgb(255, 0, 0) travels as 0x000000FF, and the conversion
				// runs in both directions.
				return AxHost.GetColorFromOleColor(m_ocx.BorderColor);
			}
			set
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("BorderColor", AxHost.ActiveXInvokeKind.PropertySet);
				}
				m_ocx.BorderColor = AxHost.GetOleColorFromColor(value);
			}
		}

		[Category("Appearance")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		public BorderStyle BorderStyle
		{
			get
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("BorderStyle", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return m_ocx.BorderStyle;
			}
			set
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("BorderStyle", AxHost.ActiveXInvokeKind.PropertySet);
				}
				m_ocx.BorderStyle = value;
			}
		}

        [Category("Appearance")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string Caption
		{
			get
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("Caption", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return m_ocx.Caption;
			}
			set
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("Caption", AxHost.ActiveXInvokeKind.PropertySet);
				}
				m_ocx.Caption = value;
			}
		}
        [Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("Behavior")]
		public bool TabStop
		{
			get
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("TabStop", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return m_ocx.TabStop;
			}
			set
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("TabStop", AxHost.ActiveXInvokeKind.PropertySet);
				}
				m_ocx.TabStop = value;
			}
		}
		[Category("Behavior")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override bool Enabled
		{
			get
			{
				// The live COM value is read only when the interface is attached and PropsValid()
				// agrees. Otherwise the value kept by the managed control is returned, so the
				// getter never throws.
				if (m_ocx != null && PropsValid())
				{
					return m_ocx.Enabled;
				}
				else
				{
					return base.Enabled;
				}
			}
			set
			{
				// The base value is set first so the managed copy stays current even with no COM
				// control. That copy is what the getter falls back to. The value is pushed to the
				// COM control only if one is attached.
				base.Enabled = value;
				if (m_ocx != null)
				{
					m_ocx.Enabled = value;
				}
			}
		}

		[Category("Color")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override Color BackColor
		{
			get
			{
				if (m_ocx != null && PropsValid())
				{
					return AxHost.GetColorFromOleColor(m_ocx.BackColor);
				}
				else
				{
					return base.BackColor;
				}
			}
			set
			{
				// The same managed-first pattern applies here: the base keeps the color, and the
				// COM side receives it as an OLE color.
				base.BackColor = value;
				if (m_ocx != null)
				{
					m_ocx.BackColor = AxHost.GetOleColorFromColor(value);
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("Color")]
		[Browsable(true)]
		public override Color ForeColor
		{
			get
			{
				if (m_ocx != null && PropsValid())
				{
                    uint oleColor = m_ocx.ForeColor;
					return AxHost.GetColorFromOleColor(oleColor);
				}
				else
				{
					return base.ForeColor;
				}
			}
			set
			{
				// The base ForeColor is updated before the conversion, so it holds the value even
				// when no COM control is attached.
				base.ForeColor = value;
				if (m_ocx != null)
				{
					m_ocx.ForeColor = AxHost.GetOleColorFromColor(value);
				}
			}
		}

		[Category("Color")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		public Color GridColor
		{
			get
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("GridColor", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				uint oleColor = m_ocx.GridColor;
				return AxHost.GetColorFromOleColor(oleColor);
			}
			set
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("GridColor", AxHost.ActiveXInvokeKind.PropertySet);
				}
				m_ocx.GridColor = AxHost.GetOleColorFromColor(value);
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("Font")]
		[Browsable(true)]
		public override Font Font
		{
			get
			{
				if (m_ocx != null && PropsValid())
				{
					// The COM control holds an IFont. It is converted to a System.Drawing.Font on
					// each read, so each read can return a different Font object.
					return AxHost.GetFontFromIFont(m_ocx.Font);
				}
				else
				{
					return base.Font;
				}
			}
			set
			{
				base.Font = value;
				if (m_ocx != null)
				{
					// The Font is converted to an IFont for the COM side only after the base keeps
					// its own copy.
					m_ocx.Font = AxHost.GetIFontFromFont(value);
				}
			}
		}

        [Category("Layout")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public LayoutOrderType DialLayout
		{
			get
			{
				if (m_ocx == null)
				{
					// The exception names the COM property "Layout" rather than DialLayout,
					// because the value maps to m_ocx.Layout.
					throw new AxHost.InvalidActiveXStateException("Layout", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return m_ocx.Layout;
			}
            set
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("Layout", AxHost.ActiveXInvokeKind.PropertySet);
				}
				m_ocx.Layout = value;
			}
		}

		[Category("Dial")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public double StartAngle
		{
			get
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("StartAngle", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				// No range check is made here, and no check that StartAngle and EndAngle are in
				// any order. Both angles go to the COM control exactly as given.
				return m_ocx.StartAngle;
			}
			set
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("StartAngle", AxHost.ActiveXInvokeKind.PropertySet);
				}
                m_ocx.StartAngle = value;
			}
		}
		
		[Category("Dial")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public double EndAngle
		{
			get
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("EndAngle", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return m_ocx.EndAngle;
			}
			set
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("EndAngle", AxHost.ActiveXInvokeKind.PropertySet);
				}
				// The end angle is forwarded unchanged. Any limiting or wrapping of the angle is
				// left to the COM control.
				m_ocx.EndAngle = value;
			}
		}

		[Category("Layout")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowChannelValues
		{
			get
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("ShowChannelValues", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return m_ocx.ShowChannelValues;
			}
			set
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("ShowChannelValues", AxHost.ActiveXInvokeKind.PropertySet);
				}
				// Like the other display toggles, this bool is stored only in the COM control. It
				// has no managed copy, so it cannot be read or written until attachment.
				m_ocx.ShowChannelValues = value;
			}
		}

        [Category("Layout")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool AutoSizeChannelValues
		{
			get
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("AutoSizeChannelValues", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return m_ocx.AutoSizeChannelValues;
			}
			set
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("AutoSizeChannelValues", AxHost.ActiveXInvokeKind.PropertySet);
				}
				m_ocx.AutoSizeChannelValues = value;
			}
		}
        [Category("Alarms")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool DisplayChannelAlarms
		{
			get
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("DisplayChannelAlarms", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return m_ocx.DisplayChannelAlarms;
			}
			set
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("DisplayChannelAlarms", AxHost.ActiveXInvokeKind.PropertySet);
				}
                // The alarm display flags follow the same pass-through rule: they throw when m_ocx
                // is null.
                m_ocx.DisplayChannelAlarms = value;
			}
		}
        [Category("Alarms")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool DisplayAlarmConditions
		{
			get
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("DisplayAlarmConditions", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return m_ocx.DisplayAlarmConditions;
			}
			set
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("DisplayAlarmConditions", AxHost.ActiveXInvokeKind.PropertySet);
				}
				m_ocx.DisplayAlarmConditions = value;
			}
		}

		[Category("Layout")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowTicks
		{
			get
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("ShowTicks", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return m_ocx.ShowTicks;
			}
			set
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("ShowTicks", AxHost.ActiveXInvokeKind.PropertySet);
				}
				m_ocx.ShowTicks = value;
			}
		}

        [Category("Layout")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowTickLabels
		{
			get
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("ShowTickLabels", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return m_ocx.ShowTickLabels;
			}
			set
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("ShowTickLabels", AxHost.ActiveXInvokeKind.PropertySet);
				}
				m_ocx.ShowTickLabels = value;
			}
		}
		[Category("Layout")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool ShowChannelNames
		{
			get
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("ShowChannelNames", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return m_ocx.ShowChannelNames;
			}
			set
			{
				if (m_ocx == null)
				{
					throw new AxHost.InvalidActiveXStateException("ShowChannelNames", AxHost.ActiveXInvokeKind.PropertySet);
				}
				m_ocx.ShowChannelNames = value;
			}
		}
        #endregion
        #region Channels
        /// <summary>
        /// The helper is created in the constructor, linked to the COM object in AttachInterfaces,
        /// and disposed in Dispose.
        /// </summary>
        private ChannelConfig1D m_channelConfigHelper;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Channels")]
        public ChannelConfig1D ChannelConfig
        {
            get 
            {
                // The getter returns the same helper instance on every call. Channel changes made
                // through it affect this control's COM object once AttachInterfaces has linked
                // them.
                if (m_channelConfigHelper == null)
                {
                    throw new AxHost.InvalidActiveXStateException("ChannelConfiguration", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return m_channelConfigHelper;
            }
        }

        #endregion
        /// <summary>
        /// This field is set only by AttachInterfaces and cleared by Dispose. Every property guard
        /// tests it for null.
        /// </summary>
        private ITbxDialCtl2 m_ocx;

        #region Overrides
		/// <summary>
		/// The steps run in a fixed order. The dial interface is cast first, then the channel
		/// helper is initialised with the same object, and only after both succeed is the base
		/// attachment run.
		/// </summary>
		protected override void AttachInterfaces()
		{
			try
			{
			    // If the COM object lacks the dial interface, the cast throws. The catch below
			    // then leaves m_ocx null, and the helper and base attachment are skipped.
			    m_ocx = (ITbxDialCtl2) GetOcx();
                // This cast is made on the same COM object. If it fails, m_ocx is already assigned
                // but base.AttachInterfaces is not called.
                m_channelConfigHelper.Initialise((ITbx1DChannelConfig2)m_ocx);
				base.AttachInterfaces();
			}
			catch (InvalidCastException)
			{
			}
		}
		#endregion
        
        #region ICustomTypeDescriptor Members

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            // Passing true makes TypeDescriptor ignore this ICustomTypeDescriptor implementation.
            // That stops the lookup from calling back into this method, and the properties come
            // from reflection with their attributes.
            return TypeDescriptor.GetProperties(this, true);
        }


        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // Only properties whose attributes match the given filter are returned, such as
            // Browsable(true) when the property grid asks. The true argument again prevents
            // recursion into this descriptor.
            return TypeDescriptor.GetProperties(this, attributes, true);
        }

        #endregion
    }
}
