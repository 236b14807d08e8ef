/*
 * Shows several channels from several data selections as a grid, keeping a
 * ChannelDisplayProperties list with the name and database colour of each channel in ChannelNames.
 * The list is rebuilt from scratch when the source, task, data selections, channel names or
 * property factory change, or when the factory raises PropertyChanged, and every rebuild marks
 * column widths dirty. A factory Changed event updates only the colour of the matching entry.
 * ShowChannelName changes and ResizeColumn affect only column widths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays.Colour.ViewModels;

namespace DordaVio.Toolbox.Displays.Colour.Controls
{
    /// <summary>
    /// Colour display control to show values of multiple channels from multiple data selections as a grid
    /// <para>Horizontal grid layout of data selections along the top and channels on the left</para>
    /// </summary>
    public class ColourDisplayHorizontalGridControl : ColourDisplayGridControlBase
    {
        /// <summary>
        /// Display name of the standard database display colour property, used as the key for
        /// GetPropertyValue.
        /// </summary>
        private static readonly string s_colour;

        /// <summary>
        /// Starts as an empty list, so bindings see no rows until the first refresh.
        /// </summary>
        private IEnumerable<ChannelDisplayPropertiesViewModel> m_channelDisplayProperties = new List<ChannelDisplayPropertiesViewModel>();

        static ColourDisplayHorizontalGridControl()
        {
            // The change callback only invalidates column widths.
            ShowChannelNameProperty = DependencyProperty.Register("ShowChannelName", typeof(bool), typeof(ColourDisplayHorizontalGridControl), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnShowChannelNameChanged)));
            
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColourDisplayHorizontalGridControl), new FrameworkPropertyMetadata(typeof(ColourDisplayHorizontalGridControl)));

            s_colour = DordaVio.DataAnalysis.ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.DatabaseDisplayColour);
        }

        /// <summary>
        /// Constructs an instance of the ColourDisplayHorizontalGridControl class.
        /// </summary>
        public ColourDisplayHorizontalGridControl()
            : base()
        {
        }

        /// <summary>
        /// Called when <see cref="ColourDisplayGridControlBase.Source" /> changes.
        /// </summary>
        protected override void OnSourceChanged(ITaskSource oldValue, ITaskSource newValue)
        {
            // The base handling runs first, then the list is rebuilt against whatever Task is
            // current afterwards.
            base.OnSourceChanged(oldValue, newValue);
            RefreshChannelDisplayProperties();
        }

        /// <summary>
        /// Called when the channel names change
        /// </summary>
        protected override void OnChannelNamesChanged()
        {
            RefreshChannelDisplayProperties();
        }

        /// <summary>
        /// Called when <see cref="ColourDisplayGridControlBase.ChannelPropertyFactory" /> changes
        /// </summary>
        protected override void OnChannelPropertyFactoryChanged(ChannelPropertyFactory oldValue, ChannelPropertyFactory newValue)
        {
            // The two factory subscriptions move from the old factory to the new one before the
            // list is rebuilt from the new factory.
            if(oldValue != null)
            {
                oldValue.Changed -= this.ChannelPropertyFactory_PropertySetChanged;
                oldValue.PropertyChanged -= this.ChannelPropertyFactory_PropertyChanged;
            }

            if(newValue != null)
            {
                newValue.Changed += this.ChannelPropertyFactory_PropertySetChanged;
                newValue.PropertyChanged += this.ChannelPropertyFactory_PropertyChanged;
            }

            RefreshChannelDisplayProperties();
        }

        /// <summary>
        /// The list of view models of the display properties for the channel
        /// </summary>
        public IEnumerable<ChannelDisplayPropertiesViewModel> ChannelDisplayProperties
        {
            get { return m_channelDisplayProperties; }

            private set
            {
                // The comparison is by reference, and each refresh builds a new list, so every
                // refresh raises the notification.
                if(m_channelDisplayProperties != value)
                {
                    m_channelDisplayProperties = value;
                    OnPropertyChanged("ChannelDisplayProperties");
                }
            }
        }

        /// <summary>
        /// Identifies <see cref="ShowChannelName"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowChannelNameProperty;
        /// <summary>
        /// When true, shows the channel names on the left side of the column.
        /// </summary>
        public bool ShowChannelName
        {
            get { return (bool)GetValue(ShowChannelNameProperty); }
            set { SetValue(ShowChannelNameProperty, value); }
        }
        private static void OnShowChannelNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ColourDisplayHorizontalGridControl).OnShowChannelNameChanged();
        }
        private void OnShowChannelNameChanged()
        {
            // Only the widths are invalidated here; the channel list is not rebuilt.
            SetColumnWidthDirty();
        }

        /// <summary>
        /// Called when <see cref="ColourDisplayGridControlBase.Source"/> raises a <see cref="ITaskSource.TaskChanged"/> event
        /// </summary>
        protected override void Source_TaskChanged(object sender, EventArgs e)
        {
            base.Source_TaskChanged(sender, e);
            RefreshChannelDisplayProperties();
        }

        /// <summary>
        /// Called when the data selections change
        /// </summary>
        protected override void m_task_DataSelectionsChanged(object sender, EventArgs e)
        {
            // The base method is not called; a data selection change only rebuilds the channel
            // list.
            RefreshChannelDisplayProperties();
        }

        private void ChannelPropertyFactory_PropertySetChanged(object sender, PropertyFactoryItemChangedEventArgs<QuantifiedName> e)
        {
            if(ChannelPropertyFactory != null && ChannelNames != null)
            {
                // Entries are matched by Name alone, so if two channels share a Name, only the
                // first entry is updated.
                var channel = ChannelDisplayProperties.FirstOrDefault((c) => { return c.Name.Equals(e.Key.Name); });
                
                if(channel != null)
                {
                    // The property value is unboxed to System.Drawing.Color, so any other stored
                    // type throws InvalidCastException. The width refresh follows because the
                    // colour change may affect layout.
                    channel.ChannelDatabaseColour = ColourDisplayGridControlBase.ColorToBrush(((System.Drawing.Color)ChannelPropertyFactory[e.Key].GetPropertyValue(s_colour)));

                    SetColumnWidthDirty();
                }
            }
        }

        private void ChannelPropertyFactory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshChannelDisplayProperties();
        }

        private void RefreshChannelDisplayProperties()
        {
            List<ChannelDisplayPropertiesViewModel> channelDisplayProperties = new List<ChannelDisplayPropertiesViewModel>();

            // If the task, factory or channel names are missing, an empty list is published
            // instead.
            if(Task != null && ChannelPropertyFactory != null && ChannelNames != null)
            {
                foreach(QuantifiedName channelName in ChannelNames)
                {
                    channelDisplayProperties.Add(new ChannelDisplayPropertiesViewModel()
                    {
                        Name = channelName.Name,
                        ChannelDatabaseColour = ColorToBrush(((System.Drawing.Color)ChannelPropertyFactory[channelName].GetPropertyValue(s_colour)))
                    });
                }
            }

            // The new list replaces the old one whole, and the widths are recomputed for it.
            ChannelDisplayProperties = channelDisplayProperties;
            SetColumnWidthDirty();
        }

        /// <summary>
        /// Called when a column is being resized
        /// </summary>
        protected override void ResizeColumn(System.Windows.Controls.GridViewColumn column)
        {
            if(column != null)
            {
                // In WPF a GridViewColumn width of NaN means auto-size, and setting NaN when it is
                // already NaN changes nothing. Setting a width of 1 first forces a real change, so
                // the width is measured again; for example, NaN goes to 1 and then back to NaN.
                if(Double.IsNaN(column.Width))
                {
                    column.Width = 1;
                }

                column.Width = Double.NaN;
            }
        }
    }
}
