using System.Windows;
using Qualefen.SoftwareLicensing.Configuration.ViewModels;

namespace Qualefen.SoftwareLicensing.Configuration.Views
{
    /// <summary>
    /// Shows that a licence update check runs; it can be closed once the check is done.
    /// </summary>
    public partial class LicenseUpdateDialog : Window
    {
        internal LicenseUpdateDialog(LicenseUpdateDialogViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
