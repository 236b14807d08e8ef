/*
 * Window whose XAML bindings are served by the MoveFileViewModel the caller passes in. That model
 * becomes the DataContext only after InitializeComponent has loaded the content.
 */
using System.Windows;
using DordaVio.Toolbox.AdvancedMath.ViewModels.AdvancedMathScriptEditorViewModels;

namespace DordaVio.Toolbox.AdvancedMath.Views.AdvancedMathScriptEditorControls
{
    /// <summary>
    /// Interaction logic for MoveFileWindow.xaml
    /// </summary>
    public partial class MoveFileWindow : Window
    {
        internal MoveFileWindow(MoveFileViewModel dataContext)
        {
            this.InitializeComponent();

            DataContext = dataContext;
        }
    }
}
