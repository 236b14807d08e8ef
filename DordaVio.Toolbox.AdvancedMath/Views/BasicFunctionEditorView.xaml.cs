/*
 * Window that creates its own BasicFunctionEditorViewModel as DataContext and disposes it in
 * Dispose. The static constructor runs ControlsInitializer once, before the first instance loads
 * its XAML.
 */
using System;
using System.Windows;
using DordaVio.Toolbox.AdvancedMath.ViewModels;
using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.AdvancedMath.Views
{
    /// <summary>
    /// Interaction logic for BasicFunctionEditorView.xaml
    /// </summary>
    public partial class BasicFunctionEditorView : Window, IDisposable
    {
        private BasicFunctionEditorViewModel m_viewModel;

        static BasicFunctionEditorView()
        {
            ControlsInitializer.Initialize();
        }

        public BasicFunctionEditorView()
        {
            this.InitializeComponent();

            m_viewModel = new BasicFunctionEditorViewModel();
            this.DataContext = m_viewModel;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null-conditional call skips the view model if the field was never assigned.
                m_viewModel?.Dispose();
            }
        }
    }
}
