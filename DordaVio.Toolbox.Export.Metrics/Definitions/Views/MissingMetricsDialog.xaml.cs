/*
 * Modal dialog that records the user's choice about missing metrics in Result. Each button handler
 * sets DialogResult, stores its choice and closes the window; closing the window any other way
 * leaves Result at Cancel.
 */
using System.Windows;
using DordaVio.Toolbox.Export.Metrics.Definitions.ViewModels;

namespace DordaVio.Toolbox.Export.Metrics.Definitions.Views
{
    /// <summary>
    /// Interaction logic for MissingMetricsDialog.xaml
    /// </summary>
    public partial class MissingMetricsDialog
    {
        /// <summary>
        /// Remains Cancel unless one of the three button handlers runs.
        /// </summary>
        public MissingMetricsUserChoice Result { get; private set; } = MissingMetricsUserChoice.Cancel;

        public MissingMetricsDialog()
        {
            InitializeComponent();
        }

        private void ButtonIgnoreOnce_Click(object sender, RoutedEventArgs e)
        {
            // The caller reads Result after the dialog closes to learn which action to take.
            DialogResult = true;
            Result = MissingMetricsUserChoice.IgnoreOnce;
            Close();
        }

        private void ButtonIgnoreAlways_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Result = MissingMetricsUserChoice.IgnoreAlways;
            Close();
        }

        private void ButtonDisable_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Result = MissingMetricsUserChoice.Disable;
            Close();
        }
    }
}
