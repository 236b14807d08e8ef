/*
 * Window for surrendering one license. It builds a SurrenderLicenseViewModel for the given id, and
 * whenever the window closes, including through the Close button, the Closing handler calls Cancel
 * on that view model.
 */
using System.ComponentModel;
using System.Windows;
using Qualefen.SoftwareLicensing.Configuration.ViewModels;
using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.UI.Controls;

namespace Qualefen.SoftwareLicensing.Configuration.Views
{
	/// <summary>
	///     Interaction logic for SurrenderLicenseWindow.xaml
	/// </summary>
	public partial class SurrenderLicenseWindow : ModernWindow
	{
		#region Construction

		public SurrenderLicenseWindow(ILicenseUpdateLogger logger, string id)
		{
			InitializeComponent();
			DataContext = new SurrenderLicenseViewModel(logger, id);
			Closing += SurrenderLicenseWindow_Closing;
		}

		#endregion

		#region Private Methods

		void SurrenderLicenseWindow_Closing(object sender, CancelEventArgs e)
		{
			// The cast to the base type that AddLicenseWindow also uses lets both windows cancel
			// through the same method.
			var viewModel = (AddOrSurrenderLicenseViewModel)DataContext;
			viewModel.Cancel();
		}

		#endregion

		#region Event Handlers

		void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		#endregion
	}
}
