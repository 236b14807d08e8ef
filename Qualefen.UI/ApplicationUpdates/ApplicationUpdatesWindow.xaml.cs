using System.Windows;

namespace Qualefen.UI.ApplicationUpdates
{
    /// <summary>
    /// Lists the updates of one or more updates services and their settings.
    /// </summary>
    public partial class ApplicationUpdatesWindow : Window
    {
        public ApplicationUpdatesWindow()
        {
            InitializeComponent();
        }
    }
}
