/*
 * Dialog that hosts a TransferLicenseViewModel for one license id and closes itself when that view
 * model raises Succeeded.
 */
using System;
using System.Windows;
using Qualefen.SoftwareLicensing.Configuration.ViewModels;
using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.UI.Controls;

namespace Qualefen.SoftwareLicensing.Configuration.Views
{
	/// <summary>
	///     Interaction logic for TransferLicenseDialog.xaml
	/// </summary>
	public partial class TransferLicenseDialog : ModernWindow
	{
		public TransferLicenseDialog(ILicenseUpdateLogger logger, string licenseId)
		{
			InitializeComponent();

			TransferLicenseViewModel viewModel = new TransferLicenseViewModel(logger, licenseId);
			// Only success closes the dialog from code, so after a failed transfer it stays open
			// until the user closes it.
			viewModel.Succeeded += TransferLicenseViewModel_Succeeded;
			DataContext = viewModel;
		}

		void TransferLicenseViewModel_Succeeded(object sender, EventArgs e)
		{
			Close();
		}
	}
}
