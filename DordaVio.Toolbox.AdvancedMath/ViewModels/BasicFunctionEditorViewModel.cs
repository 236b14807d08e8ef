/*
 * Drives an editor built from three FunctionViewerControlViewModel children, one each for
 * channels, events and metrics, which are created in the constructor and disposed together. Any
 * child's IsDirtyChanged event sets a shared flag that enables ApplyCommand. Apply commits all
 * three children and clears that flag, so the command stays disabled until the next edit. OK runs
 * Apply and then closes the window whose DataContext is this instance, Cancel only closes that
 * window, and Help opens a topic chosen by SelectedIndex.
 */
using Qualefen.UI;
using System;
using System.ComponentModel;
using System.Windows;

namespace DordaVio.Toolbox.AdvancedMath.ViewModels
{
    public class BasicFunctionEditorViewModel : INotifyPropertyChanged, IDisposable
    {
        private FunctionViewerControlViewModel m_channelViewModel;
        private FunctionViewerControlViewModel m_metricsViewModel;
        private FunctionViewerControlViewModel m_eventsViewModel;
        private int m_selectedIndex;
        /// <summary>
        /// Enablement state for ApplyCommand. Any of the three dirty handlers sets it to true, only
        /// Apply resets it to false, and IsApplyEnabled reads it each time the command asks whether
        /// it can execute.
        /// </summary>
        private bool m_isApplyEnabled;

        public BasicFunctionEditorViewModel()
        {
            //create channel view model
            ChannelViewModel = new FunctionViewerControlViewModel(BasicViewType.Channels);
            ChannelViewModel.IsDirtyChanged += ChannelViewModel_IsDirtyChanged;

            EventsViewModel = new FunctionViewerControlViewModel(BasicViewType.Events);
            EventsViewModel.IsDirtyChanged += EventsViewModel_IsDirtyChanged;

            MetricsViewModel = new FunctionViewerControlViewModel(BasicViewType.Metrics);
            MetricsViewModel.IsDirtyChanged += MetricsViewModel_IsDirtyChanged;

            //create commands
            OkCommand = new SimpleCommand(OK);
            CancelCommand = new SimpleCommand(Cancel);
            // IsApplyEnabled is passed as a method, so the command reads the current flag on every
            // query. Raising the change right away makes bound controls read the initial false and
            // show Apply disabled.
            ApplyCommand = new SimpleCommand(Apply, IsApplyEnabled);
            ApplyCommand.RaiseCanExecuteChanged();
            HelpCommand = new SimpleCommand(OpenHelp);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed path does any work. Each handler is detached before its child is
        /// disposed, so a disposing child cannot re-enable Apply. Each property is null-checked
        /// because its setter accepts null.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (ChannelViewModel != null)
                {
                    ChannelViewModel.IsDirtyChanged -= ChannelViewModel_IsDirtyChanged;
                    ChannelViewModel.Dispose();
                }
                if (EventsViewModel != null)
                {
                    EventsViewModel.IsDirtyChanged -= EventsViewModel_IsDirtyChanged;
                    EventsViewModel.Dispose();
                }
                if (MetricsViewModel != null)
                {
                    MetricsViewModel.IsDirtyChanged -= MetricsViewModel_IsDirtyChanged;
                    MetricsViewModel.Dispose();
                }
            }
        }

        /// <summary>
        /// OpenHelp reads this to choose a help topic: 0 for channels, 1 for events, 2 for metrics.
        /// Any other value opens nothing.
        /// </summary>
        public int SelectedIndex
        {
            set
            {
                if (m_selectedIndex != value)
                {
                    m_selectedIndex = value;
                    OnPropertyChanged("SelectedIndex");
                }
            }
            get
            {
                return m_selectedIndex;
            }
        }

        public FunctionViewerControlViewModel ChannelViewModel
        {
            set
            {
                if (m_channelViewModel != value)
                {
                    m_channelViewModel = value;
                    OnPropertyChanged("ChannelViewModel");
                }
            }
            get
            {
                return m_channelViewModel;
            }
        }

        public FunctionViewerControlViewModel EventsViewModel
        {
            set
            {
                if (m_eventsViewModel != value)
                {
                    m_eventsViewModel = value;
                    OnPropertyChanged("EventsViewModel");
                }
            }
            get
            {
                return m_eventsViewModel;
            }
        }

        public FunctionViewerControlViewModel MetricsViewModel
        {
            set
            {
                if (m_metricsViewModel != value)
                {
                    m_metricsViewModel = value;
                    OnPropertyChanged("MetricsViewModel");
                }
            }
            get
            {
                return m_metricsViewModel;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SimpleCommand OkCommand { get; }

        public SimpleCommand CancelCommand { get; }

        public SimpleCommand ApplyCommand { get; }

        public SimpleCommand HelpCommand { get; }

        /// <summary>
        /// Apply runs first, so closing through OK never drops uncommitted edits. If no open window
        /// has this instance as DataContext, the edits are still applied but nothing closes.
        /// </summary>
        private void OK()
        {
            Apply();
            Cancel();
        }

        /// <summary>
        /// Closes the first application window bound to this instance and stops. The children are
        /// not asked to roll back, so edits made since the last Apply stay uncommitted.
        /// </summary>
        private void Cancel()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window.DataContext == this)
                {
                    window.Close();
                    return;
                }
            }
        }

        /// <summary>
        /// Each non-null child commits its own pending state. The flag is then cleared and the
        /// command re-queried, so Apply stays disabled until a child reports a new change.
        /// </summary>
        private void Apply()
        {
            ChannelViewModel?.Apply();
            EventsViewModel?.Apply();
            MetricsViewModel?.Apply();
            m_isApplyEnabled = false;
            ApplyCommand.RaiseCanExecuteChanged();
        }

        private void OpenHelp()
        {
            // With a null parent the help window opens without an owner window. The path names a
            // topic inside the help file given as the second argument.
            switch (SelectedIndex)
            {
                case 0:
                    System.Windows.Forms.Help.ShowHelp(null, "AdvancedMath.chm", System.Windows.Forms.HelpNavigator.Topic, "Topics\\AdvancedMathEditor_Channels.htm");
                    break;
                case 1:
                    System.Windows.Forms.Help.ShowHelp(null, "AdvancedMath.chm", System.Windows.Forms.HelpNavigator.Topic, "Topics\\AdvancedMathEditor_Events.htm");
                    break;
                case 2:
                    System.Windows.Forms.Help.ShowHelp(null, "AdvancedMath.chm", System.Windows.Forms.HelpNavigator.Topic, "Topics\\AdvancedMathEditor_Metrics.htm");
                    break;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The three dirty handlers are identical: whichever child changed, Apply becomes available
        /// for the whole editor.
        /// </summary>
        void MetricsViewModel_IsDirtyChanged(object sender, EventArgs e)
        {
            m_isApplyEnabled = true;
            ApplyCommand.RaiseCanExecuteChanged();
        }

        void EventsViewModel_IsDirtyChanged(object sender, EventArgs e)
        {
            m_isApplyEnabled = true;
            ApplyCommand.RaiseCanExecuteChanged();
        }

        void ChannelViewModel_IsDirtyChanged(object sender, EventArgs e)
        {
            m_isApplyEnabled = true;
            ApplyCommand.RaiseCanExecuteChanged();
        }

        private bool IsApplyEnabled()
        {
            return m_isApplyEnabled;
        }
    }
}
