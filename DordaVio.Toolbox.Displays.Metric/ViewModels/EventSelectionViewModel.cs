using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.Metrics;

namespace DordaVio.Toolbox.Displays.ViewModels
{
    /// <summary>
    /// The choice of the start and end events of a between-events table, from the event sets of the
    /// table's data selections.
    /// </summary>
    public class EventSelectionViewModel : NotifyPropertyChangedBase
    {
        private string m_startEvent;
        private string m_endEvent;

        public EventSelectionViewModel(ReadOnlyCollection<DataSelectionItem> dataSelectionItems)
        {
            EventNames = dataSelectionItems
                .Where(item => item.DataSelection != null)
                .SelectMany(item => item.DataSelection.EventNames)
                .Distinct()
                .OrderBy(name => name)
                .ToList();
        }

        /// <summary>
        /// The names of the event sets the data selections have, in alphabetical order.
        /// </summary>
        public IList<string> EventNames { get; }

        public string StartEvent
        {
            get { return m_startEvent; }
            set
            {
                if (value != m_startEvent)
                {
                    m_startEvent = value;
                    OnPropertyChanged(nameof(StartEvent));
                }
            }
        }

        public string EndEvent
        {
            get { return m_endEvent; }
            set
            {
                if (value != m_endEvent)
                {
                    m_endEvent = value;
                    OnPropertyChanged(nameof(EndEvent));
                }
            }
        }
    }
}
