/*
 * Window whose DataContext is an ImportWizardViewModel created with the instance. The field
 * initializer runs before the constructor body, so the model already exists when it is assigned
 * after InitializeComponent. ControlsInitializer runs once beforehand.
 */
using System.Windows;
using DordaVio.Toolbox.AdvancedMath.ViewModels;
using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.AdvancedMath.Views
{
    /// <summary>
    /// Interaction logic for ImportWizardView.xaml
    /// </summary>
    public partial class ImportWizardView : Window
    {
        static ImportWizardView()
        {
            ControlsInitializer.Initialize();
        }

        private ImportWizardViewModel m_model = new ImportWizardViewModel();
        public ImportWizardView()
        {
            this.InitializeComponent();
            this.DataContext = m_model;
        }
    }
}
