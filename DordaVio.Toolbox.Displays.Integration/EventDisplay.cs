/*
 * Hosts a native event-list control inside a Windows Forms control and exposes its settings as
 * designer properties. Most of these pass straight to the native interface in m_ocx, which
 * AttachInterfaces casts from the hosted object. DisplayedEvents is edited through
 * EventSelectEditor and shown as text by EventsPropertyConverter, both named in its attributes.
 * Assigning Source makes the control find the source's current data selection inside the source's
 * task and pass that position to the selection helper. It repeats this lookup each time the source
 * raises DataSelectionChanged. Until the native interface is attached, property reads either throw
 * or fall back to the base control's values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration;
using DordaVio.Toolbox.Integration.Enumerations;
using DordaVio.Toolbox.Integration.Native;
using Appearance = DordaVio.Toolbox.Integration.Enumerations.Appearance;
using BorderStyle = DordaVio.Toolbox.Integration.Enumerations.BorderStyle;

namespace DordaVio.Toolbox.Displays.Integration
{
    /// <summary>
    /// Registered as a toolbox item and linked to EventSelect as its "Events" configuration page.
    /// ICustomTypeDescriptor is implemented only to return the plain reflected property set.
    /// </summary>
    [ToolboxBitmap(typeof(EventDisplay), "Resources.Bitmaps.EventDisplay.bmp")]
    [ToolboxItem(true)]
    [DordaVio.ConfigurationPage("Events", typeof(EventSelect))]
    public sealed class EventDisplay : TbxControlHost, ICustomTypeDescriptor
    {
        /// <summary>
        /// Null until AttachInterfaces succeeds and again after Dispose. While it is null, the
        /// pass-through properties throw and the overridden base properties fall back to the base
        /// control.
        /// </summary>
        private ITbxEventDisplayCtl2 m_ocx;
        /// <summary>
        /// Created in the constructor but bound to the native events-configuration interface only
        /// in AttachInterfaces, so it has no native target before then.
        /// </summary>
        private readonly EventConfig m_eventConfigHelper;
        /// <summary>
        /// Gets the same native object as its target in AttachInterfaces and receives the
        /// data-selection index worked out in ConnectToSource.
        /// </summary>
        private readonly SingleDataSelectionControlHelper m_singleDataSelectionControlHelper;
        /// <summary>
        /// Kept next to base.Source so the change handler is removed from the same object it was
        /// added to.
        /// </summary>
        private ISingleDataSelectionSource m_source;

        public EventDisplay() : base("1ac3cb96-a9c4-49b8-84ed-de1079045408")
        {
            m_eventConfigHelper = new EventConfig();
            // The lambda runs each time the helper calls it, so it reads whatever Source holds at
            // that moment. Source is still null during construction.
            m_singleDataSelectionControlHelper = new SingleDataSelectionControlHelper(() => Source.Task);
        }

        protected override void Dispose(bool disposing)
        {
            // The handler is removed only on an explicit dispose. The two helpers below are
            // disposed whether or not disposing is true.
            if (disposing && m_source != null)
            {
                m_source.DataSelectionChanged -= m_source_DataSelectionChanged;
            }
            m_eventConfigHelper.Dispose();
            m_singleDataSelectionControlHelper.Dispose();

            if (m_ocx != null)
            {
                // Clearing the reference sends later property access down the null paths, which
                // throw or return base values.
                m_ocx = null;
            }

            base.Dispose(disposing);
        }

        #region Design

        /// <summary>
        /// The editor opens the modal event-selection dialog, and the converter renders the list as
        /// one comma-separated line in the grid. There is no setter, so grid edits come back only
        /// as the editor's return value.
        /// </summary>
        [Editor(typeof(EventSelectEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(EventsPropertyConverter))]
        [Browsable(true)]
        [Category("Configuration")]
        public override IList<string> DisplayedEvents
        {
            get { return base.DisplayedEvents; }
        }

        public ISingleDataSelectionSource Source
        {
            get { return m_source; }
            set
            {
                // Removing the handler from the old source first means that assigning the same
                // source twice unsubscribes and resubscribes it. The handler is therefore never
                // registered twice.
                if (m_source != null)
                {
                    m_source.DataSelectionChanged -= m_source_DataSelectionChanged;
                }

                m_source = value;
                base.Source = value;

                if (m_source != null)
                {
                    // The lookup runs before subscribing so the helper gets the current selection
                    // at once, not only after the first change.
                    ConnectToSource();
                    m_source.DataSelectionChanged += m_source_DataSelectionChanged;
                }
            }
        }

        private void m_source_DataSelectionChanged(object sender, EventArgs e)
        {
            // Every change repeats the full lookup, because the selection's position in the task
            // may also have changed.
            ConnectToSource();
        }

        /// <summary>
        /// Searches the source's Task.DataSelections for the source's current DataSelection and
        /// passes its position to the helper. For example, with selections [a, b, c] and current
        /// selection b, the loop stops at 1 and sets DataSelectionIndex to 1. If Task is null or no
        /// entry matches, the helper keeps its previous index.
        /// </summary>
        private void ConnectToSource()
        {
            int ds_index = -1;

            DataSelection ds = m_source.DataSelection;
            Task t = m_source.Task;

            if (t != null)
            {
                bool found = false;
                int num_ds = t.DataSelections.Count;
                ds_index = 0;
                while (ds_index < num_ds)
                {
                    // Casting both sides to object forces a reference comparison. Only the same
                    // instance matches, even if the type overloads equality.
                    if ((object)ds == (object)t.DataSelections[ds_index])
                    {
                        found = true;
                        break;
                    }

                    ds_index++;
                }

                // The flag tells a match apart from the loop running off the end, where ds_index
                // ends up equal to num_ds.
                if (found)
                {
                    m_singleDataSelectionControlHelper.DataSelectionIndex = ds_index;
                }
            }
        }

        [Category("Appearance")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Appearance Appearance
        {
            get
            {
                // Like the other pass-through properties, this holds no cached value, so reading
                // it before the native control attaches throws.
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("Appearance", ActiveXInvokeKind.PropertyGet);
                }

                return m_ocx.Appearance;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("Appearance", ActiveXInvokeKind.PropertyGet);
                }

                m_ocx.Appearance = value;
            }
        }

        [Category("Appearance")]
        [Browsable(true)]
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
                    throw new InvalidActiveXStateException("BorderStyle", ActiveXInvokeKind.PropertyGet);
                }

                m_ocx.BorderStyle = value;
            }
        }

        [Category("Color")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color BorderColor
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("BorderColor", ActiveXInvokeKind.PropertyGet);
                }
                // The native side stores OLE colour values, so the inherited helpers convert in
                // both directions.
                return GetColorFromOleColor(m_ocx.BorderColor);
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("BorderColor", ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.BorderColor = GetOleColorFromColor(value);
            }
        }

        [Category("Behavior")]
        [Browsable(true)]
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
                    throw new InvalidActiveXStateException("TabStop", ActiveXInvokeKind.PropertyGet);
                }

                m_ocx.TabStop = value;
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
                    throw new InvalidActiveXStateException("Caption", ActiveXInvokeKind.PropertyGet);
                }

                return m_ocx.Caption;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("Caption", ActiveXInvokeKind.PropertyGet);
                }

                m_ocx.Caption = value;
            }
        }

        [Category("Behavior")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool Enabled
        {
            get
            {
                // The native value is read only when the control is attached and PropsValid
                // reports true. Otherwise the base control's value is returned.
                if (m_ocx != null && PropsValid())
                {
                    return m_ocx.Enabled;
                }

                return base.Enabled;
            }
            set
            {
                // The base control is written first, so the value is still kept when the native
                // control is not yet attached.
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
                    return GetColorFromOleColor(m_ocx.BackColor);
                }

                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
                if (m_ocx != null)
                {
                    m_ocx.BackColor = GetOleColorFromColor(value);
                }
            }
        }

        [Category("Color")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Color ForeColor
        {
            get
            {
                if (m_ocx != null && PropsValid())
                {
                    return GetColorFromOleColor(m_ocx.ForeColor);
                }

                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
                if (m_ocx != null)
                {
                    m_ocx.ForeColor = GetOleColorFromColor(value);
                }
            }
        }

        [Category("Font")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Font Font
        {
            get
            {
                if (m_ocx != null && PropsValid())
                {
                    // The native font comes back as an IFont and is converted to a managed Font.
                    // The setter below converts in the other direction.
                    return GetFontFromIFont(m_ocx.Font);
                }

                return base.Font;
            }
            set
            {
                base.Font = value;
                if (m_ocx != null)
                {
                    m_ocx.Font = GetIFontFromFont(value);
                }
            }
        }

        [Category("Color")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color GridColor
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("GridColor", ActiveXInvokeKind.PropertyGet);
                }
                return GetColorFromOleColor(m_ocx.GridColor);
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("GridColor", ActiveXInvokeKind.PropertyGet);
                }
                m_ocx.GridColor = GetOleColorFromColor(value);
            }
        }

        [Category("Layout")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowGrid
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowGrid", ActiveXInvokeKind.PropertyGet);
                }

                return m_ocx.ShowGrid;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowGrid", ActiveXInvokeKind.PropertyGet);
                }

                m_ocx.ShowGrid = value;
            }
        }

        [Category("Layout")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowHeader
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowHeader", ActiveXInvokeKind.PropertyGet);
                }

                return m_ocx.ShowHeader;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowHeader", ActiveXInvokeKind.PropertyGet);
                }

                m_ocx.ShowHeader = value;
            }
        }

        [Category("Columns")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowTime
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowTime", ActiveXInvokeKind.PropertyGet);
                }

                return m_ocx.ShowTime;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowTime", ActiveXInvokeKind.PropertyGet);
                }

                m_ocx.ShowTime = value;
            }
        }

        [Category("Columns")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowSource
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowSource", ActiveXInvokeKind.PropertyGet);
                }

                return m_ocx.ShowSource;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowSource", ActiveXInvokeKind.PropertyGet);
                }

                m_ocx.ShowSource = value;
            }
        }

        [Category("Columns")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowCategory
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowCategory", ActiveXInvokeKind.PropertyGet);
                }

                return m_ocx.ShowCategory;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowCategory", ActiveXInvokeKind.PropertyGet);
                }

                m_ocx.ShowCategory = value;
            }
        }

        [Category("Columns")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowMessage
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowMessage", ActiveXInvokeKind.PropertyGet);
                }

                return m_ocx.ShowMessage;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("ShowMessage", ActiveXInvokeKind.PropertyGet);
                }

                m_ocx.ShowMessage = value;
            }
        }

        /// <summary>
        /// Hidden from the property grid, but it can still be read and written in code once the
        /// native control is attached.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public EventPlacement EventsOrder
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("EventsOrder", ActiveXInvokeKind.PropertyGet);
                }

                return m_ocx.EventsOrder;
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("EventsOrder", ActiveXInvokeKind.PropertyGet);
                }

                m_ocx.EventsOrder = value;
            }
        }

        [Category("Font")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Font HeaderFont
        {
            get
            {
                // Unlike Font, there is no base fallback here, so the getter also throws when
                // PropsValid is false.
                if (m_ocx == null || !PropsValid())
                {
                    throw new InvalidActiveXStateException("HeaderFont", ActiveXInvokeKind.PropertyGet);
                }

                return GetFontFromIFont(m_ocx.HeaderFont);
            }
            set
            {
                if (m_ocx == null)
                {
                    throw new InvalidActiveXStateException("HeaderFont", ActiveXInvokeKind.PropertyGet);
                }

                m_ocx.HeaderFont = GetIFontFromFont(value);
            }
        }

        [Browsable(false)]
        public EventConfig EventConfig
        {
            get
            {
                // Returns the helper created in the constructor. It is only connected to the
                // native configuration interface after AttachInterfaces.
                if (m_eventConfigHelper == null)
                {
                    throw new InvalidActiveXStateException("EventConfig", ActiveXInvokeKind.PropertyGet);
                }
                return m_eventConfigHelper;
            }
        }

        #endregion

        protected override void AttachInterfaces()
        {
            // The one native object is cast to three interfaces in turn, and base.AttachInterfaces
            // runs only if all of them succeed. The exception is caught here. If the first cast
            // fails, m_ocx keeps its previous value. If a later step fails, m_ocx is set but the
            // remaining steps are skipped.
            try
            {
                m_ocx = (ITbxEventDisplayCtl2)GetOcx();
                m_eventConfigHelper.Initialise((ITbxEventsConfig)m_ocx);
                m_singleDataSelectionControlHelper.Initialise((ITbxSingleDataSelectionControl)m_ocx);
                base.AttachInterfaces();
            }
            catch (Exception)
            {
            }
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            // Passing true for noCustomTypeDesc makes TypeDescriptor use reflection rather than
            // call back into this interface, which would otherwise recurse.
            return TypeDescriptor.GetProperties(this, true);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            return TypeDescriptor.GetProperties(this, attributes, true);
        }
    }
}
