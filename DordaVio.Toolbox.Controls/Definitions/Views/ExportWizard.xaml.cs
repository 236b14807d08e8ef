using System;
using System.Globalization;
using System.Windows;
using DordaVio.Toolbox.Controls.Definitions.ViewModels;

namespace DordaVio.Toolbox.Controls.Definitions.Views
{
    /// <summary>
    /// The wizard that exports definitions of one kind; its DataContext is the kind's
    /// ExportViewModel, and it closes with a true result when the view model has finished.
    /// </summary>
    public partial class ExportWizard : Window
    {
        /// <param name="itemName">The kind's name for one definition.</param>
        /// <param name="itemsName">The kind's name for several definitions.</param>
        public ExportWizard(string itemName, string itemsName)
        {
            InitializeComponent();
            Title = string.Format(CultureInfo.CurrentCulture, DefinitionsResources.ExportWizardTitle, itemsName, itemName);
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
