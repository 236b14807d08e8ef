using System;
using System.Net;
using System.Threading;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// The web access of the update services.
    /// </summary>
    public interface IWebOperations
    {
        /// <summary>
        /// Downloads a XAML file and creates the object it describes. A file that does not exist
        /// gives true with a null item.
        /// </summary>
        bool DownloadXamlBlob<T>(string sourceUri, ILogWriter logWriter, out T item) where T : class;

        /// <summary>
        /// Downloads a file, overwriting any file at the destination, until done or cancelled.
        /// </summary>
        bool DownloadFile(string sourceUri, string destinationFilePath, ManualResetEvent cancel, Action<DownloadProgressChangedEventArgs> progress, ILogWriter logWriter, out string errorMessage);
    }
}
