using Qualefen.Infrastructure.ApplicationUpdates;
using System;
using System.Windows.Interop;

namespace Qualefen.UI.ApplicationUpdates
{
    public static class ApplicationUpdatesUIHelper
    {
        /// <summary>
        /// Shows the updates window of an application over the window with the given handle.
        /// Returns true when the application is asked to close so that updates can be installed.
        /// </summary>
        public static bool? ShowDialog(IntPtr owner, ApplicationUpdatesService service)
        {
            var window = new ApplicationUpdatesWindow();
            new WindowInteropHelper(window).Owner = owner;
            using (var viewModel = new ApplicationUpdatesViewModel(service, window))
            {
                // The service asks from its download thread, so the window is closed on its own.
                viewModel.RequestCloseApplication = result => window.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (result.HasValue)
                        window.DialogResult = result;
                    else
                        window.Close();
                }));
                window.DataContext = viewModel;
                return window.ShowDialog();
            }
        }
    }
}
