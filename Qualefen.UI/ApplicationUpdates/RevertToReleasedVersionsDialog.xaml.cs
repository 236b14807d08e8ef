using System.Windows;

namespace Qualefen.UI.ApplicationUpdates
{
    /// <summary>
    /// Tells the user that beta versions are no longer offered.
    /// </summary>
    public partial class RevertToReleasedVersionsDialog : Window
    {
        public RevertToReleasedVersionsDialog()
        {
            InitializeComponent();
        }
    }
}
