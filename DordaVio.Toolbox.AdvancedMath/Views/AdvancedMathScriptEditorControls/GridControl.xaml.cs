/*
 * Code-behind for the grid user control; it only loads the XAML-defined content and adds no logic
 * of its own.
 */
using System.Windows.Controls;

namespace DordaVio.Toolbox.AdvancedMath.Views.AdvancedMathScriptEditorControls
{
    /// <summary>
    /// Interaction logic for GridControl.xaml
    /// </summary>
    public partial class GridControl : UserControl
    {
        public GridControl()
        {
            InitializeComponent();
        }
    }
}
