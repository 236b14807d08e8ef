/*
 * Closes the open remote-server dialog with a true or false result that comes from the command
 * parameter. The view model holds no reference to the dialog and finds it through the
 * application's window list each time the command runs.
 */
using System.Windows;
using System.Linq;
using Qualefen.SoftwareLicensing.Configuration.Views;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels {
    internal class DisableRemoreServersViewModel {

        #region Constructor
        public DisableRemoreServersViewModel() {
            KeepRemoteLicensesEnabled = new ParameterCommand<bool>(OnKeepRemoteLicensesEnabled) { CanAlwaysExecute=true };
        }
        #endregion

        #region Commands
        public ParameterCommand<bool> KeepRemoteLicensesEnabled { get; private set; }
        #endregion

        #region Command handlers
        private void OnKeepRemoteLicensesEnabled(bool result) {
            // If no such dialog is open, the command does nothing; if several are open, only the
            // first found gets the result.
            var dialog = Application.Current.Windows.OfType<DisableRemoteServersDialog>().FirstOrDefault();
            if (dialog != null) {
                dialog.DialogResult = result;
            }
        }
        #endregion

    }
}
