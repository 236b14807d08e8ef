/*
 * Window whose constructor only loads the layout defined in its XAML.
 */
using System.Windows;

namespace DordaVio.Toolbox.TelemetryConverter.UI
{
	/// <summary>Interaction logic for AboutBox.xaml</summary>
	public partial class AboutBox : Window
	{
		public AboutBox()
		{
			InitializeComponent();
		}
	}
}
