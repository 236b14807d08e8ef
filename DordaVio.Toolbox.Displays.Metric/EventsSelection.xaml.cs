using System.Windows;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// The dialog of the between-events display that picks the start and end events; its data
    /// context is an <see cref="ViewModels.EventSelectionViewModel"/>.
    /// </summary>
    public partial class EventsSelection : Window
    {
        public EventsSelection()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
