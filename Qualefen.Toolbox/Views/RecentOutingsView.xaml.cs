/*
 * Code-behind for the outings view that swallows right mouse button presses on both outing list
 * boxes.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion

namespace Qualefen.Toolbox.Views
{
  /// <summary>
  /// Interaction logic for RecentOutingsView.xaml
  /// </summary>
  public partial class RecentOutingsView : UserControl
  {
    public RecentOutingsView()
    {
      InitializeComponent();

      // Disable right mouse click in list box
      RecentOutingsListBox.PreviewMouseRightButtonDown +=ListBox_PreviewMouseRightButtonDown;
      FavoriteOutingsListBox.PreviewMouseRightButtonDown +=ListBox_PreviewMouseRightButtonDown;
    }

    /// <summary>
    /// Marking the preview event handled stops the press from reaching the list box, so a
    /// right-click does not change the selection.
    /// </summary>
    private void ListBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      e.Handled = true;
    }
  }
}
