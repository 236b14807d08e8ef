using System;
using System.IO;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
    /// <summary>
    /// Checks for, downloads and installs new releases of one application. The update list is
    /// read from "downloads/Updates/&lt;folder&gt;/Updates.xaml" below the UpdatesDownloadRoot
    /// setting and cached in the release folder.
    /// </summary>
    public class ApplicationUpdatesService : UpdatesService
    {
        private const string s_logSource = "ApplicationUpdatesService";
        private const string s_cacheFileName = "ApplicationUpdate.bin";
        private const string s_updatesFileName = "Updates.xaml";

        /// <param name="applicationName">The name of the application in the update list; also the title</param>
        /// <param name="currentVersion">The running version of the application</param>
        /// <param name="isBeta">Whether the running version is a beta</param>
        /// <param name="releaseFolder">The folder holding the cached update list</param>
        /// <param name="azureStorageFolder">The folder of the application below downloads/Updates/</param>
        public ApplicationUpdatesService(string applicationName, Version currentVersion, bool isBeta, string releaseFolder, string azureStorageFolder, IWebOperations webOperations, IFileOperations fileOperations, ILogWriter logWriter)
            : base(applicationName, webOperations, fileOperations, s_logSource, logWriter)
        {
            CurrentApplicationVersion = currentVersion;
            CurrentApplicationIsBeta = isBeta;
            Initialize(new AvailableApplicationUpdates(
                applicationName,
                currentVersion,
                true,
                ApplicationUpdateSettings.Instance.UpdatesDownloadRoot + AzureUpdatesPathBase + azureStorageFolder + "/" + s_updatesFileName,
                Path.Combine(releaseFolder, s_cacheFileName),
                webOperations,
                fileOperations,
                logWriter));
        }

        public Version CurrentApplicationVersion { get; }

        public bool CurrentApplicationIsBeta { get; }
    }
}
