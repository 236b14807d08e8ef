using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;
using DordaVio;
using DordaVio.Diagnostics;
using System;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Markup;

namespace Qualefen.SoftwareLicensing.Configuration
{
    /// <summary>
    /// App (entry point and application-wide resources).
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private XmlLogWriter m_logWriter;

        private const string s_applicationName = "Software Licensing Configurator";
        private const string s_source = "Application";

        // Performs the initialization required for the application.
        //
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Configure the WPF application to use the current culture.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(
                    XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

            // Determine the application version.
            string configurationApplicationName;
            string configurationCompany;
            string configurationApplicationVersion;
            string configurationCopyright;
            VersionInfoHelper.GetVersionInfo(Assembly.GetExecutingAssembly(), out configurationApplicationName, out configurationCompany, out configurationApplicationVersion, out configurationCopyright);
            // The invariant culture keeps the format fixed, e.g. "Software Licensing Configurator
            // 1.2.3".
            string versionedApplicationName = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", s_applicationName, configurationApplicationVersion);

            // Create a logger:
            m_logWriter = new XmlLogWriter(s_applicationName, versionedApplicationName, true);

            // Start logging.
            Log.Start();
            Log.Add(Severity.Information, s_source, "Application started.");
            // Log the the application name and version.
            Log.Add(Severity.Information, s_source, versionedApplicationName);

            // Each name is logged only if it is registered as a service; otherwise nothing is
            // written.
            LogServiceVersionInfo("hasplms");
            LogServiceVersionInfo("Sentinel LDK License Manager");
        } // Application_Startup()

        /// <summary>
        /// base.OnStartup raises the Startup event, so Application_Startup and Log.Start run only
        /// after the splash screen step below.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            if (!Debugger.IsAttached)
            {
                // Check if "/nologo" is specified on an command.
                if ((e == null) || (!e.Args.Contains("/nologo")))
                {
                    // Display splash screen.
                    Log.Add(Severity.Debug, s_source, "Showing splash screen");
                    SplashScreen splashScreen = new SplashScreen("Resources/Images/Splash.png");
                    // The splash closes by itself once the main window has loaded, and stays
                    // topmost until then.
                    splashScreen.Show(true, true);
                }
            }
            base.OnStartup(e);
        } // OnStartup

        protected override void OnExit(ExitEventArgs e)
        {
            // Stop logging
            Log.Add(Severity.Information, s_source, "Application closed");
            // The closing message is added and the log ended before the writer is disposed;
            // disposing first would leave Log.End without its writer.
            Log.End();

            if (m_logWriter != null)
            {
                m_logWriter.Dispose();
                m_logWriter = null;
            }

            base.OnExit(e);
        }


        /// <summary>
        /// Logs version information for the service with the specified name.
        /// </summary>
        /// <param name="serviceName">Service name</param>
        private static void LogServiceVersionInfo(string serviceName)
        {
            string executablePath = GetExecutablePathForService(serviceName);

            if (!string.IsNullOrEmpty(executablePath))
            {
                LogFileVersionInfo(serviceName, executablePath);
            }
        }


        /// <summary>
        /// Logs version information for the specified file.
        /// </summary>
        /// <param name="name">File name</param>
        /// <param name="filePath">File path</param>
        private static void LogFileVersionInfo(String name, String filePath)
        {
            FileVersionInfo versionInfo = null;

            try
            {
                // A missing or unreadable file throws here; only a warning is logged and the
                // version is skipped.
                versionInfo = FileVersionInfo.GetVersionInfo(filePath);
            }
            catch (Exception ex)
            {
                Log.Add(Severity.Warning, s_source, "Failed to determine " + name + " version");
                Log.Add(s_source, ex);
            }

            if (versionInfo != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("File:            " + versionInfo.FileName);
                sb.AppendLine("FileVersion:     " + versionInfo.FileVersion);
                sb.AppendLine("FileDescription: " + versionInfo.FileDescription);
                sb.AppendLine("Product:         " + versionInfo.ProductName);
                sb.AppendLine("ProductVersion:  " + versionInfo.ProductVersion);

                // The output is the service name, a line break, then the five labelled lines.
                Log.Add(Severity.Information, s_source, string.Format("{0}:\r\n{1}", name, sb));
            }
        }


        /// <summary>
        /// Returns the path of the executable for the service with the given
        /// name.
        /// </summary>
        /// <param name="serviceName">Service name</param>
        private static string GetExecutablePathForService(string serviceName)
        {
            // Look up path in registry
            string executablePath = null;
            string keyPath = @"SYSTEM\CurrentControlSet\Services\" + serviceName;

            try
            {
                using (RegistryKey serviceRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(keyPath))
                {
                    // A null key means the service is not installed, so null is returned.
                    if (serviceRegistryKey != null)
                    {
                        // If ImagePath is absent, ToString throws; the catch below logs a warning
                        // and null is returned.
                        string binaryPath = serviceRegistryKey.GetValue("ImagePath").ToString();

                        // Strip everything after path to executable.
                        // If number of spaces and flags changes, this
                        // will need to be updated...
                        if (binaryPath.StartsWith("\""))
                        {
                            // A value such as "\"C:\Program Files\X\svc.exe\" -run" yields
                            // C:\Program Files\X\svc.exe; unquoted values are used whole.
                            binaryPath = Regex.Match(binaryPath, "\"([^\"]+)\"").Groups[1].Value;
                        }

                        // Paths stored as %SystemRoot%\... must be expanded before FileVersionInfo
                        // can open them.
                        executablePath = Environment.ExpandEnvironmentVariables(binaryPath);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Add(Severity.Warning, s_source,
                    "Failed to determine executable path for " + serviceName + " service");
                Log.Add(s_source, ex);
            }

            return executablePath;
        }
    } // class App
} // namespace Qualefen.SoftwareLicensing.Configuration
