using System;

namespace Qualefen.SoftwareLicensing.Configuration.Services
{
    /// <summary>
    /// Launches a URL in the default web browser.
    /// </summary>
    public interface IBrowserLauncher
    {
        /// <summary>
        /// Launches the specified URL using the process's default browser.
        /// </summary>
        /// <param name="url">The URL to launch.</param>
        /// <exception cref="ArgumentException">Thrown when URL is null or empty.</exception>
        void Launch(string url);
    }
}
