using System;
using System.ComponentModel;
using System.Windows;
using Qualefen.SoftwareLicensing.Configuration.ViewModels;

namespace Qualefen.SoftwareLicensing.Configuration
{
    /// <summary>
    /// The main window: licences, licence servers, subscriptions and settings.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly RootViewModel m_viewModel;

        public MainWindow()
        {
            InitializeComponent();
            m_viewModel = new RootViewModel();
            DataContext = m_viewModel;
            Loaded += async (sender, e) => await m_viewModel.InitializeAsync();
        }

        /// <summary>
        /// The window stays open while a licence update check runs.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = m_viewModel.SettingsViewModel != null && !m_viewModel.SettingsViewModel.CanClose;
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            m_viewModel.Dispose();
            base.OnClosed(e);
        }
    }
}
