/*
 * Holds a data selection together with a name and a brush for binding, and raises PropertyChanged
 * when the name or the brush changes. DataSelection is a plain auto-property and raises nothing
 * when set. Name compares strings by value and Colour compares brushes by reference, so assigning
 * an equal value is silent.
 */
using System.Windows.Media;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays.Colour.ViewModels
{
    public class DataSelectionPropertiesViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private string m_name;
        private Brush m_colour;

        public DataSelectionPropertiesViewModel()
        {
        }

        public DataSelection DataSelection
        {
            get;
            set;
        }

        public string Name
        {
            get { return m_name; }
            set
            {
                if (m_name != value)
                {
                    m_name = value;
                    OnPropertyChanged();
                }
            }
        }

        public Brush Colour
        {
            get { return m_colour; }
            set
            {
                if (m_colour != value)
                {
                    m_colour = value;
                    OnPropertyChanged();
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the setter's own property name, so Name and Colour each report
        /// themselves.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
