using System;
using System.Globalization;
using System.Windows;
using DordaVio.Toolbox.Controls.Definitions.ViewModels;

namespace DordaVio.Toolbox.Controls.Definitions.Views
{
    /// <summary>
    /// The wizard that imports definitions of one kind; its DataContext is the kind's
    /// ImportViewModel, and it closes with a true result when the view model has finished.
    /// </summary>
    public partial class ImportWizard : Window
    {
        /// <param name="itemName">The kind's name for one definition.</param>
        /// <param name="itemsName">The kind's name for several definitions.</param>
        public ImportWizard(string itemName, string itemsName)
        {
            InitializeComponent();
            Title = string.Format(CultureInfo.CurrentCulture, DefinitionsResources.ImportWizardTitle, itemsName, itemName);
            DataContextChanged += (sender, e) =>
            {
                if (e.OldValue is ImportExportViewModel oldViewModel)
                {
                    oldViewModel.Finished -= ViewModel_Finished;
                }
                if (e.NewValue is ImportExportViewModel newViewModel)
                {
                    newViewModel.Finished += ViewModel_Finished;
                }
            };
        }

        private void ViewModel_Finished(object sender, EventArgs e)
        {
            DialogResult = true;
        }
    }
}
