using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using DordaVio.DataAnalysis;

using Qualefen.Toolbox.Models;
using Qualefen.Toolbox.ViewModels;


namespace Qualefen.Toolbox.Views
{
    /// <summary>
    /// Interaction logic for OutingsView.xaml
    /// </summary>
    public partial class OutingsView : System.Windows.Controls.UserControl
    {
        public OutingsView()
        {
            InitializeComponent();

			// Attached to the tunnelling preview event so it runs before the list's own selection
			// handling.
			OutingsListBox.PreviewMouseRightButtonDown += ListBox_PreviewMouseRightButtonDown;
        }

		#region Eventhandler

		void ListBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// prevents right-click selection of items, this is default in Listbox but not in ListView. So to be consistent throughout the application, make it do same as Listbox.
			e.Handled = true;
		}

        /// <summary>
        /// Handling this stops touch panning past the end of the list from shifting the whole
        /// window.
        /// </summary>
        private void
        OutingsListBox_ManipulationBoundaryFeedback( object sender, ManipulationBoundaryFeedbackEventArgs e )
        {
            e.Handled = true;
        }
		#endregion
	}
}
