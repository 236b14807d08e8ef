using System;
using System.Diagnostics;

namespace Qualefen.SoftwareLicensing.Configuration.Services
{
    /// <summary>
    /// Default implementation of <see cref="IBrowserLauncher"/> that uses Process.Start
    /// to launch the default browser.
    /// </summary>
    public class BrowserLauncher : IBrowserLauncher
    {
        /// <summary>
        /// Launches the specified URL using the process's default browser.
        /// </summary>
        public void Launch(string url)
        {
            // Whitespace-only input is rejected here too, so the shell is never handed a blank
            // file name.
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentException("URL cannot be null or empty.", nameof(url));
            }

            // UseShellExecute lets the shell pick the handler registered for the URL, which is how
            // a link opens in the default browser rather than being run as an executable path.
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
    }
}
