/*
 * Code-behind of the RT-Direct output settings view; its constructor loads the content defined in
 * XAML.
 */
using System.Windows.Controls;

namespace DordaVio.Toolbox.TelemetryConverter.DataAccess.Output.RtDirect
{
    /// <summary>
    /// Interaction logic for RtDirectTelemetryOutputView.xaml
    /// </summary>
    public partial class RtDirectTelemetryOutputView : UserControl
    {
        internal RtDirectTelemetryOutputView()
        {
            InitializeComponent();
        }
    }
}
