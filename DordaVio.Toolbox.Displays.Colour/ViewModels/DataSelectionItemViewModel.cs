/*
 * Wraps one DataSelectionItem for binding; the handler creates a new wrapper for each item on
 * every rebuild.
 */
namespace DordaVio.Toolbox.Displays.Colour.ViewModels
{
    public class DataSelectionItemViewModel
    {
        public DataSelectionItemViewModel(DataSelectionItem dataSelectionItem)
        {
            DataSelectionItem = dataSelectionItem;
        }

        public DataSelectionItem DataSelectionItem { get; }
    }
}
