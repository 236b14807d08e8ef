using System.Windows;

namespace Qualefen.UI.ApplicationUpdates
{
    /// <summary>
    /// Shows the progress of an update that blocks the application until it is downloaded.
    /// </summary>
    public partial class BlockingDownloadDialog : Window
    {
        public BlockingDownloadDialog()
        {
            InitializeComponent();
        }
    }
}
