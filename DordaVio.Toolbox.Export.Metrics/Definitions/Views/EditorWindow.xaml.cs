using System;
using System.Windows;
using DordaVio.Toolbox.Export.Metrics.Definitions.ViewModels;
using DordaVio.Toolbox.Controls.Controls;

namespace DordaVio.Toolbox.Export.Metrics.Definitions.Views
{
    /// <summary>
    /// Metrics definition editor window.
    /// </summary>
    /// <seealso cref="Window" />
    /// <seealso cref="IDisposable" />
    public partial class EditorWindow : IDisposable
    {
        /// <summary>
        /// The icon is loaded from a resource stored beside MetricExportEngine.
        /// </summary>
        internal EditorWindow()
        {
            InitializeComponent();
            Icon = new System.Drawing.Icon(typeof(MetricExportEngine), "Metrics.ico").ToImageSource();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing the window also disposes its DataContext when that object is disposable.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (disposing)
            {
                (this.DataContext as IDisposable)?.Dispose();
            }
        }
    }
}
