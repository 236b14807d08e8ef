namespace Qualefen.Infrastructure.ApplicationUpdates
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Windows.Markup;
    using System.Xml;

    /// <summary>
    /// Provides methods that download web content
    /// </summary>
    internal class WebFile
    {
        private const string s_source = "WebFile";
        private readonly Action<Severity, string, string, object[]> m_log;   // Optional delegate used to log messages when download fails or an error occurs.
        /// <summary>
        /// Initializes a new instance of the <see cref="WebFile"/> class.
        /// </summary>
        /// <param name="log">The optional delegate used to log messages.</param>
        public WebFile(Action<Severity, string, string, object[]> log)
        {
            m_log = log;
        }

        /// <summary>
        /// Downloads a file
        /// </summary>
        /// <param name="sourceUri">URI to the web file</param>
        /// <param name="destinationFilePath">The full local path to the destination file</param>
        /// <param name="overwrite">Set true to overwrite an existing destination file; otherwise, set false.</param>
        /// <param name="cancel">The <see cref="ManualResetEvent"/> to check to determine whether the download should be cancelled.</param>
        /// <param name="progress">The delegate to call when <see cref="WebClient.DownloadProgressChanged"/> notifications occur.</param>
        /// <param name="errorMessage">The error message if the download fails</param>
        /// <returns>True if successful</returns>
        public bool Download(string sourceUri, string destinationFilePath, bool overwrite, ManualResetEvent cancel, Action<DownloadProgressChangedEventArgs> progress, out string errorMessage)
        {
            // Stays false on every exception and on the existing-file path, so false alone does
            // not tell an error from a cancellation.
            var completed = false;
            errorMessage = null;

            this.AddLogMessage(Severity.Information, s_source, "Downloading {0} to {1}...", sourceUri, destinationFilePath);

            using (var complete = new ManualResetEvent(false))
            {
                try
                {
                    // Without overwrite, an existing destination is left untouched and reported as
                    // an error rather than downloaded again.
                    if (overwrite || !File.Exists(destinationFilePath))
                    {
                        var destinationDirectory = Path.GetDirectoryName(destinationFilePath);
                        if (!Directory.Exists(destinationDirectory))
                        {
                            Directory.CreateDirectory(destinationDirectory);
                        }

                        using (WebClient client = new WebClient())
                        {
                            string localErrorMessage = null;
                            // This handler signals the local complete event only on success.
                            // Errors and cancellations set the caller's cancel event instead,
                            // which is never reset here, so that event stays set after a failed
                            // download.
                            client.DownloadFileCompleted += (s, e) =>
                            {
                                if (!e.Cancelled)
                                {
                                    if (e.Error == null)
                                    {
                                        AddLogMessage(Severity.Debug, s_source, "Downloaded {0}", sourceUri);

                                        // Notify the wait handle for this async operation that the operation is complete
                                        complete.Set();
                                    }
                                    else
                                    {
                                        localErrorMessage =
                                            string.Format(
                                                System.Globalization.CultureInfo.CurrentCulture,
                                                Properties.Resources.FailedToDownloadXY,
                                                Path.GetFileName(sourceUri),
                                                e.Error);
                                        AddLogMessage(Severity.Error, s_source, localErrorMessage);

                                        // Notify the wait handle for this async operation that the operation has been canceled
                                        cancel.Set();
                                    }
                                }
                                else
                                {
                                    AddLogMessage(Severity.Information, s_source, "Download of {0} canceled", sourceUri);

                                    // Notify the wait handle for this async operation that the operation has been canceled
                                    cancel.Set();
                                }
                            };

                            // progress and cancel are used without null checks, so callers must
                            // supply both.
                            client.DownloadProgressChanged += (s, e) =>
                            {
                                progress.Invoke(e);
                            };

                            try
                            {
                                // The returned task is not awaited; the outcome arrives through
                                // DownloadFileCompleted and the two wait handles.
                                client.DownloadFileTaskAsync(sourceUri, destinationFilePath);

                                // Wait for the async operation to complete or be canceled
                                WaitHandle[] handles = new ManualResetEvent[] { cancel, complete };
                                // Index 1 is the complete event. If both are set, WaitAny reports
                                // the lowest index, so a cancellation wins over completion.
                                completed = (WaitHandle.WaitAny(handles) == 1);
                            }
                            finally
                            {
                                // Runs on every exit from the wait, so a transfer still in
                                // progress after a cancel or exception is stopped before the
                                // client is disposed.
                                client.CancelAsync();
                            }

                            // Null after success and after a caller cancellation, so only download
                            // errors set a message.
                            errorMessage = localErrorMessage;
                        }
                    }
                    else
                    {
                        errorMessage = string.Format(
                                System.Globalization.CultureInfo.CurrentCulture,
                                Properties.Resources.FailedToDownloadXTargetFileYAlreadyExists,
                                Path.GetFileName(sourceUri),
                                destinationFilePath);
                        this.AddLogMessage(Severity.Error, s_source, errorMessage);   
                    }
                }
                catch (IOException ex)
                {
                    errorMessage = string.Format(
                            System.Globalization.CultureInfo.CurrentCulture,
                            Properties.Resources.FailedToDownloadXY,
                            Path.GetFileName(sourceUri),
                            ex.Message);
                    this.AddLogMessage(Severity.Error, s_source, errorMessage);
                }
                catch (UnauthorizedAccessException ex)
                {
                    errorMessage = string.Format(
                            System.Globalization.CultureInfo.CurrentCulture,
                            Properties.Resources.FailedToDownloadXY,
                            Path.GetFileName(sourceUri),
                            ex.Message);
                    this.AddLogMessage(Severity.Error, s_source, errorMessage);
                }
                catch (WebException ex)
                {
                    errorMessage = string.Format(
                            System.Globalization.CultureInfo.CurrentCulture,
                            Properties.Resources.FailedToDownloadXY,
                            Path.GetFileName(sourceUri),
                            ex.Message);
                    this.AddLogMessage(Severity.Error, s_source, errorMessage);
                }
                catch (InvalidOperationException ex)
                {
                    errorMessage = string.Format(
                            System.Globalization.CultureInfo.CurrentCulture,
                            Properties.Resources.FailedToDownloadXY,
                            Path.GetFileName(sourceUri),
                            ex.Message);
                    this.AddLogMessage(Severity.Error, s_source, errorMessage);
                }
            }

            return completed;
        }

        /// <summary>
        /// Attempts to downloads a XAML file
        /// </summary>
        /// <typeparam name="T">The downloaded item type</typeparam>
        /// <param name="sourceUri">URI to the XAML file</param>
        /// <param name="item">The downloaded item</param>
        /// <returns>True if the file was downloaded; otherwise, false.</returns>
        /// <remarks>Downloading a non-existent file will result in a true result but with the item being null.</remarks>
        public bool TryDownloadXamlBlob<T>(string sourceUri, out T item) where T : class
        {
            bool result = false;
            item = null;

            try
            {
                // TLS 1.2
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                var request = WebRequest.Create(sourceUri);
                using (var response = request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    using (var buffer = new MemoryStream())
                    {
                        // The response is buffered so it can be read twice, once for the type
                        // check and once for loading. Position is rewound before each pass.
                        stream.CopyTo(buffer);
                        buffer.Position = 0;
                        // The check runs before XamlReader.Load, so content with a disallowed type
                        // is rejected before any object is created.
                        EnsureContentTypes(buffer, typeof(T).Assembly);
                        buffer.Position = 0;
                        // A result of another type throws InvalidCastException, handled below as a
                        // failure with item left null.
                        item = (T)XamlReader.Load(buffer);
                        result = true;
                    }
                }
            }
            catch (WebException ex)
            {
                // A 404 counts as success with item null, so a missing file is told apart from
                // other failures, which return false.
                if (ex.Response is HttpWebResponse httpWebResponse && httpWebResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    // Leave the item null
                    result = true;
                    this.AddLogMessage(Severity.Warning, s_source, "Failed to download {0} ({1})", sourceUri, ex.Message);
                }
                else
                {
                    this.AddLogMessage(Severity.Error, s_source, "Failed to download {0} ({1})", sourceUri, ex.Message);
                }
            }
            catch (System.Security.SecurityException ex)
            {
                this.AddLogMessage(Severity.Error, s_source, "Failed to download {0} ({1})", sourceUri, ex.Message);
            }
            catch (XmlException ex)
            {
                this.AddLogMessage(Severity.Error, s_source, "Failed to decode content from {0} ({1})", sourceUri, ex.Message);
            }
            catch (XamlParseException ex)
            {
                this.AddLogMessage(Severity.Error, s_source, "Failed to decode content from {0} ({1})", sourceUri, ex.Message);
            }
            catch (System.Xaml.XamlException ex)
            {
                this.AddLogMessage(Severity.Error, s_source, "Failed to decode content from {0} ({1})", sourceUri, ex.Message);
            }
            catch (InvalidCastException ex)
            {
                this.AddLogMessage(Severity.Error, s_source, "Downloaded content from {0} was not of the expected type ({1})", sourceUri, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Adds a message to the log
        /// </summary>
        /// <param name="severity">The severity level</param>
        /// <param name="source">The source of the log message</param>
        /// <param name="description">A description of the log message</param>
        /// <param name="parameterValues">The parameters of the log message</param>
        private void AddLogMessage(Severity severity, string source, string description, params object[] parameterValues)
        {
            // The log delegate is optional; with none, messages are dropped.
            m_log?.Invoke(severity, source, description, parameterValues);
        }

        /// <summary>
        /// Verifies that XAML content only creates objects of the expected assembly or simple values
        /// </summary>
        /// <param name="stream">The XAML content</param>
        /// <param name="contentAssembly">The assembly that defines the expected content types</param>
        private static void EnsureContentTypes(Stream stream, System.Reflection.Assembly contentAssembly)
        {
            // CloseInput is false so the caller's buffer stays open for the second read. DTDs are
            // ignored and no resolver is set, so no external entities are fetched.
            var xmlSettings = new XmlReaderSettings { CloseInput = false, DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (var xmlReader = XmlReader.Create(stream, xmlSettings))
            using (var reader = new System.Xaml.XamlXmlReader(xmlReader, XamlReader.GetWpfSchemaContext()))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == System.Xaml.XamlNodeType.StartObject)
                    {
                        var type = reader.Type.UnderlyingType;
                        // Only types from the expected assembly, primitive types and string may be
                        // created. A type the schema cannot resolve has no underlying type and is
                        // rejected too. Types such as decimal or DateTime are not primitive and
                        // fail the check.
                        if (type == null || (type.Assembly != contentAssembly && !type.IsPrimitive && type != typeof(string)))
                        {
                            throw new XamlParseException(string.Format(
                                System.Globalization.CultureInfo.InvariantCulture, "Type {0} is not permitted", reader.Type.Name));
                        }
                    }
                    else if (reader.NodeType == System.Xaml.XamlNodeType.StartMember &&
                        (reader.Member == System.Xaml.XamlLanguage.FactoryMethod || reader.Member == System.Xaml.XamlLanguage.Arguments))
                    {
                        // x:FactoryMethod and x:Arguments are refused because they build objects
                        // through method calls or non-default constructors rather than plain
                        // property setting.
                        throw new XamlParseException(string.Format(
                            System.Globalization.CultureInfo.InvariantCulture, "Member {0} is not permitted", reader.Member.Name));
                    }
                }
            }
        }
    }
}
