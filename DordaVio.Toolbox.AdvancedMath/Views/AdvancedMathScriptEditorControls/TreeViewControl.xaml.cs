/*
 * When loaded, casts its DataContext to ScriptEditorTreeViewModel and calls ControlLoaded, so that
 * view model must already be set as DataContext or the handler throws.
 */
using DordaVio.Toolbox.AdvancedMath.ViewModels.AdvancedMathScriptEditorViewModels;
using System.Windows;

namespace DordaVio.Toolbox.AdvancedMath.Views.AdvancedMathScriptEditorControls
{
    /// <summary>
    /// Interaction logic for TreeViewControl.xaml
    /// </summary>
    public partial class TreeViewControl
    {
        public TreeViewControl()
        {
            InitializeComponent();

            // Subscribed in the constructor, so ControlLoaded runs on every Loaded event, which
            // WPF can raise more than once.
            Loaded += TreeViewControl_Loaded;
        }

        private void TreeViewControl_Loaded(object sender, RoutedEventArgs e)
        {
            ((ScriptEditorTreeViewModel)DataContext).ControlLoaded();
        }
    }
}
