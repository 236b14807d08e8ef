/*
 * Code-behind for the script editor user control; it only loads the XAML-defined content, leaving
 * all behaviour to that markup.
 */
using System.Windows.Controls;

namespace DordaVio.Toolbox.AdvancedMath.Views.AdvancedMathScriptEditorControls
{
    /// <summary>
    /// Interaction logic for ScriptEditorControl.xaml
    /// </summary>
    public partial class ScriptEditorControl : UserControl
    {
        public ScriptEditorControl()
        {
            InitializeComponent();
        }
    }
}
