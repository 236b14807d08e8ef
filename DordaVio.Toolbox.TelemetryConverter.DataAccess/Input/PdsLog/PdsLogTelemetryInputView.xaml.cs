/*
 * Code-behind for the PDS log input view, which only loads its XAML layout when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace DordaVio.Toolbox.TelemetryConverter.DataAccess.Input.PdsLog
{
	/// <summary>
	/// Interaction logic for PdsLogTelemetryInputView.xaml
	/// </summary>
	public partial class PdsLogTelemetryInputView : UserControl
	{
		internal PdsLogTelemetryInputView()
		{
			this.InitializeComponent();
		}
	}
}
