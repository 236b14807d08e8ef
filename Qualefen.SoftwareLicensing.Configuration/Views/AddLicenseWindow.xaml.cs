using System.ComponentModel;
using System.Windows;
using Qualefen.SoftwareLicensing.Configuration.ViewModels;
using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.UI.Controls;

namespace Qualefen.SoftwareLicensing.Configuration.Views
{
	/// <summary>
	/// Interaction logic for AddLicenseWindow.xaml
	/// </summary>
	public partial class AddLicenseWindow : ModernWindow
	{
		/// <summary>
		/// The view model is created here and cancelled on close, so closing mid-operation never
		/// leaves an add running.
		/// </summary>
		public AddLicenseWindow(ILicenseUpdateLogger logger)
		{
			InitializeComponent();
			DataContext = new AddLicenseViewModel(logger);
			Closing += AddLicenseWindow_Closing;
		}

		/// <summary>
		/// Ensures cleanup is done when window is closed
		/// </summary>
		void AddLicenseWindow_Closing(object sender, CancelEventArgs e)
		{
			// Closing is raised for every close path, including the Close button, so Cancel runs
			// once per close regardless of how the window was closed.
			var viewModel = (AddOrSurrenderLicenseViewModel)DataContext;
			viewModel.Cancel();
		}

		/// <summary>
		/// Close the window when the Close button is clicked
		/// </summary>
		void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
