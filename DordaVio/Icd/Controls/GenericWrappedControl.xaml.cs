/*
 * A user control that loads the design-time theme, builds its XAML and carries a Description
 * string under the Data category. It fills the dashboard control contract by reporting no channel
 * consumers unless a subclass overrides that. Its dispose methods hold no resources of their own.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Interaction logic for GenericWrappedControl.xaml
    /// </summary>
    public partial class GenericWrappedControl : UserControl, IDashControl
    {
        #region Static fields

        /// <summary>Identifies the <see cref="Description" /> dependency property.</summary>
        public static DependencyProperty DescriptionProperty = DependencyProperty.Register(
            "Description",
            typeof(string),
            typeof(GenericWrappedControl),
            new PropertyMetadata(string.Empty, OnDescriptionPropertyChanged));

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericWrappedControl" /> class.
        /// </summary>
        public GenericWrappedControl()
        {
            // The theme dictionary is merged before InitializeComponent builds the XAML, so
            // resources the XAML looks up are already present in design mode.
            ResourceLoader.Load();

            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets ToolsetLabel::Toolset::BinaryMap::Description::Caption.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        [System.ComponentModel.Category(Categories.Data)]
        [System.ComponentModel.Description("Describes the control usage")]
        public string Description
        {
            get
            {
                return (string)GetValue(DescriptionProperty);
            }
            set
            {
                SetValue(DescriptionProperty, value);
            }
        }

        #endregion

        #region IDashControl Members

        /// <summary>
        /// Gets the channel consumers.
        /// </summary>
        /// <value>
        /// The channel consumers.
        /// </value>
        public virtual System.Collections.Generic.IEnumerable<IChannelConsumer> ChannelConsumers
        {
            get
            {
                // Returns an empty sequence rather than null, so callers can enumerate it without
                // a check; subclasses override it to add their own consumers.
                return Enumerable.Empty<IChannelConsumer>();
            }
        }
        #endregion

        #region Dependency properties

        #region Description

        /// <summary>
        /// Dependency property callbacks are static, so this casts the sender back to the owning
        /// instance and forwards the change arguments.
        /// </summary>
        private static void OnDescriptionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((GenericWrappedControl)obj).OnDescriptionPropertyChanged(args);
        }

        private void OnDescriptionPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
        }

        #endregion

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime not to run a finalizer for this instance once it has been disposed
            // explicitly.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
