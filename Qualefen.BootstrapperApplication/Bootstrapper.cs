namespace Qualefen.BootstrapperApplication
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using Qualefen.BootstrapperApplication.Properties;

    /// <summary>
    /// The class used to bootstrap the user interface.
    /// </summary>
    public class Bootstrapper : BootstrapperApplication
    {
        /// <summary>
        /// The default theme URI.
        /// </summary>
        private static readonly Uri s_defaultTheme = new Uri(@"/Qualefen.BootstrapperApplication;component/Theme.xaml", UriKind.Relative);

        /// <summary>
        /// The default license agreement resource.
        /// </summary>
        private static readonly Uri s_defaultLicenseAgreement = new Uri(@"/Qualefen.BootstrapperApplication;component/licence.rtf", UriKind.Relative);

        /// <summary>
        /// Empty list used when there are no additional component properties.
        /// </summary>
        private static readonly IEnumerable<string> s_emptyAdditionalComponentProperties = new List<string>();

        /// <summary>
        /// Initializes a new instance of the Bootstrapper class.
        /// </summary>
        protected Bootstrapper()
        {
            // Licence display defaults to on, so a subclass that sets nothing gets the embedded
            // licence document in the view model.
            ShowLicenceAgreement = true;
        }

        /// <summary>
        /// Gets the uri for the UI theme.
        /// </summary>
        protected Uri Theme { get; set; }

        /// <summary>
        /// Gets the title for the installation.
        /// </summary>
        protected string TitleProperty { get; set; }

        /// <summary>
        /// Gets the subtitle for the installation.
        /// </summary>
        protected string SubtitleProperty { get; set; }

        /// <summary>
        /// Gets the license agreement resource uri.
        /// </summary>
        protected Uri LicenseAgreement { get; set; }

        /// <summary>
        /// Gets the online license agreement.
        /// </summary>
        protected string OnlineLicenseAddress { get; set; }

        /// <summary>
        /// Gets or sets the whether or not to display the license.
        /// </summary>
        protected bool ShowLicenceAgreement { get; set; }

        /// <summary>
        /// Gets the version format for when there is no service release.
        /// </summary>
        protected string VersionFormatWithoutServiceRelease { get; set; }

        /// <summary>
        /// Gets the version format for when there is a service release.
        /// </summary>
        protected string VersionFormatWithServiceRelease { get; set; }

        /// <summary>
        /// Gets or sets OnlinePrivacyPolicy
        /// </summary>
        protected string OnlinePrivacyPolicyAddress { get; set; }

        /// <summary>
        /// Gets the additional component properties to display in the first page.
        /// </summary>
        protected virtual IEnumerable<string> AdditionalComponentProperties
        {
            // Derived bootstrappers override this to add entries; the base returns one shared
            // empty list that is never written to.
            get { return s_emptyAdditionalComponentProperties; }
        }

        /// <summary>
        /// Runs the bootstrapper application.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel,System.String)", Justification = "These are internal log messages used for debugging customer installation problems")]
        protected override void Run()
        {

            Engine.Log(LogLevel.Verbose, "Started the Qualefen Bootstrapper.");

            // The model is created before detection and parsing so it exists for every display
            // mode, including silent runs, where no view is ever attached to it.
            var model = new Model(this);
            RootView view = null;
            
            // Always perform detection
            Engine.Detect();            

            // Arguments are copied into engine string variables after Detect is called; Detect is
            // asynchronous, so detection results and these overrides may arrive in either order.
            ParseCommandLineArguments();

            // Passive and None fall straight through to the dispatcher loop with no window, so
            // something outside this method must end that loop for the run to finish.
            switch (Command.Display)
            {
                case Display.Passive:
                case Display.None:
                    Engine.Log(LogLevel.Verbose, "Not displaying UI.");
                    break;

                case Display.Full:
                case Display.Embedded:

                    Engine.Log(LogLevel.Verbose, "Creating the UI.");

                    // An empty or null custom format falls back to the resource format, so a
                    // subclass cannot blank the version line by setting an empty string.
                    string versionFormatWithoutServiceRelease = string.IsNullOrEmpty(VersionFormatWithoutServiceRelease) ? Resources.VersionWithoutServiceRelease : VersionFormatWithoutServiceRelease;
                    string versionFormatWithServiceRelease = string.IsNullOrEmpty(VersionFormatWithServiceRelease) ? Resources.VersionWithServiceRelease : VersionFormatWithServiceRelease;

                    Uri licenseAgreement = null;
                    string onlineLicenseAddress = null;
                    // With the licence shown, the local resource defaults to the embedded file
                    // while the online address may stay null. With it hidden, no local resource is
                    // passed and the online value falls back to a resource message.
                    if (ShowLicenceAgreement)
                    {
                        licenseAgreement = LicenseAgreement ?? s_defaultLicenseAgreement;
                        onlineLicenseAddress = OnlineLicenseAddress;
                    }
                    else
                    {
                        onlineLicenseAddress = OnlineLicenseAddress ?? Resources.MissingLicenceAgreement;
                    }


                    //Add the content we need to the view model
                    RootViewModel viewModel = new RootViewModel(
                        model,
                        versionFormatWithoutServiceRelease,
                        versionFormatWithServiceRelease,                        
                        AdditionalComponentProperties,
                        licenseAgreement,
                        onlineLicenseAddress,
                        TitleProperty,                        
                        SubtitleProperty,
                        OnlinePrivacyPolicyAddress);

                    // The view is built before the theme is loaded, because the theme is merged
                    // into this view's own resources rather than the application's.
                    view = new RootView(viewModel);

                    try
                    {
                        if (Theme != null)
                        {
                            Engine.Log(LogLevel.Verbose, "Using custom theme.");
                        }
                        else
                        {
                            Engine.Log(LogLevel.Verbose, "Using default theme.");
                            // Theme is written back here, so once this runs, the property holds
                            // the default URI.
                            Theme = s_defaultTheme;
                        }

                        // Load the theme.
                        var themeDictionary = Application.LoadComponent(Theme) as ResourceDictionary;
                        // If LoadComponent returns something other than a ResourceDictionary, the
                        // cast yields null and Add throws, which sends control to the catch below.
                        view.Resources.MergedDictionaries.Add(themeDictionary);
                    }
                    catch (Exception e)
                    {
                        Engine.Log(LogLevel.Error, "Error Loading UI Theme: " + e.Message);
                        // A theme failure quits with -1 and returns before CloseSplashScreen and
                        // Dispatcher.Run, so the view is never shown and model.ExitCode is not
                        // used.
                        Engine.Quit(-1);
                        return;
                    }

                    Engine.Log(LogLevel.Verbose, "Displaying UI.");
                    view.Show();
                    // The view is shown before the model receives it, so the window is already
                    // visible when the model first refers to it.
                    model.SetView(view);

                    break;

                default:
                    Engine.Log(LogLevel.Error, "Unknown Display type encountered.");                    
                    break;
            }

            Engine.CloseSplashScreen();
            // This blocks until the dispatcher is shut down; the completion log and Quit below
            // only run after that.
            Dispatcher.Run();

            Engine.Log(LogLevel.Verbose, "Completed the Qualefen Bootstrapper.");

            // The exit code comes from the model, so outcomes set during the dispatcher loop reach
            // the engine here.
            Engine.Quit(model.ExitCode);
        }

        /// <summary>
        /// Extracts the command arguments and puts them into the engine's string variables.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel,System.String)")]
        private void ParseCommandLineArguments()
        {
            string[] arguments = Command.GetCommandLineArgs();
            if (arguments != null && arguments.Any())
            {
                // Only arguments containing '=' are treated as assignments, and only the first '='
                // splits name from value. For example, "foo = a=b" sets FOO to "a=b".
                foreach (string argument in arguments.Where(arg => arg.Contains("=") ))
                {
                    int index = argument.IndexOf("=", StringComparison.Ordinal);

                    // Always make variable names upper case for better matching
                    string variableName = argument.Substring(0, index).Trim().ToUpper(CultureInfo.CurrentCulture);
                    string variableValue = argument.Substring(index + 1).Trim();
                    // Only variables the engine already knows are set. Unknown names are logged as
                    // errors and ignored, never created.
                    if (Engine.StringVariables.Contains(variableName))
                    {
                        Engine.StringVariables[variableName] = variableValue;
                    }
                    else
                    {
                        Engine.Log(LogLevel.Error, string.Format(CultureInfo.CurrentCulture, "No variable with the name {0} was found.", variableName));
                    }
                }
            }
        }

    }
}
