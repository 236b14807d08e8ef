using Qualefen.SoftwareLicensing.AutomaticLicenseUpdateService.ViewModels;
using System;
using System.Windows;

namespace Qualefen.SoftwareLicensing.AutomaticLicenseUpdateService.Views
{
    /// <summary>
    /// Interaction logic for ReminderDialogView.xaml
    /// Provides the user interface for the licensing reminder dialog.
    /// </summary>
    public partial class ReminderDialogView : Window, IDisposable
    {
        #region Fields

        /// <summary>
        /// Null when the parameterless constructor is used, so Dispose checks it before
        /// unsubscribing.
        /// </summary>
        private readonly ReminderDialogViewModel m_viewModel;
        private System.Threading.CancellationTokenRegistration m_cancellationTokenRegistration;
        private bool m_disposed = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReminderDialogView"/> class.
        /// </summary>
        public ReminderDialogView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReminderDialogView"/> class with a specific view model.
        /// </summary>
        /// <param name="viewModel">The view model for this dialog.</param>
        /// <param name="cancellationToken">Cancellation token for dialog closure.</param>
        public ReminderDialogView(ReminderDialogViewModel viewModel, System.Threading.CancellationToken cancellationToken = default)
            : this()
        {
            // The view model is required here and also becomes the binding source for the three
            // buttons.
            m_viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            DataContext = m_viewModel;

            // Subscribe to view model close requests
            m_viewModel.DialogCloseRequested += ViewModel_DialogCloseRequested;

            // Register cancellation token if provided
            if (cancellationToken.CanBeCanceled)
            {
                // The callback can run on whichever thread cancels the token, so Close is queued
                // on the window's dispatcher. If the token is already cancelled, Register runs the
                // callback at once, and the queued Close runs once the dialog starts pumping
                // messages.
                m_cancellationTokenRegistration = cancellationToken.Register(() =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Close();
                        return;
                    } ), System.Array.Empty<object>());
                });
            }

            return;
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Releases all resources used by this <see cref="ReminderDialogView"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
            return;
        }

        /// <summary>
        /// Releases unmanaged and optionally managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            // Guard makes Dispose safe to call more than once.
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_viewModel != null)
                    {
                        m_viewModel.DialogCloseRequested -= ViewModel_DialogCloseRequested;
                    }

                    // A default registration, when the token could not be cancelled, disposes as a
                    // no-op.
                    m_cancellationTokenRegistration.Dispose();
                }

                m_disposed = true;
            }

            return;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles view model requests to close the dialog.
        /// </summary>
        private void ViewModel_DialogCloseRequested(object sender, Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult result)
        {
            // WPF allows DialogResult only on a window shown with ShowDialog. Any result except
            // None reports true to ShowDialog.
            DialogResult = result != Qualefen.SoftwareLicensing.WelcomeDialog.WelcomeDialogResult.None;
            Close();

            return;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the view model for this dialog.
        /// </summary>
        public ReminderDialogViewModel ViewModel
        {
            get => m_viewModel;
        }

        #endregion
    }
}
