/*
 * Code-behind for the selection page user control; it only loads the XAML-defined content and adds
 * no behaviour.
 */
using System.Windows.Controls;

namespace DordaVio.Toolbox.AdvancedMath.Views
{
    /// <summary>
    /// Interaction logic for SelectionPageUserControl.xaml
    /// </summary>
    public partial class SelectionPageUserControl : UserControl
    {
        public SelectionPageUserControl()
        {
            InitializeComponent();
        }
    }
}
