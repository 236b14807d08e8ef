/*
 * Implements the web access by creating a new WebFile for every call, so nothing is kept between
 * downloads. Each method passes its arguments on and returns WebFile's result.
 */
using System;
using System.Net;
using System.Threading;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// The web access of the update services, done by <see cref="WebFile"/>.
    /// </summary>
    public class WebOperations : IWebOperations
    {
        public bool DownloadXamlBlob<T>(string sourceUri, ILogWriter logWriter, out T item) where T : class
        {
            return CreateWebFile(logWriter).TryDownloadXamlBlob(sourceUri, out item);
        }

        public bool DownloadFile(string sourceUri, string destinationFilePath, ManualResetEvent cancel, Action<DownloadProgressChangedEventArgs> progress, ILogWriter logWriter, out string errorMessage)
        {
            return CreateWebFile(logWriter).Download(sourceUri, destinationFilePath, true, cancel, progress, out errorMessage);
        }

        private static WebFile CreateWebFile(ILogWriter logWriter)
        {
            // A null log writer gives WebFile no logger; otherwise the writer's AddLogEntry is
            // passed as the delegate WebFile logs through.
            return new WebFile(logWriter == null ? null : new Action<Severity, string, string, object[]>(logWriter.AddLogEntry));
        }
    }
}
