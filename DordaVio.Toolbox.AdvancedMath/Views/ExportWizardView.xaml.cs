/*
 * Window that creates a new ExportWizardViewModel as its DataContext; ControlsInitializer runs
 * once in the static constructor, before the first instance loads its XAML.
 */
using System.Windows;
using DordaVio.Toolbox.AdvancedMath.ViewModels;
using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.AdvancedMath.Views
{
	/// <summary>
	/// Interaction logic for ExportWizardView.xaml
	/// </summary>
	public partial class ExportWizardView : Window
	{
        static ExportWizardView()
        {
            ControlsInitializer.Initialize();
        }

        public ExportWizardView()
		{
			this.InitializeComponent();
		    this.DataContext = new ExportWizardViewModel();
		}
	}
}
