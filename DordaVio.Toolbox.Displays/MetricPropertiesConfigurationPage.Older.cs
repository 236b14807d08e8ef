/*
 * Builds a property configuration page that is hidden from the designer toolbox, running base
 * setup before InitializeComponent.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace DordaVio.Toolbox.Displays
{
    [ToolboxItem(false)]
    public partial class MetricPropertiesConfigurationPage : PropertyConfigurationPage
    {
        public MetricPropertiesConfigurationPage()
            : base()
        {
            InitializeComponent();
        }
    }
}
