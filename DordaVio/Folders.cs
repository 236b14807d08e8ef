using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace DordaVio
{
    /// <summary>
    /// Resolves the product's folder tree under the root of the Windows system drive and wraps the
    /// shell's known-folder lookup; every path is built from the constants declared in this class.
    /// </summary>
    public static class Folders
    {
        #region ApplicationFolder enumeration
        // Defines common know folders within "DordaVio" folder.
        public enum ApplicationFolder
        {
            /// <summary>
            /// Root is the application's own folder with no sub-folder appended.
            /// </summary>
            Root,
            Logs,
            Settings,
            BugReports,
            Temp
        }
        #endregion

        #region SpecialFolder enumeration
        // Defines common know folders within windows directory tree.
        public enum SpecialFolder
        {
            /// <summary>
            /// Resolves to the "DordaVio" folder at the root of the system drive.
            /// </summary>
            DordaVio,             // Local machine's "DordaVio" folder
            LoggedData              // Local machine's "DordaVio\Logged Data" folder
        }
        #endregion

        #region Private members
        private const string m_rootPath = "DordaVio";
        #endregion

        #region Public methods

        /// <summary>
        /// Returns the path without creating the folder, so the folder may not exist yet.
        /// </summary>
        public static string GetFolderPath(SpecialFolder folder)
        {
            return GetFolderPath(folder, false);
        }

        public static string GetApplicationFolderPath(string applicationName, ApplicationFolder subFolder)
        {
            return GetApplicationFolderPath(applicationName, subFolder, false);
        }

        public static string GetApplicationFolderPath(string applicationName)
        {
            return GetApplicationFolderPath(applicationName, ApplicationFolder.Root, false);
        }

        /// <summary>
        /// The drive comes from the system folder, so the product root always sits on the drive
        /// that holds Windows, whatever the current directory is.
        /// </summary>
        public static string GetFolderPath(SpecialFolder folder, bool create)
        {
            // Get the Windows drive (i.e. "C:\")
            string sysPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // Unix (Mono) has no Windows system folder: the product folder then sits in the user's
            // local application data folder instead of at the root of the drive.
            bool unix = string.IsNullOrEmpty(sysPath) && Environment.OSVersion.Platform == PlatformID.Unix;
            // An empty system path would make Path.GetPathRoot return nothing usable, so this
            // fails early instead of building a relative path.
            if (string.IsNullOrEmpty(sysPath) && !unix)
                throw new InvalidOperationException("Could not determine Windows system folder");

            // Determine drive letter
            string rootDrive = unix ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) : Path.GetPathRoot(sysPath);

            // Build the DordaVio path
            string rootPath = Path.Combine(rootDrive, m_rootPath);

            // Set filePath based of folder
            string filePath;
            switch (folder)
            {
                case SpecialFolder.DordaVio:
                    filePath = rootPath;
                    break;
                case SpecialFolder.LoggedData:
                    // For example, with Windows on drive C the result is "C:\DordaVio\Logged
                    // Data".
                    filePath = Path.Combine(rootPath, m_loggedData);
                    break;
                default:
                    // Reached only by an enum value cast from an integer outside the declared
                    // members.
                    throw new ArgumentException("Unrecognized folder", "folder");
            }

            // Create folder if needed
            if (create && !Directory.Exists(filePath))
                Directory.CreateDirectory(filePath);

            return filePath;
        }

        // Get the root folder for the application by name
        public static string GetApplicationFolderPath(string applicationName, ApplicationFolder subFolder, bool create)
        {
            // Passing create through means the product root is created before the application
            // folder beneath it.
            string filePath = GetFolderPath(SpecialFolder.DordaVio, create);

            // Never true in practice, because GetFolderPath throws instead of returning an empty
            // path.
            if (string.IsNullOrEmpty(filePath))
                throw new InvalidOperationException("Could not determine root path");

            // Create application sub-folder path
            filePath = Path.Combine(filePath, applicationName);

            // Set filePath based of subfolder
            switch (subFolder)
            {
                case ApplicationFolder.Logs:
                    filePath = Path.Combine(filePath, m_logs);
                    break;
                case ApplicationFolder.Settings:
                    filePath = Path.Combine(filePath, m_settings);
                    break;
                case ApplicationFolder.BugReports:
                    filePath = Path.Combine(filePath, m_bugReports);
                    break;
                case ApplicationFolder.Temp:
                    filePath = Path.Combine(filePath, m_temp);
                    break;
                // Root leaves the path at "<root>\<applicationName>".
                case ApplicationFolder.Root:
                    break;
                default:
                    throw new ArgumentException("Invalid folder", "subFolder");
            }

            // Create folder if needed
            if (create && !Directory.Exists(filePath))
                Directory.CreateDirectory(filePath);

            return filePath;
        }

        // Get the root folder for the application by name
        public static string GetApplicationFolderPath(string applicationName, bool create)
        {
            return GetApplicationFolderPath(applicationName, ApplicationFolder.Root, create);
        }

        #region Known folder methods

        /// <summary>
        /// Gets the path for a known folder for the current user.
        /// </summary>
        /// <remarks>This is a wrapper method for SHGetKnownFolderPath. If SHGetKnownFolderPath fails, this method will throw an ExternalException.</remarks>
        /// <param name="knownFolder">The known folder to find.</param>
        /// <returns>The path to the known folder.</returns>
        public static string GetKnownFolderPath(KnownFolder knownFolder)
        {
            return GetKnownFolderPath(knownFolder, false);
        }

        /// <summary>
        /// Gets the path for a known folder.
        /// </summary>
        /// <remarks>This is a wrapper method for SHGetKnownFolderPath. If SHGetKnownFolderPath fails, this method will throw an ExternalException.</remarks>
        /// <param name="knownFolder">The known folder to find.</param>
        /// <param name="defaultUser"><b>true</b> to retrieve the default user's path; otherwise, <b>false</b> to retrieve the current user's path.</param>
        /// <returns>The path to the known folder.</returns>
        public static string GetKnownFolderPath(KnownFolder knownFolder, bool defaultUser)
        {
            // DontVerify returns the path without checking that the folder exists or creating it.
            return GetKnownFolderPath(knownFolder, KnownFolderFlags.DontVerify, defaultUser);
        }

        /// <summary>
        /// Gets the path for a known folder for the current user.
        /// </summary>
        /// <remarks>This is a wrapper method for SHGetKnownFolderPath. If SHGetKnownFolderPath fails, this method will throw an ExternalException.</remarks>
        /// <param name="knownFolder">The known folder to find.</param>
        /// <returns>The default path to the known folder.</returns>
        public static string GetDefaultKnownFolderPath(KnownFolder knownFolder)
        {
            return GetDefaultKnownFolderPath(knownFolder, false);
        }

        /// <summary>
        /// Gets the path for a known folder.
        /// </summary>
        /// <remarks>This is a wrapper method for SHGetKnownFolderPath. If SHGetKnownFolderPath fails, this method will throw an ExternalException.</remarks>
        /// <param name="knownFolder">The known folder to find.</param>
        /// <param name="defaultUser"><b>true</b> to retrieve the default user's path; otherwise, <b>false</b> to retrieve the current user's path.</param>
        /// <returns>The default path to the known folder.</returns>
        public static string GetDefaultKnownFolderPath(KnownFolder knownFolder, bool defaultUser)
        {
            // DefaultPath asks for the folder's default location, ignoring any redirection the
            // user has set.
            return GetKnownFolderPath(knownFolder, KnownFolderFlags.DefaultPath | KnownFolderFlags.DontVerify, defaultUser);
        }

        /// <summary>
        /// Forces the creation of a folder and its parent folders if they do not exist for the current user.
        /// </summary>
        /// <remarks>This is a wrapper method for SHGetKnownFolderPath using the KF_FLAG_CREATE flag. If SHGetKnownFolderPath fails, this method will throw an ExternalException.</remarks>
        /// <param name="knownFolder">The folder to Initialize.</param>
        public static void InitializeKnownFolder(KnownFolder knownFolder)
        {
            InitializeKnownFolder(knownFolder, false);
        }

        /// <summary>
        /// Forces the creation of a folder and its parent folders if they do not exist.
        /// </summary>
        /// <remarks>This is a wrapper method for SHGetKnownFolderPath using the KF_FLAG_CREATE flag. If SHGetKnownFolderPath fails, this method will throw an ExternalException.</remarks>
        /// <param name="knownFolder">The folder to Initialize.</param>
        /// <param name="defaultUser"><b>true</b> to retrieve the default user's path; otherwise, <b>false</b> to retrieve the current user's path.</param>
        public static void InitializeKnownFolder(KnownFolder knownFolder, bool defaultUser)
        {
            // Create together with Init makes the shell create the folder and its parents; the
            // returned path is discarded.
            GetKnownFolderPath(knownFolder, KnownFolderFlags.Init | KnownFolderFlags.Create, defaultUser);
        }

        /// <summary>
        /// Retrieves the path of a known folder using the GUID attached to its enumeration value.
        /// </summary>
        private static string GetKnownFolderPath(KnownFolder knownFolder, KnownFolderFlags flags, bool defaultUser)
        {
            // Starts at a negative value, so a missing field or attribute takes the same throw
            // path as a failed shell call.
            int result = -1;
            IntPtr outPath = IntPtr.Zero;

            // Find the GUID attached to the known folder value
            FieldInfo field = typeof(KnownFolder).GetField(knownFolder.ToString());

            if (field != null)
            {
                KnownFolderAttribute[] attributes = (KnownFolderAttribute[])field.GetCustomAttributes(typeof(KnownFolderAttribute), false);

                if (attributes.Length != 0)
                    result = SHGetKnownFolderPath(new Guid(attributes[0].Guid), (uint)flags, new IntPtr(defaultUser ? -1 : 0), out outPath);
            }

            if (result < 0)
                throw new ExternalException("Failed to retrieve the known folder path. It may not be available on this system.", result);

            // The shell allocates the string buffer; here it is only copied into a managed string.
            return Marshal.PtrToStringUni(outPath);
        }

        #endregion
        #endregion

        #region P/Invoke definitions

        /// <summary>
        /// Returns an HRESULT, where a negative value means failure.
        /// </summary>
        [DllImport("Shell32.dll")]
        private static extern Int32 SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        #endregion

        #region SHGetKnownFolderPath flags

        /// <summary>
        /// The KnownFolderFlags enumeration defines a set of values used with SHGetKnownFolderPath.
        /// </summary>
        [Flags]
        private enum KnownFolderFlags : uint
        {
            /// <summary>
            /// Return a SHITEMID-style ItemIDList.
            /// </summary>
            SimpleIDList = 0x00000100,
            /// <summary>
            /// Return an unparented ItemIDList.
            /// </summary>
            NotParentRelative = 0x00000200,
            /// <summary>
            /// Return the default value for the known folder.
            /// </summary>
            DefaultPath = 0x00000400,
            /// <summary>
            /// Initialize the folder if it is not initialized already and return its path.
            /// </summary>
            Init = 0x00000800,
            /// <summary>
            /// Do not perform alias mapping, even in a safe mode desktop.
            /// </summary>
            NoAlias = 0x00001000,
            /// <summary>
            /// Store the full path without environment variable strings.
            /// </summary>
            DontUnexpand = 0x00002000,
            /// <summary>
            /// Neither verify that the folder exists nor attempt to create it.
            /// </summary>
            DontVerify = 0x00004000,
            /// <summary>
            /// Verify that the folder exists and attempt to create it if it does not.
            /// </summary>
            Create = 0x00008000,
            /// <summary>
            /// Do not redirect to the app container's folder when running in an app container.
            /// </summary>
            NoAppcontainerRedirection = 0x00010000,
            /// <summary>
            /// Only return the alias path.
            /// </summary>
            AliasOnly = 0x80000000
        }

        #endregion

        #region Private members
        // Define common sub-folder names
        private const string m_loggedData = "Logged Data";
        /// <summary>
        /// These names are the sub-folder names used on disk, so changing them moves where existing
        /// data is looked for.
        /// </summary>
        private const string m_logs = "Logs";
        private const string m_settings = "Settings";
        private const string m_bugReports = "Bug Reports";
        private const string m_temp = "Temp";
        #endregion
    }
}
