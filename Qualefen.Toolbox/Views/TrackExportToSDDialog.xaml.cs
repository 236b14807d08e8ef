using System.Windows.Controls;
namespace Qualefen.Toolbox.Views
{
	/// <summary>
	/// This interaction logic for the track export dialog.
	/// </summary>
	public partial class TrackExportToSDDialog : UserControl
	{
		public TrackExportToSDDialog()
		{
			// Loads the dialog layout from XAML; the code-behind holds no other logic.
			InitializeComponent();
		}
	}
}
