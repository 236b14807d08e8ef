/*
 * Drives one product-key operation through the licence updater. The ProductKey setter trims the
 * input and clears its error, the Start command runs OnStart, and the updater calls back into the
 * subclass's Run with an Activation and a cancellation token. Progress messages and a product-key
 * error come back through callbacks into Progress and the error dictionary. IsBusy and ProductKey
 * together decide whether Start is enabled, and Cancel signals the token source that the current
 * run holds.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.SoftwareLicensing.Wrappers;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
    /// <summary>
    /// Base of the dialogs that run a product key against the licensing server, showing its
    /// progress messages.
    /// </summary>
    internal abstract class AddOrSurrenderLicenseViewModel : ErrorNotificationObject
    {
        protected readonly ILicenseUpdateLogger m_logger;
        private readonly string m_source;
        private readonly ILicenseUpdater m_licenseUpdater = new LicenseUpdaterWrapper();
        private CancellationTokenSource m_cancellation;
        private string m_productKey;
        private bool m_isBusy;
        private bool m_succeeded;

        protected AddOrSurrenderLicenseViewModel(ILicenseUpdateLogger logger, string source)
        {
            m_logger = logger;
            m_source = source;
            // Start begins disabled because the key is empty. UpdateCommands enables it once a
            // non-empty key is entered and no run is busy.
            Start = new ParameterlessCommand(OnStart) { IsExecuteDisabled = true };
        }

        public ParameterlessCommand Start { get; }

        public ObservableCollection<string> Progress { get; } = new ObservableCollection<string>();

        public string ProductKey
        {
            get { return m_productKey; }
            set
            {
                // The comparison uses the untrimmed value. Example: setting " ABC " after "ABC"
                // passes the check, stores "ABC" again, clears the error and raises the change.
                if (m_productKey != value)
                {
                    m_productKey = value?.Trim();
                    ClearError(nameof(ProductKey));
                    OnPropertyChanged(nameof(ProductKey));
                    UpdateCommands();
                }
            }
        }

        public bool IsBusy
        {
            get { return m_isBusy; }
            private set
            {
                m_isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
                UpdateCommands();
            }
        }

        public bool Succeeded
        {
            get { return m_succeeded; }
            private set
            {
                m_succeeded = value;
                OnPropertyChanged(nameof(Succeeded));
            }
        }

        /// <summary>
        /// Runs the operation of this dialog on the activation made for the product key.
        /// </summary>
        protected abstract Task<bool> Run(Activation activation, CancellationToken cancellationToken);

        /// <summary>
        /// Asks a running operation to stop.
        /// </summary>
        public void Cancel()
        {
            m_cancellation?.Cancel();
        }

        /// <summary>
        /// As an async void command action, this method catches every exception itself. The
        /// exception's message is added to Progress and logged as an error, and Succeeded keeps its
        /// previous value.
        /// </summary>
        private async void OnStart()
        {
            m_logger.LogInformation(m_source, "Starting");
            // Clearing first means Progress shows only the messages of this run.
            Progress.Clear();
            IsBusy = true;
            // A new token source is made for each run, so Cancel affects only the latest one.
            m_cancellation = new CancellationTokenSource();

            try
            {
                // The second tuple item is discarded. The error callback records a message against
                // ProductKey, which bindings that validate on data errors show beside the field.
                var (success, _) = await m_licenseUpdater.UpdateLicenseAsync(
                    ProductKey,
                    Run,
                    message => Progress.Add(message),
                    error => AddError(nameof(ProductKey), error),
                    m_cancellation);

                Succeeded = success;
                m_logger.LogInformation(m_source, success ? "Succeeded" : "Failed");
            }
            catch (Exception ex)
            {
                Progress.Add(ex.Message);
                m_logger.LogError(m_source, ex.Message);
            }
            finally
            {
                // IsBusy is reset in finally, so Start is enabled again after success, failure or
                // an exception.
                IsBusy = false;
            }
        }

        private void UpdateCommands()
        {
            Start.IsExecuteDisabled = m_isBusy || string.IsNullOrEmpty(m_productKey);
        }
    }
}
