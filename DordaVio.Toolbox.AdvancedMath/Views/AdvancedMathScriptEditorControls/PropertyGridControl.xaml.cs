/*
 * Hosts a Syncfusion PropertyGrid and calls UpdateSettings on the control's DataContext whenever
 * any edited value changes. That DataContext must be a ScriptEditorTreeViewModel; any other object
 * makes the cast throw on the first change.
 */
using System.Windows.Controls;
using DordaVio.Toolbox.AdvancedMath.ViewModels.AdvancedMathScriptEditorViewModels;
using Syncfusion.Windows.PropertyGrid;

namespace DordaVio.Toolbox.AdvancedMath.Views.AdvancedMathScriptEditorControls
{
    /// <summary>
    /// Interaction logic for PropertyGridControl.xaml
    /// </summary>
    public partial class PropertyGridControl : UserControl
    {
        public PropertyGridControl()
        {
            this.InitializeComponent();
            PropGrid.ValueChanged += PropGrid_ValueChanged;

        }

        private void PropGrid_ValueChanged(object sender, ValueChangedEventArgs args)
        {
            ((ScriptEditorTreeViewModel)this.DataContext).UpdateSettings();
        }

    }
}
