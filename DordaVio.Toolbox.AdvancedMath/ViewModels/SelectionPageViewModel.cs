/*
 * Supplies a selection page with an instruction text, a list of exportable items and the items the
 * user has selected. Every change to SelectedItems recomputes SelectedItem, the single item shown
 * in the property grid. TextInstruction is fixed at construction and raises no change
 * notification.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DordaVio.Toolbox.AdvancedMath.ViewModels
{
    public class SelectionPageViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<ExportableItem> SelectedItems { get; } = new ObservableCollection<ExportableItem>();

        private ObservableCollection<ExportableItem> m_exportableItems = new ObservableCollection<ExportableItem>();

        private string m_textInstruction;
        private ExportableItem m_selectedItem;

        public SelectionPageViewModel(string textInstruction)
        {
            // The handler is attached in the constructor, so every later change to SelectedItems
            // keeps SelectedItem in step.
            SelectedItems.CollectionChanged += (sender, e) =>
            {
                UpdateyPropertyGrid();
            };
            TextInstruction = textInstruction;
        }

        private void UpdateyPropertyGrid()
        {
            // With two or more items selected, SelectedItem becomes null so no single item is
            // shown. With one item, SelectedItem is that item. When the collection empties,
            // SelectedItem keeps its previous value.
            if (SelectedItems.Count > 1)
            {
                SelectedItem = null;
            }
            else if (SelectedItems.Count > 0)
            {
                SelectedItem = SelectedItems[0];
            }
        }

        public string TextInstruction
        {
            get
            {
                return m_textInstruction;
            }
            private set
            {
                m_textInstruction = value;
            }
        }        

        public ObservableCollection<ExportableItem> ExportableItems
        {
            get
            {
                return m_exportableItems;
            }
            set
            {
                // Replacing ExportableItems notifies the view but leaves SelectedItems unchanged.
                if (m_exportableItems != value)
                {
                    m_exportableItems = value;
                    OnPropertyChanged("ExportableItems");
                }
            }
        }
        public ExportableItem SelectedItem
        {
            get
            {
                return m_selectedItem;
            }
            set
            {
                if (m_selectedItem != value)
                {
                    m_selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
