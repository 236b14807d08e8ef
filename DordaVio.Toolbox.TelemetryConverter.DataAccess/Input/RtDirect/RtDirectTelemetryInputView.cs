using System.Windows.Controls;

namespace DordaVio.Toolbox.TelemetryConverter.DataAccess.Input.RtDirect
{
	/// <summary>
	/// Interaction logic for RtDirectTelemetryInputView.xaml (its view model stands in
	/// RtDirectTelemetryInputView.xaml.cs).
	/// </summary>
	public partial class RtDirectTelemetryInputView : UserControl
	{
		internal RtDirectTelemetryInputView()
		{
			InitializeComponent();
		}
	}
}
