using System.Windows.Controls;

namespace Qualefen.Toolbox.CarAnalysis.Views
{
	/////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// View showing the tire related statistics of the stats page
	/// </summary>
	/////////////////////////////////////////////////////////////////////////////
	public partial class StatsPageTiresView : UserControl
	{
		///////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Initiates a new instance of the view.
		/// </summary>
		///////////////////////////////////////////////////////////////////////
		public StatsPageTiresView()
		{
			// No DataContext is set here, so the view uses the one inherited from its parent
			// element.
			InitializeComponent();
		}
	}
}
