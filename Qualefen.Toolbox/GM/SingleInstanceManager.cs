using Microsoft.VisualBasic.ApplicationServices;

namespace Qualefen.Toolbox.GM
{
    /// <summary>
    /// Generic over the application type so the single-instance plumbing stays separate from the
    /// app; TApp needs a parameterless constructor because it is created here on first launch.
    /// </summary>
    public class SingleInstanceManager<TApp> : WindowsFormsApplicationBase where TApp : Qualefen.Toolbox.Infrastructure.IApplication, new()
    {

        private TApp m_app;


        public SingleInstanceManager()
        {
            // Makes later launches raise OnStartupNextInstance in this process instead of starting
            // a second copy.
            base.IsSingleInstance = true;
        }

        protected override bool OnStartup(StartupEventArgs eventArgs)
        {
            // First time app is launched
            m_app = new TApp();

            if (m_app.VerifyAndUpgradeConfigFile())
            {
                // Everything is okay, run app
                m_app.Run();
            }
            else
            {
                // There could be a problem with the config file, show a msgbox
                // and shutdown
                System.Windows.MessageBox.Show(Qualefen.Toolbox.Properties.Resources.ConfigFileError);
            }

            // Returning false shuts down the app
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            base.OnStartupNextInstance(eventArgs);
            // Bring app to the front
            if (m_app != null)
            {
                // Runs only once OnStartup has created the app, so an early second launch is
                // ignored.
                m_app.Activate();
            }
        }
    }
}
