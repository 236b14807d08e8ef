using System.Windows;
using Qualefen.SoftwareLicensing.Configuration.ViewModels;

namespace Qualefen.SoftwareLicensing.Configuration.Views
{
    /// <summary>
    /// Edits a new licence server; OK is accepted only for a valid server.
    /// </summary>
    public partial class AddServerDialog : Window
    {
        private readonly NetworkServerViewModel m_viewModel;

        internal AddServerDialog(NetworkServerViewModel viewModel)
        {
            InitializeComponent();
            m_viewModel = viewModel;
            DataContext = viewModel;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Moves focus so the server text is written back and validated before it is checked.
            ((UIElement)sender).Focus();
            if (m_viewModel.ServerValid)
            {
                DialogResult = true;
            }
        }
    }
}
