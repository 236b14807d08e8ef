/*
 * Loads a native library found either next to the executing assembly or in an install directory
 * read from the local-machine registry, then starts and stops it under a reference count. The
 * count lives in AppDomain data rather than a field, so every caller in the domain shares it.
 * AddRef calls Start only on the step from 0 to 1, and Release calls Stop only on the return to 0.
 * Every native call goes through EnsureLoaded, which loads the library once and afterwards reports
 * the cached result.
 */
using System;
using System.Reflection;
using System.IO;
using System.Windows.Media;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    /// Wrapper for async.dll
    /// </summary>
    static class AsyncDll
    {
        // HostVisual-related native methods from async.dll.
        [DllImport(s_dllName)]
        static extern void Start();
        [DllImport(s_dllName)]
        static extern void Stop();
        [DllImport(s_dllName)]
        static extern bool Async_IsBusy();

        /// <summary>
        /// Preloading by full path lets the DllImport entries above, which name the library without
        /// a path, bind to the module already in the process.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern IntPtr LoadLibrary(string dllToLoad);

        /// <summary>
        /// Set once LoadLibrary has been called on an existing file and never cleared; while it
        /// stays false, every EnsureLoaded call repeats the search.
        /// </summary>
        private static bool s_isLoaded;

        private const string s_dllName = "async.dll";
        private const string s_registrySubKey = @"SOFTWARE\DordaVio\Pi Toolbox";
        private const string s_registryInstallDir = "InstallDir";
        private const string s_refCountName = "DordaVio.Toolbox.Async.RefCount";

        public static bool IsAvailable
        {
            get
            {
                bool installDirExists = false;

                try
                {
                    RegistryKey regKey = Registry.LocalMachine.OpenSubKey(s_registrySubKey);
                    // Only the presence of the value is checked, not whether the directory or the
                    // library file exists.
                    if ((regKey != null) && (regKey.GetValue(s_registryInstallDir) != null))
                    {
                        installDirExists = true;
                    }
                }
                catch (ArgumentException)
                {
                    // Ambiguous silence (may not have ready access to these registry
                    // branches, or is invalid).
                }

                return installDirExists;
            }
        }

        public static bool IsBusy
        {
            get 
            { 
                // When the library cannot be found, IsBusy reports false instead of throwing.
                if (!EnsureLoaded()) return false;
                return Async_IsBusy(); 
            }
        }

        static public int AddRef()
        {
            AppDomain ad = AppDomain.CurrentDomain;
            int refCount = 0;
            object refCountObj = ad.GetData(s_refCountName);
            if (refCountObj != null)
            {
                refCount = (int)refCountObj;
            }

            // Example: the first AddRef sees 0, calls Start and stores 1; a second sees 1, skips
            // Start and stores 2. The count still rises when loading fails, so matching Release
            // calls stay balanced.
            if (refCount == 0)
            {
                if (EnsureLoaded())
                {
                    Start();
                }
            }

            refCount++;
            ad.SetData(s_refCountName, refCount);
            return refCount;
        }

        static public int Release()
        {
            AppDomain ad = AppDomain.CurrentDomain;
            int refCount = 0;
            object refCountObj = ad.GetData(s_refCountName);
            if (refCountObj != null)
            {
                refCount = (int)refCountObj;
            }

            refCount--;
            // Example: with a stored count of 2, Release stores 1 and leaves the library running;
            // from 1 it reaches 0 and calls Stop.
            if (refCount == 0)
            {
                // We want to double-check that we've cleaned up all D3D resources
                // before we tear down the D3D process.  Since we also have a .NET
                // finalizer, run the garbage collector to make sure we've cleared
                // any unreferenced textures.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                if (EnsureLoaded())
                {
                    Stop();
                }
            }

            ad.SetData(s_refCountName, refCount);
            return refCount;
        }

        private static bool EnsureLoaded()
        {
            if (!s_isLoaded)
            {
                string dllPath =
                    Path.Combine(
                        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                        s_dllName);

                // if the async folder is not local, load the dll from the install directory
                if (!File.Exists(dllPath))
                {
                    try
                    {
                        RegistryKey regKey = Registry.LocalMachine.OpenSubKey(s_registrySubKey);
                        if (regKey != null)
                        {
                            var regValue = regKey.GetValue(s_registryInstallDir);
                            // A value that is not a string, or is empty, leaves the local path in
                            // place, so the File.Exists check below fails and nothing is loaded.
                            string regDllPath = regValue as string;
                            if (!string.IsNullOrEmpty(regDllPath))
                            {
                                dllPath = Path.Combine(regDllPath, s_dllName);
                            }
                        }
                    }
                    catch (ArgumentException)
                    {
                        // Ambiguous silence
                    }
                }

                if (File.Exists(dllPath))
                {
                    LoadLibrary(dllPath);
                    s_isLoaded = true;
                }
            }

            return s_isLoaded;
        }

    }
}
