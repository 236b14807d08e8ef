/*
 * Opens a writable file for one acknowledgement and hands its stream to callers. The folder is the
 * configured HiddenStoreLocation if it exists or can be created, otherwise a folder under the
 * user's application data. If the file there can't be opened, a temporary file is used instead.
 * The instance owns the stream until Dispose closes it.
 */
using System;
using System.Globalization;
using System.IO;

namespace Qualefen.SoftwareLicensing
{
    public class AcknowledgementStore : IDisposable
    {
        readonly string m_fileName;
        Stream m_fileStream;
        const string s_c2vExtension = ".c2v";

        /// <summary>
        /// The file name is the prefix, a UTC time stamp and the .c2v extension; the path actually
        /// opened, which may be a temporary file, is kept in FileName.
        /// </summary>
        public AcknowledgementStore(string prefix)
        {
            string fileName = Path.Combine(
                CreateHiddenStore(),
                prefix + DateTime.UtcNow.ToString("yyMMdd-hhmmss", CultureInfo.InvariantCulture) + s_c2vExtension);

            try
            {
                m_fileStream = File.OpenWrite(fileName);
            }
            catch (IOException)
            {
                fileName = Path.GetTempFileName();
                m_fileStream = File.OpenWrite(fileName);
            }
            catch (AccessViolationException)
            {
                fileName = Path.GetTempFileName();
                m_fileStream = File.OpenWrite(fileName);
            }

            m_fileName = fileName;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && m_fileStream != null)
            {
                m_fileStream.Dispose();
                // Clearing the field makes FileStream return null after disposal and makes a
                // second Dispose do nothing.
                m_fileStream = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public string FileName
        {
            get { return m_fileName; }
        }

        public Stream FileStream
        {
            get { return m_fileStream; }
        }

        static string CreateHiddenStore()
        {
            string hiddenStore = Properties.Settings.Default.HiddenStoreLocation;

            if (!CanUseLocation(hiddenStore))
            {
                // Now use the fallback option: the application data folder.
                hiddenStore = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Qualefen", "Software Licensing");

                // Errors creating this fallback folder are not caught here, so they leave the
                // constructor.
                Directory.CreateDirectory(hiddenStore);
            }

            return hiddenStore;
        }

        static bool CanUseLocation(string location)
        {
            location = location.Trim();
            if (!String.IsNullOrEmpty(location))
            {
                try
                {
                    Directory.CreateDirectory(location);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (ArgumentException)
                {
                }
                catch (NotSupportedException)
                {
                }
            }
            // Creation errors are swallowed, so the answer rests only on whether the trimmed path
            // exists afterwards; an empty or blank setting skips creation, and Directory.Exists
            // then reports false.
            return Directory.Exists(location);
        }
    }
}
