using System.Collections.ObjectModel;
using System.Windows.Media;
using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.Displays.ViewModels
{
    /// <summary>
    /// The heading of one metric in a metrics table: its name, the text shown for it (name and unit)
    /// and its colour; in a segments table also the colours of the data selections, in their order.
    /// </summary>
    public class MetricDescriptorViewModel : NotifyPropertyChangedBase
    {
        private string m_displayName;
        private Brush m_metricBrush;

        public MetricDescriptorViewModel(string name)
            : this(name, null)
        {
        }

        public MetricDescriptorViewModel(string name, ObservableCollection<Brush> dataSelectionBrushes)
        {
            Name = name;
            DataSelectionBrushes = dataSelectionBrushes;
        }

        public string Name { get; }

        public ObservableCollection<Brush> DataSelectionBrushes { get; }

        public string DisplayName
        {
            get { return m_displayName; }
            set
            {
                if (value != m_displayName)
                {
                    m_displayName = value;
                    OnPropertyChanged(nameof(DisplayName));
                }
            }
        }

        public Brush MetricBrush
        {
            get { return m_metricBrush; }
            set
            {
                if (value != m_metricBrush)
                {
                    m_metricBrush = value;
                    OnPropertyChanged(nameof(MetricBrush));
                }
            }
        }
    }
}
