/*
 * Lets only one process run: the first launch builds TApp, checks and upgrades its config, then
 * runs it or shows an error, while later launches are handed to this process, which reactivates
 * the running app.
 */
using System;

namespace Qualefen.Toolbox
{
    /// <summary>
    /// Single-instance application host, generic around the IApplication type.
    /// </summary>
    /// 
    /// <typeparam name="TApp">The Application type</typeparam>
    public class SingleInstanceManager<TApp> : Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase
        where TApp: Qualefen.Toolbox.Infrastructure.IApplication, new()
    {
        private TApp m_app;

        public SingleInstanceManager()
        {
            // With this flag set, the base class sends later launches to OnStartupNextInstance
            // instead of starting another process.
            IsSingleInstance = true;
        }

        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs eventArgs)
        {
            m_app = new TApp();

            if (m_app.VerifyAndUpgradeConfigFile())
            {
                m_app.Run();
            }
            else
            {
                System.Windows.MessageBox.Show(Qualefen.Toolbox.Properties.Resources.ConfigFileError);
            }

            // Returning false in both branches stops the base class from going on to its own
            // Windows Forms run.
            return false;
        }

        protected override void OnStartupNextInstance(Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventArgs eventArgs)
        {
            base.OnStartupNextInstance(eventArgs);

            // m_app stays null until OnStartup has created it.
            if (m_app != null)
            {
                m_app.Activate();
            }
        }
    }
}
