namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
    /// <summary>
    /// Progress of a licence update check; the dialog can be closed once the check is done.
    /// </summary>
    internal class LicenseUpdateDialogViewModel : NotificationObject
    {
        private bool m_isUpdating = true;

        public bool IsUpdating
        {
            get { return m_isUpdating; }
            private set
            {
                m_isUpdating = value;
                OnPropertyChanged(nameof(IsUpdating));
            }
        }

        public void MarkUpdateCompleted()
        {
            IsUpdating = false;
        }
    }
}
