/*
 * Backs a dialog in which the user picks one TreeNodeContent from NodeCollection. SelectedItem
 * drives IsOkButtonEnabled, so OK can be pressed only while a node is selected. OkCommand and
 * CancelCommand receive the dialog window, set its DialogResult and close it. After Cancel,
 * SelectedItem is null, so a caller reads SelectedItem together with the dialog result.
 */
using Qualefen.UI;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace DordaVio.Toolbox.AdvancedMath.ViewModels.AdvancedMathScriptEditorViewModels
{
    public class MoveFileViewModel : INotifyPropertyChanged
    {
        private TreeNodeContent m_selectedItem;
        private bool m_isOkButtonEnabled;
        /// <summary>
        /// Replacing NodeCollection raises no PropertyChanged, so the view sees a new collection
        /// only if it binds after the replacement.
        /// </summary>
        public ObservableCollection<TreeNodeContent> NodeCollection { get; set; } = new ObservableCollection<TreeNodeContent>();

        internal MoveFileViewModel()
        {
            OkCommand = new SimpleCommand<Window>(CloseWindow);
            CancelCommand = new SimpleCommand<Window>(Cancel);
            // The field already defaults to false, so this assignment raises no event.
            IsOkButtonEnabled = false;            
        }

        public bool IsOkButtonEnabled
        {
            get
            {
                return m_isOkButtonEnabled;
            }
            set
            {
                if(m_isOkButtonEnabled != value)
                {
                    m_isOkButtonEnabled = value;
                    OnPropertyChanged("IsOkButtonEnabled");
                }
            }
        }

        public TreeNodeContent SelectedItem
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
                    // A null selection, including the one Cancel sets, disables OK, and any node
                    // enables it.
                    if (m_selectedItem == null)
                    {
                        IsOkButtonEnabled = false;
                    }
                    else
                    {
                        IsOkButtonEnabled = true;
                    }
                    OnPropertyChanged("SelectedItem");
                }
                
            }
        }

        public SimpleCommand<Window> OkCommand
        {
            get;
        }

        public SimpleCommand<Window> CancelCommand
        {
            get;
        }

        private void CloseWindow(Window window)
        {
            // WPF allows setting DialogResult only on a window opened with ShowDialog; on any
            // other window it throws InvalidOperationException.
            window.DialogResult = true;
            window.Close();
        }

        private void Cancel(Window window)
        {
            SelectedItem = null;
            window.DialogResult = false;
            window.Close();
        }                

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
