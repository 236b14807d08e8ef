using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Qualefen.Toolbox.ViewModels;
using Qualefen.UI;

namespace Qualefen.Toolbox.Views
{
    /// <summary>
    /// Interaction logic for TrackManagementView.xaml
    /// </summary>
    public partial class TrackManagementView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Direct cast over DataContext: returns null when unset, throws if it holds another type.
        /// </summary>
        public TracksViewModel ViewModel
        {
            get { return (TracksViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }

		public TrackManagementView()
        {
			InitializeComponent();

			// Attached to the tunnelling preview event so it runs before the list's own selection
			// handling.
			TracksListBox.PreviewMouseRightButtonDown += new MouseButtonEventHandler( ListBox_PreviewMouseRightButtonDown );
			// Losing focus is what closes the overflow popup when the user clicks elsewhere.
			PopupToolbar.LostFocus += PopupToolbar_LostFocus;
		}
		
		
		/// <summary>
		/// Recomputes the overflow on every resize. All buttons are first restored to the main
		/// panel, then moved into the popup until the row fits beside SortFilterStackPanel. The
		/// last child of ButtonsStackPanel always stays in the main panel.
		/// </summary>
		protected override void OnRenderSizeChanged( SizeChangedInfo sizeInfo )
		{
			base.OnRenderSizeChanged( sizeInfo );

			//re-add popped up items first
			while ( PopupToolbar.Children.Count > 0 )
			{
				UIElement elem = PopupToolbar.Children[ 0 ];
				PopupToolbar.Children.Remove( elem );
				// Inserting before the last child keeps it at the end. Taking popup items from the
				// front restores their original left-to-right order.
				ButtonsStackPanel.Children.Insert( ButtonsStackPanel.Children.Count - 1, elem );
			}

			// Separators hidden on an earlier pass are shown again before measuring.
			foreach ( UIElement elem in ButtonsStackPanel.Children )
				elem.Visibility = Visibility.Visible;

			ShowToolbarPopupButton.Visibility = Visibility.Collapsed;
			PopupToolbarBorder.Visibility = Visibility.Collapsed;
			ButtonsStackPanel.UpdateLayout(); // Need to manually call this here because it's only auto called when the panel is visible
			// The >= means a row that exactly fills the grid still counts as overflowing.
			if ( ButtonsStackPanel.ActualWidth + SortFilterStackPanel.ActualWidth >= ToolbarGrid.ActualWidth )
			{
				//show the expand button
				ShowToolbarPopupButton.Visibility = Visibility.Visible;

				object elem;

				//start popping up items from the second last item, up until it fits
				while ( ButtonsStackPanel.Children.Count > 1 && ButtonsStackPanel.ActualWidth + SortFilterStackPanel.ActualWidth >= ToolbarGrid.ActualWidth )
				{
					// Count - 2 is the rightmost movable item. Inserting it at 0 keeps the popup
					// in left-to-right order. The loop stops when only the last child remains,
					// even if the row still does not fit.
					elem = ButtonsStackPanel.Children[ ButtonsStackPanel.Children.Count - 2 ];
					ButtonsStackPanel.Children.Remove( ( UIElement ) elem );
					PopupToolbar.Children.Insert( 0, ( UIElement ) elem );
					ButtonsStackPanel.UpdateLayout(); //need to update immediately else weird things happen
				}
				
				//if the second last item left is a separator, hide it
				if ( ButtonsStackPanel.Children.Count > 2 && ButtonsStackPanel.Children[ ButtonsStackPanel.Children.Count - 2 ] is Separator )
					ButtonsStackPanel.Children[ ButtonsStackPanel.Children.Count - 2 ].Visibility = Visibility.Collapsed;

				//if the start item is a separator, then hide it
				if ( PopupToolbar.Children.Count > 0 && PopupToolbar.Children[ 0 ] is Separator )
					PopupToolbar.Children[ 0 ].Visibility = Visibility.Collapsed;
			}
		}
		
		
		/// <summary>
		/// Toggles the popup; a second press closes it.
		/// </summary>
		void ShowToolbarPopupButton_PreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			if ( PopupToolbarBorder.Visibility == Visibility.Visible )
			{
				PopupToolbarBorder.Visibility = Visibility.Collapsed;
				return;
			}

			// Once shown, the popup closes again through PopupToolbar_LostFocus when focus leaves
			// it.
			PopupToolbarBorder.Visibility = Visibility.Visible;

			//need to defer focusing until the controls have been made visible (we can't focus on invisible items)
			this.Dispatcher.InvokeAsync( () => PopupToolbar.Focus() );
		}


		void PopupToolbar_LostFocus( object sender, RoutedEventArgs e )
		{
			if ( !PopupToolbar.IsKeyboardFocusWithin )	//prevents when window focus is lost (for example, clicking on export/import buttons)
				PopupToolbarBorder.Visibility = Visibility.Collapsed;
		}

		void ListBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// prevents right-click selection of items, this is default in Listbox but not in ListView. So to be consistent throughout the application, make it do same as Listbox.
			e.Handled = true;
		}

		private void TracksListBox_ManipulationBoundaryFeedback(object sender,
			ManipulationBoundaryFeedbackEventArgs e)
		{
			// Handling this stops touch panning past the end of the list from shifting the whole
			// window.
			e.Handled = true;
		}

		void TrackListBoxItem_PreviewMouseDown( object sender, MouseButtonEventArgs e )
		{
			ListBoxItem item = (ListBoxItem)sender;
			if( item != null )
				item.SelectAndEditChildTextBoxOnMouseDown( e.OriginalSource as TextBlock );
		}

		void TrackListBoxItem_MouseDoubleClick( object sender, MouseButtonEventArgs e )
		{
			// The direct cast throws for a non-ListBoxItem sender, so this check only guards null.
			ListBoxItem item = ( ListBoxItem ) sender;
			if ( item != null )
			{
				// The command takes no argument, so the track found here only gates whether it
				// runs.
				TrackViewModel track = item.DataContext as TrackViewModel;
				if ( track != null )
					ViewModel.SetCurrentTrackCommand.Execute();
			}
		}
	}
}
