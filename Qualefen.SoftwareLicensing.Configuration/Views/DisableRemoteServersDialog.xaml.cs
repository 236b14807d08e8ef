using System.Windows;
using Qualefen.SoftwareLicensing.Configuration.ViewModels;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Configuration.Views
{
    /// <summary>
    /// Asks whether to keep network licensing on; the view model sets the dialog result.
    /// </summary>
    public partial class DisableRemoteServersDialog : Window
    {
        internal DisableRemoteServersDialog(ILicenseUpdateLogger logger)
        {
            InitializeComponent();
            DataContext = new DisableRemoteServersViewModel(logger);
        }
    }
}
