using System.Windows.Media;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays.Colour.ViewModels
{
    /// <summary>
    /// Binding model for one channel's name and colour brush. Only ChannelDatabaseColour notifies,
    /// and only when a different brush instance is assigned.
    /// </summary>
    public class ChannelDisplayPropertiesViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private Brush m_channelDatabaseColour;

        public ChannelDisplayPropertiesViewModel()
        {
        }

        /// <summary>
        /// Raises no change notification, so set it before the view binds.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        public Brush ChannelDatabaseColour
        {
            get { return m_channelDatabaseColour; }
            set
            {
                if (m_channelDatabaseColour != value)
                {
                    m_channelDatabaseColour = value;
                    OnPropertyChanged();
                }
            }
        }

        #region INotifyPropertyChanged members

        /// <summary>
        /// Called when some property changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// We've changed a property. Notify anyone who cares...
        /// </summary>
        /// <param name="propertyName">The name of the property that's changed.  Leave NULL to use the caller's name.</param>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged
    }
}
