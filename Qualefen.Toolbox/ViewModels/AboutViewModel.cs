using Microsoft.Practices.Prism.ViewModel;
using DordaVio;

namespace Qualefen.Toolbox.ViewModels
{
    public class AboutViewModel : NotificationObject
    {
        private readonly string m_title;
        private readonly string m_copyright;        
        private readonly string m_currentVersionDescription;

        public AboutViewModel()
        {
            // The second value from GetAppVersionInfo is not kept; this local only receives it.
            string ignore = null;
            VersionInfoHelper.GetAppVersionInfo(out m_title, out ignore, out m_currentVersionDescription, out m_copyright);            
        }

        public string ApplicationTitle
        {
            get { return m_title; }
        }

        public string Copyright
        {
            get { return m_copyright; }
        }

        public string CurrentVersionDescription
        {
            get { return m_currentVersionDescription; }
        }     
    }
}
