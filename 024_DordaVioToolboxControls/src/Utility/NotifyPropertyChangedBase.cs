using System;
using System.ComponentModel;

namespace DordaVio.Toolbox.Controls.Utility
{
    /// <summary>
    /// Base of the view models: raises <see cref="PropertyChanged"/> for the properties they set.
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Takes the arguments as given, so a view model can raise one cached instance each time.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// A view model that lets go of what it listens to when disposed, in <see cref="Dispose(bool)"/>.
    /// </summary>
    public abstract class DisposableNotifyPropertyChangedBase : NotifyPropertyChangedBase, IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
