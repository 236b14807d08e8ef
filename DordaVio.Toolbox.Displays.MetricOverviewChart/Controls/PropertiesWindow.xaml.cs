using System.Windows;
using DordaVio.Toolbox.Branding;
using Syncfusion.Windows.PropertyGrid;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.Controls
{
    /// <summary>
    /// Interaction logic for PropertiesWindow.xaml
    /// </summary>
    public partial class PropertiesWindow : Window
    {
        #region Constructors

        public PropertiesWindow(object dataContext)
        {
            InitializeComponent();

            DataContext = dataContext;
        }

        #endregion Constructors

        #region Protected Methods

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Does nothing when a child control already handled the key or any modifier key is
            // held.
            if (!e.Handled && e.Key == System.Windows.Input.Key.Escape && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
            {
                Close();
            }
        }

        #endregion Protected Methods

        #region Event Handlers

        private void PropertyGrid_AutoGeneratingPropertyGridItem(object sender, AutoGeneratingPropertyGridItemEventArgs e)
        {
            // Compared in lower case, so any casing of the display name matches.
            if (e.DisplayName.ToLower() == "default slow laps")
            {
                // The branding object is disposed as soon as the text has been read.
                using (BrandingInfo brandingInfo = new BrandingInfo())
                {
                    e.DisplayName = $"Show {brandingInfo.GetBrandedText(BrandingText.SlowLaps, BrandingCapitalisation.Sentence)}";
                }
            }
        }

        #endregion Event Handlers
    }
}
