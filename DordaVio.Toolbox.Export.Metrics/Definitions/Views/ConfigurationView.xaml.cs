using System.Windows.Controls;

namespace DordaVio.Toolbox.Export.Metrics.Definitions.Views
{
    /// <summary>
    /// Metric configuration view.
    /// </summary>
    /// <seealso cref="UserControl" />
    public partial class ConfigurationView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationView"/> class.
        /// </summary>
        public ConfigurationView()
        {
            // Has no logic of its own; all content comes from the XAML.
            InitializeComponent();
        }
    }
}
