/*
 * Builds the prompt text that tells the user how many license confirmation files are ready to
 * send, and handles the prompt's two buttons. Both commands raise CloseRequested so that the
 * hosting window, which subscribes to it, can close itself. Opening the folder first launches
 * Explorer on the stored path, and skips that step when the path is null or empty.
 */
using System;
using System.Diagnostics;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
    internal class UpdateFilesPromptViewModel : NotificationObject
    {

        #region Constructor
        private readonly string m_updateFilesDirectory;
        public UpdateFilesPromptViewModel(int fileCount, string folderPath)
        {
            FileCount = fileCount;
            m_updateFilesDirectory = folderPath;
            OpenFolderCommand = new ParameterlessCommand(OpenFolder);
            CloseCommand = new ParameterlessCommand(CloseWindow);
        }

        #endregion

        #region Notification Property Accessors
        public int FileCount { get; }

        public event EventHandler CloseRequested;

        public ParameterlessCommand OpenFolderCommand { get; }
        public ParameterlessCommand CloseCommand { get; }

        public string UpdateFilesMessage
        {
            get
            {
                // The wording follows FileCount: with 1 it reads "1 license confirmation file is
                // ready... send this C2V file", while 0 or 3 take files/are/these.
                var message =
                    $"{FileCount} license confirmation {m_fileWord} {m_verb} ready for processing.\n" +
                    $"Please send {m_demonstrative} C2V {m_fileWord} to customer service to complete the update.";
                return message;
            }
        }
        #endregion


        #region Command handlers

        private void OpenFolder()
        {
            if (!string.IsNullOrEmpty(m_updateFilesDirectory)) { Process.Start("explorer.exe", m_updateFilesDirectory); }
            // The prompt closes even when no folder was given.
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        private void CloseWindow()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Implementation
        /// <summary>
        /// Only a count of exactly one is singular, so zero and negative counts read as plural.
        /// </summary>
        private string m_fileWord => FileCount == 1 ? "file" : "files";
        private string m_demonstrative => FileCount == 1 ? "this" : "these";
        private string m_verb => FileCount == 1 ? "is" : "are";
        #endregion
    }
}
