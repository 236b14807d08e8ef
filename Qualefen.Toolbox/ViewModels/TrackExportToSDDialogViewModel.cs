/*
 * Exports one track as GPX files to the root of a removable drive and backs a dialog with Export
 * and Close commands. The list of ready removable drives is read once, on first access, and the
 * first drive is preselected. Export builds two paths on the selected drive and asks for
 * confirmation through a resolved ConfirmationDialogViewModel when the per-track file already
 * exists. It then writes both files and gathers any failures into ErrorMessage. The dialog is
 * closed through the owning TracksViewModel only when both writes succeed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Qualefen.Toolbox.Tracks;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Unity;

namespace Qualefen.Toolbox.ViewModels
{
    public class TrackExportToSDDialogViewModel : NotificationObject, IDisposable
    {
        #region Constants and Fields

        private const string s_trackFileExtension = ".gpx";
        /// <summary>
        /// Combined with the drive root, this yields a file literally named ".map.gpx" at the top
        /// of the drive, written next to the per-track file with the same map content.
        /// </summary>
        private const string s_pdr1TrackMapFileName = ".map.gpx";

        private readonly IUnityContainer m_container;
        private readonly TracksViewModel m_tracksViewModel;

        private readonly Track m_track;

        private string m_errorMessage;

        /// <summary>
        /// Stays null until RemovableDrives is first read and is never refreshed afterwards, so a
        /// drive inserted later does not appear while this view model lives.
        /// </summary>
        private List<DriveInfo> m_removableDrives;

        #endregion

        #region Constructors and Destructors

        public TrackExportToSDDialogViewModel(IUnityContainer container, TracksViewModel tracksViewModel, Track track)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            if (tracksViewModel == null)
            {
                throw new ArgumentNullException("tracksViewModel");
            }

            if (track == null)
            {
                throw new ArgumentNullException("track");
            }

            m_container = container;
            m_tracksViewModel = tracksViewModel;
            m_track = track;

            // Export is enabled only when at least one ready removable drive was found; Close
            // needs no guard.
            ExportCommand = new DelegateCommand(Export, CanExport);
            CloseCommand = new DelegateCommand(Close);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return m_track.Name; }
        }

        public bool AnyRemovableDrives
        {
            // Reading this fills the drive cache and sets the default selection as a side effect.
            get { return RemovableDrives.Any(); }
        }

        public IEnumerable<DriveInfo> RemovableDrives
        {
            get
            {
                if (m_removableDrives == null)
                {
                    m_removableDrives = DriveInfo.GetDrives().Where(d => (d.DriveType == DriveType.Removable) && d.IsReady).ToList();
                    // The selection is set only here, on the first fill, so it is null when no
                    // drive qualifies and a later user choice is not overwritten.
                    SelectedDrive = m_removableDrives.FirstOrDefault();
                }

                return m_removableDrives;
            }
        }

        public DriveInfo SelectedDrive { get; set; }

        public string ErrorMessage
        {
            get { return m_errorMessage; }
            private set
            {
                // The ordinal comparison avoids redundant change notifications, so setting null
                // over null raises nothing.
                if (string.Equals(value, m_errorMessage, StringComparison.Ordinal) == false)
                {
                    m_errorMessage = value;
                    RaisePropertyChanged(() => ErrorMessage);
                }
            }
        }

        #endregion

        #region Methods

        private void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Each invalid character becomes '_' one for one, so the length is kept: "Spa: GP" becomes
        /// "Spa_ GP".
        /// </summary>
        internal static string ToValidFileName(string name)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalidChars.Contains(c) ? '_' : c).ToArray());
        }

        #endregion

        #region Commands

        public DelegateCommand ExportCommand { get; private set; }

        private bool CanExport()
        {
            // Checks only that the drive list is non-empty.
            return RemovableDrives.Any();
        }

        private void Export()
        {
            // Clears any error from an earlier attempt so the message reflects only this run.
            ErrorMessage = null;

            if (CanExport())
            {
                string pdr1TrackFilePath = Path.Combine(SelectedDrive.RootDirectory.Name, s_pdr1TrackMapFileName);
                // For track "Monza" on drive E this gives "E:\Monza.gpx"; characters of the track
                // name that are not allowed in file names are replaced by '_'.
                string pdr2TrackFilePath = Path.Combine(
                    SelectedDrive.RootDirectory.Name,
                    string.Format(CultureInfo.InvariantCulture, "{0}{1}", ToValidFileName(m_track.Name), s_trackFileExtension));

                // Only an existing per-track file triggers the confirmation; an existing
                // ".map.gpx" is replaced without asking.
                if (File.Exists(pdr2TrackFilePath))
                {
                    ConfirmationDialogViewModel confirmationDialogViewModel = m_container.Resolve<ConfirmationDialogViewModel>();

                    string caption = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Caption_ConfirmOverwriteTrack, m_track.Name);

                    confirmationDialogViewModel.ConfirmOperation(
                        Properties.Resources.Title_ConfirmOverwriteTrack,
                        caption,
                        new[]
                        {
                            new ConfirmationAction
                            {
                                // Writing is deferred to this action, and Cancel does nothing,
                                // which leaves the dialog open.
                                ButtonContent = Properties.Resources.Ok,
                                Action = () => ExportTrackFiles(pdr2TrackFilePath, pdr1TrackFilePath)
                            },
                            new ConfirmationAction { ButtonContent = Properties.Resources.Cancel, Action = () => { } }
                        });

                    // Returning here leaves the export to the confirmation's Ok action, so the
                    // files are not written twice.
                    return;
                }

                ExportTrackFiles(pdr2TrackFilePath, pdr1TrackFilePath);
            }
        }

        private void ExportTrackFiles(string pdr2TrackFilePath, string pdr1TrackFilePath)
        {
            var errorStringBuilder = new StringBuilder();

            ExportTrackFile(pdr2TrackFilePath, errorStringBuilder);
            // The map file is attempted even when the first write failed, and each failure adds
            // its own line.
            ExportTrackFile(pdr1TrackFilePath, errorStringBuilder);

            // An empty builder means both writes succeeded, since ExportTrackFile appends only on
            // failure.
            if (errorStringBuilder.Length == 0)
            {
                Close();
                return;
            }

            ErrorMessage = errorStringBuilder.ToString();
        }

        private void ExportTrackFile(string filePath, StringBuilder errorStringBuilder)
        {
            string errorMessage = null;
            try
            {
                // Deletes first so File.Create starts from an empty file and any delete failure
                // surfaces in the handlers below.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                using (Stream filestream = File.Create(filePath))
                {
                    GpxTrack.SaveMarlinTrackMap(m_track, filestream);
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Whether the file is still there tells a failed overwrite of an existing file
                // apart from lacking permission to create a new one.
                if (File.Exists(filePath))
                {
                    errorMessage =
                        string.Format(CultureInfo.CurrentCulture, TracksResources.Error_FailedToOverwrite, filePath);
                }
                else
                {
                    errorMessage =
                        string.Format(
                            CultureInfo.CurrentCulture,
                            TracksResources.Error_InsufficientPermissionsToSave,
                            filePath);
                }
            }
            catch (IOException ioException)
            {
                // Other I/O failures, such as a full or removed drive, include the exception text
                // in the message.
                errorMessage =
                    string.Format(
                        CultureInfo.CurrentCulture, TracksResources.Error_FailedToSave, filePath, ioException.Message);
            }

            if (errorMessage != null)
            {
                errorStringBuilder.AppendLine(errorMessage);
            }
        }

        #endregion

        #region Close Command

        public DelegateCommand CloseCommand { get; private set; }

        private void Close()
        {
            // Closing is left to the owning view model, which hides the dialog.
            m_tracksViewModel.HideTrackExportToSDDialogCommand.Execute();
        }

        #endregion
    }
}
