/*
 * Abstract configuration control that fronts a single MetricDisplay: most of its properties and
 * both name events pass straight through to that display. A subclass must call SetControl once
 * before any of them are used. SetControl also subscribes to the display, so the display's
 * PropertyChanged and ControlDirty events are raised again from this control as property changes.
 * The control accepts metric names dragged in under the Tbx_DragMetrics format and adds each one
 * not already in the display's list. When painted into a metafile, it asks the display to print
 * its client area into the same device context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization;

using DordaVio.DataAnalysis;
using DordaVio.Forms;

namespace DordaVio.Toolbox.Displays
{
    public abstract class MetricConfiguration : UserControl, INotifyPropertyChanged, IMetricSingleConfiguration, IMetricOrderingProperties, IDisplayDropTarget, ISerializable
    {
        /// <summary>
        /// Win32 WM_PRINTCLIENT flags: draw the client area, erase the background and draw owned
        /// windows.
        /// </summary>
        private const int PRF_CLIENT = 0x00000004;
        private const int PRF_ERASEBKGND = 0x00000008;
        private const int PRF_OWNED = 0x00000020;
        private MetricDisplay m_display;
        private DragDropEffects m_dragEffect;

        protected MetricConfiguration() : base()
        {
            IsDisplayVisible = true;
        }

        /// <summary>
        /// Reads nothing from info, so a deserialized instance starts with the same defaults as a
        /// new one.
        /// </summary>
        protected MetricConfiguration(SerializationInfo info, StreamingContext context) : this() { }

        protected override void OnPaint(PaintEventArgs e)
        {
            IntPtr hdc = e.Graphics.GetHdc();

            // The display is asked to render into this device context only for metafile targets.
            // This relies on SetControl having already set m_display.
            if (APIHelper.IsMetafileDrawingObject(hdc))
            {
                IntPtr handle = m_display.Handle;

                APIsUser32.SendMessage(handle, APIsEnums.WindowMessages.WM_PRINTCLIENT, hdc, PRF_CLIENT | PRF_ERASEBKGND | PRF_OWNED);
            }

            // The HDC is released before base.OnPaint so the Graphics object can be drawn with
            // again.
            e.Graphics.ReleaseHdc(hdc);

            base.OnPaint(e);
        }

        /// <summary>
        /// Can be called only once: a second call throws InvalidOperationException, and a control
        /// that is not a MetricDisplay throws ArgumentException.
        /// </summary>
        protected void SetControl(UserControl display)
        {
            if (m_display != null)
            {
                throw new InvalidOperationException();
            }
            else
            {
                m_display = display as MetricDisplay;

                if (m_display == null)
                {
                    throw new ArgumentException("display");
                }
                else
                {
                    m_display.PropertyChanged += this.OnSelectedNamesChanged;
                    m_display.ControlDirty += OnControlDirty;
                }
            }
        }

        private void OnSelectedNamesChanged(object sender, PropertyChangedEventArgs e)
        {
            this.NotifyPropertyChanged("Names");
        }

        private void OnControlDirty(object sender, EventArgs e)
        {
            // An empty property name tells listeners that every property may have changed.
            this.NotifyPropertyChanged(string.Empty); // Strange but signals a complete refresh
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// These members forward to m_display and need SetControl to have run first.
        /// </summary>
        public int Limit { get { return this.m_display.Limit; } }
        public IList<QuantifiedName> Names { get { return this.m_display.Names; } }
        public QuantifiedName Active { get { return this.m_display.Active; } }
        public bool IsDisplayed(QuantifiedName key) { return this.m_display.IsDisplayed(key); }

        public event EventHandler NamesChanged
        {
            add { this.m_display.NamesChanged += value; }
            remove { this.m_display.NamesChanged -= value; }
        }

        public event EventHandler ActiveNameChanged
        {
            add { this.m_display.ActiveNameChanged += value; }
            remove { this.m_display.ActiveNameChanged -= value; }
        }

        void IDisplayDropTarget.DragEnter(DragEventArgs e)
        {
            // The effect chosen on entry is reused for every DragOver until DragLeave resets it to
            // None.
            m_dragEffect = (e.Data.GetDataPresent("Tbx_DragMetrics") ? DragDropEffects.Copy : DragDropEffects.None);
            e.Effect = m_dragEffect;
        }

        void IDisplayDropTarget.DragOver(DragEventArgs e)
        {
            e.Effect = m_dragEffect;
        }

        void IDisplayDropTarget.DragLeave()
        {
            m_dragEffect = DragDropEffects.None;
        }

        void IDisplayDropTarget.Drop(DragEventArgs e)
        {
            // Adds each dropped name not already present, so dropping the same metric twice leaves
            // one entry.
            Stream stream = e.Data.GetData("Tbx_DragMetrics") as Stream;
            foreach (string item in ControlDragDrop.GetNames(stream))
            {
                QuantifiedName quantifiedName = new QuantifiedName(item);
                if (!Names.Contains(quantifiedName))
                {
                    Names.Add(quantifiedName);
                }
            }
        }

        public IOrdering<QuantifiedName> MetricOrdering
        {
            get
            {
                return m_display.MetricOrdering;
            }
        }

        public bool IsDisplayVisible { get; set; }

        public LayoutMode LayoutMode
        {
            get { return m_display.LayoutMode; }
            set { m_display.LayoutMode = value; }
        }

        public Color GridColor
        {
            get { return m_display.GridColor; }
            set { m_display.GridColor = value; }
        }

        public bool ShowGrid
        {
            get { return m_display.ShowGrid; }
            set { m_display.ShowGrid = value; }
        }

        public bool ShowMinimum
        {
            get { return m_display.ShowMinimum; }
            set { m_display.ShowMinimum = value; }
        }

        public bool ShowMean
        {
            get { return m_display.ShowMean; }
            set { m_display.ShowMean = value; }
        }

        public bool ShowMaximum
        {
            get { return m_display.ShowMaximum; }
            set { m_display.ShowMaximum = value; }
        }

        public bool ShowAverage
        {
            get { return m_display.ShowAverage; }
            set { m_display.ShowAverage = value; }
        }

        public bool ShowTotal
        {
            get { return m_display.ShowTotal; }
            set { m_display.ShowTotal = value; }
        }

        /// <summary>
        /// Stores no values and only rejects a null info.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentException("info");
        }
    }
}
