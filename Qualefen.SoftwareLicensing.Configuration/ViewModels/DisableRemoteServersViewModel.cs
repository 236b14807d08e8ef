using System.Linq;
using System.Windows;
using Qualefen.SoftwareLicensing.Configuration.Views;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
	/// <summary>
	///     View model for the <see cref="DisableRemoteServersDialog" />.
	/// </summary>
	/// <remarks>
	///     Handles the user's response to the disable remote servers confirmation dialog.
	/// </remarks>
	internal class DisableRemoteServersViewModel
	{
		#region Private Fields

		private readonly ILicenseUpdateLogger m_logger;
		private const string s_source = nameof(DisableRemoteServersViewModel);

		#endregion

		#region Constructors

		/// <summary>
		///     Initializes a new instance of the <see cref="DisableRemoteServersViewModel" /> class.
		/// </summary>
		/// <param name="logger">The logger to use for logging.</param>
		public DisableRemoteServersViewModel(ILicenseUpdateLogger logger)
		{
			m_logger = logger;
			// CanAlwaysExecute keeps both answers available at all times, and the bool parameter
			// carries which button was pressed.
			KeepRemoteLicensesEnabled = new ParameterCommand<bool>(OnKeepRemoteLicensesEnabled)
			{
				CanAlwaysExecute = true
			};
		}

		#endregion

		#region Public Properties

		/// <summary>
		///     Command to handle the user's response.
		/// </summary>
		public ParameterCommand<bool> KeepRemoteLicensesEnabled { get; private set; }

		#endregion

		#region Private Methods

		private void OnKeepRemoteLicensesEnabled(bool result)
		{
			// This message is logged for either answer, including false.
			m_logger.LogInformation(s_source, "User chose to keep remote servers enabled");

			// Find the dialog window and set its result
			var dialog = Application.Current.Windows.OfType<DisableRemoteServersDialog>().FirstOrDefault();
			if (dialog is not null)
			{
				m_logger.LogDebug(s_source, "Updating disable remote servers dialog result");
				// Setting DialogResult closes a window shown with ShowDialog and returns this
				// value to the caller.
				dialog.DialogResult = result;
			}
			else
			{
				m_logger.LogWarning(s_source, "Disable remote servers dialog not found");
			}
		}

		#endregion
	}
}
