using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using DordaVio.DataAnalysis;
using Qualefen.Toolbox.ViewModels;
using Qualefen.Toolbox.Controls;
using Qualefen.UI;

namespace Qualefen.Toolbox.Views
{
	/// <summary>
	/// This is the view for editing track segments
	/// </summary>
	public partial class TrackEditorView : System.Windows.Controls.UserControl
	{
		#region Public Member Functions

		public TrackEditorView()
		{
			InitializeComponent();
		}

		#endregion

		void Title_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Fix to stop text cursor not appearing when clicked.
			TextBlock tb = e.OriginalSource as TextBlock;
			// Only clicks that land on a TextBlock are forwarded; other sources keep their default
			// handling.
			if( tb != null )
				tb.SetParentTextBoxCursorOnMouseDown();
		}

		void SegmentListBoxItem_PreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			// The direct cast throws for any other sender type, so the null check only covers a
			// null sender.
			ListBoxItem item = (ListBoxItem)sender;
			if( item != null )
				item.SelectAndEditChildTextBoxOnMouseDown( e.OriginalSource as TextBlock );
		}
	}
}
