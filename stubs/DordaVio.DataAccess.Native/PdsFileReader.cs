// Stand-in for the data-file reader of DordaVio.DataAccess (compiled into that assembly, see DordaVio.DataAccess's
// project file). The data-file format was read by the lost native engine, so this stand-in opens
// no file: a missing file is reported as such, any other as a format it does not support.
using System;
using System.IO;

namespace DordaVio.DataAccess
{
    /// <summary>
    /// Stand-in for the reader of recorded data sets.
    /// </summary>
    public sealed class PdsFileReader : IDisposable
    {
        /// <summary>
        /// The open data set; it stays null, as Open never succeeds here.
        /// </summary>
        public IPdsReader Reader { get; private set; }

        public void Open(string path)
        {
            throw ErrorHandler.GetExceptionForHResult((int)(File.Exists(path) ? HResult.DaFileVersionNotSupported : HResult.DaFileNotFound));
        }

        public void Dispose()
        {
            Reader = null;
        }
    }
}
