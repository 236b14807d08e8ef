/*
 * Code-behind of the converter's main window; its constructor only loads the XAML.
 */
using System.Windows;

namespace DordaVio.Toolbox.TelemetryConverter.UI
{
	/// <summary>Interaction logic for MainWindow.xaml</summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
		}
	}
}
