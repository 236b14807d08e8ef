using System.Windows.Controls;
using Microsoft.Practices.Unity;

namespace Qualefen.Toolbox.Views
{
	/// <summary>
	/// Interaction logic for TrackCreationDialog.xaml
	/// </summary>
	public partial class TrackCreationDialog : UserControl
	{
		public TrackCreationDialog()
		{
			// Loads TrackCreationDialog.xaml; the code-behind holds no other logic.
			InitializeComponent();
		}
	}
}
