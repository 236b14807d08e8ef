/*
 * Abstract base that lets derived types raise PropertyChanged for a named property so bindings can
 * refresh.
 */
using System.ComponentModel;

namespace Qualefen.SoftwareLicensing.Configuration
{
public abstract class NotificationObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        // With no subscribers the event is null, so nothing is raised.
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
}
