using System.Windows;

namespace Qualefen.UI.ApplicationUpdates
{
    /// <summary>
    /// Warns before beta versions are offered; its result is true when the user accepts.
    /// </summary>
    public partial class AllowBetaVersionsWarningDialog : Window
    {
        public AllowBetaVersionsWarningDialog()
        {
            InitializeComponent();
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
