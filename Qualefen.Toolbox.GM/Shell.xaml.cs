using System.Windows;

namespace Qualefen.Toolbox.GM
{
    /// <summary>
    /// The main window: it hosts the main view, whose regions the modules fill.
    /// </summary>
    public partial class Shell : Window
    {
        public Shell()
        {
            InitializeComponent();
        }
    }
}
