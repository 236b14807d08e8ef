/*
 * Forwards mouse-wheel movement over the property grid to the GridScroll scroll viewer, so the
 * whole control scrolls.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace DordaVio.Toolbox.AdvancedMath.Views
{
    /// <summary>
    /// Interaction logic for BasicFunctionViewControl.xaml
    /// </summary>
    public partial class BasicFunctionViewControl : UserControl
    {
        public BasicFunctionViewControl()
        {
            this.InitializeComponent();
            PropertyGridControl.PreviewMouseWheel += new MouseWheelEventHandler(PropertyGridControl_PreviewMouseWheel);
        }

        private void PropertyGridControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Delta is positive when the wheel rolls away from the user, so a Delta of 120 lowers
            // the offset by 120 and the view moves up.
            GridScroll.ScrollToVerticalOffset(GridScroll.VerticalOffset - e.Delta);
        }
    }
}
