/*
 * Hosts the update-files prompt. The window builds its view model from the file count and folder,
 * binds it as DataContext, and closes itself whenever the view model raises CloseRequested.
 */
using System;
using System.Windows;
using Qualefen.SoftwareLicensing.Configuration.ViewModels;

namespace Qualefen.SoftwareLicensing.Configuration.Views
{
    /// <summary>
    /// Interaction logic for UpdateFilesPromptWindow.xaml
    /// </summary>
    public partial class UpdateFilesPromptWindow : Window
    {
        private readonly UpdateFilesPromptViewModel m_viewModel;

        internal UpdateFilesPromptWindow(int fileCount, string folderPath)
        {
            InitializeComponent();
            m_viewModel = new UpdateFilesPromptViewModel(fileCount, folderPath);
            m_viewModel.CloseRequested += m_viewModel_CloseRequested;
            DataContext = m_viewModel;
        }

        private void m_viewModel_CloseRequested(object sender, EventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unsubscribing on close removes the view model's handler reference back to this
            // window.
            if (m_viewModel != null) { m_viewModel.CloseRequested -= m_viewModel_CloseRequested; }
            base.OnClosed(e);
        }
    }
}
