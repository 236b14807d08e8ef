/*
 * Code-behind that only loads the performance view's XAML content through InitializeComponent.
 */
namespace Qualefen.Toolbox.CarAnalysis.Views
{
	using System.Windows.Controls;

    public partial class StatsPagePerformanceView : UserControl
    {
        public StatsPagePerformanceView()
        {
            this.InitializeComponent();
        }
    }
}
