using System;
using System.Windows;
using Qualefen.SoftwareLicensing.Configuration.ViewModels;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Configuration.Views
{
    /// <summary>
    /// Closes itself when the operation succeeds; on failure it stays open showing the error.
    /// </summary>
    public partial class CancelLoanDialog : Window
    {
        internal CancelLoanDialog(ILicenseUpdateLogger logger, string licenseId)
        {
            InitializeComponent();
            var viewModel = new CancelLoanViewModel(logger, licenseId);
            viewModel.Succeeded += ViewModel_Succeeded;
            DataContext = viewModel;
        }

        private void ViewModel_Succeeded(object sender, EventArgs e)
        {
            Close();
        }
    }
}
