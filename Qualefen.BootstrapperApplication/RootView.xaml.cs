using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace Qualefen.BootstrapperApplication
{
    /// <summary>
    /// The installer window. It closes when the model exits; closing it otherwise goes through the
    /// view model's Close command.
    /// </summary>
    public partial class RootView : Window
    {
        private readonly RootViewModel m_viewModel;
        private bool m_closeRequested;

        public RootView(RootViewModel viewModel)
        {
            m_viewModel = viewModel;
            this.DataContext = viewModel;
            InitializeComponent();

            Stream licence = viewModel.LicenceAgreement;
            if (licence != null)
            {
                new TextRange(LicenceText.Document.ContentStart, LicenceText.Document.ContentEnd).Load(licence, DataFormats.Rtf);
            }

            viewModel.CloseWindow += this.ViewModel_CloseWindow;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!m_closeRequested)
            {
                // The Close command closes this window, which WPF refuses while it is closing: it
                // runs once this cancelled closing is over, as from the window's own close button.
                e.Cancel = true;
                this.Dispatcher.BeginInvoke(new Action(() => m_viewModel.Close.Execute(null)));
            }

            base.OnClosing(e);
        }

        private void ViewModel_CloseWindow(object sender, EventArgs e)
        {
            m_closeRequested = true;
            this.Close();
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
