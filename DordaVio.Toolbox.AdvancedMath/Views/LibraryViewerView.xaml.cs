/*
 * Window that owns a LibraryViewerViewModel and closes itself when the view model raises
 * CloseRequested, disposing the model first.
 */
using System;
using System.Windows;
using DordaVio.Toolbox.AdvancedMath.ViewModels;
using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.AdvancedMath.Views
{
    /// <summary>
    /// Interaction logic for LibraryViewerView.xaml
    /// </summary>
    public partial class LibraryViewerView : Window, IDisposable
    {
        private LibraryViewerViewModel m_viewModel;

        static LibraryViewerView()
        {
            ControlsInitializer.Initialize();
        }

        public LibraryViewerView()
        {
            this.InitializeComponent();

            m_viewModel = new LibraryViewerViewModel();
            m_viewModel.CloseRequested += m_viewModel_CloseRequested;
            this.DataContext = m_viewModel;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The null check, together with nulling the field below, makes any call to Dispose
            // after the first do nothing, including one after the close handler has run.
            if (disposing && m_viewModel != null)
            {
                m_viewModel.CloseRequested -= m_viewModel_CloseRequested;
                m_viewModel.Dispose();
                m_viewModel = null;
            }
        }

        private void m_viewModel_CloseRequested(object sender, EventArgs e)
        {
            // Disposing first unhooks this handler and releases the view model before Close runs,
            // which leaves m_viewModel null afterwards.
            Dispose();
            this.Close();
        }
    }
}
