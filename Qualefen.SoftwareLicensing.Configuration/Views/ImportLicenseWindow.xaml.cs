using System;
using System.Windows;
using Qualefen.SoftwareLicensing.Configuration.ViewModels;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Configuration.Views
{
    /// <summary>
    /// Closes itself when the operation succeeds; on failure it stays open showing the error.
    /// </summary>
    public partial class ImportLicenseWindow : Window
    {
        internal ImportLicenseWindow(ILicenseUpdateLogger logger)
        {
            InitializeComponent();
            var viewModel = new ImportLicenseViewModel(logger);
            viewModel.Succeeded += ViewModel_Succeeded;
            DataContext = viewModel;
        }

        private void ViewModel_Succeeded(object sender, EventArgs e)
        {
            Close();
        }
    }
}
