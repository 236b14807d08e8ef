using System;
using System.IO;
using System.Security;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
	/// <summary>
	/// View model for the cancel loan window.
	/// </summary>
	/// <remarks>
	/// Handles the generation of the cancel loan file.
	/// </remarks>
	internal sealed class CancelLoanViewModel : ErrorNotificationObject
	{
		#region Private Fields

		private readonly ILicenseUpdateLogger m_logger;
		private string m_cancelLoanError;

		private const string s_source = nameof(CancelLoanViewModel);

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="CancelLoanViewModel"/> class.
		/// </summary>
		/// <param name="logger">The logger to use.</param>
		/// <param name="licenseId">
		/// The ID of the loaned license.
		/// </param>
		public CancelLoanViewModel(ILicenseUpdateLogger logger, string licenseId)
		{
			m_logger = logger;
			LicenseId = licenseId;
			// A blank licence ID disables the command from the start, so CancelLoan is never
			// called without an ID.
			GenerateCancelLoanFile = new ParameterlessCommand(OnGenerateCancelLoanFile)
			{
				IsExecuteDisabled = string.IsNullOrWhiteSpace(licenseId)
			};
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Command to generate the file.
		/// </summary>
		public ParameterlessCommand GenerateCancelLoanFile { get; private set; }

		/// <summary>
		/// Gets the ID of the loaned license.
		/// </summary>
		public string LicenseId { get; private set; }

		/// <summary>
		/// Gets error message text for generating the cancel loan file.
		/// </summary>
		public string CancelLoanError
		{
			get => m_cancelLoanError;
			private set
			{
				if (m_cancelLoanError != value)
				{
					m_cancelLoanError = value;
					OnPropertyChanged(nameof(CancelLoanError));
				}
			}
		}

		#endregion

		#region Public Events
		/// <summary>
		/// Event raised when the operation succeeds.
		/// </summary>
		public event EventHandler Succeeded;

		#endregion

		#region Private Methods

		private void RaiseSucceeded()
		{
			Succeeded?.Invoke(this, EventArgs.Empty);
		}

		private void OnGenerateCancelLoanFile()
		{
			m_logger.LogInformation(s_source, "Cancelling loan");

			bool loanNotFound = false;
			// filePath is passed by ref, so a path produced before an exception can still be used
			// for cleanup.
			string filePath = string.Empty;
			string newErrorText = string.Empty;
			try
			{
				LicenseFile.CancelLoan(LicenseId, ref filePath);
			}
			catch (LicensingException ex)
			{
				newErrorText = ex.Status.ToErrorText();
				// An expired loan means the loan file written for this attempt is obsolete, so it
				// is deleted after the error is reported.
				if (ex.Status == Status.FeatureExpired)
				{
					// The loan might have been recovered automatically after the loan file has been created.
					// Let the user know.
					loanNotFound = true;
				}
			}
			catch (SecurityException)
			{
				newErrorText = Properties.Resources.Error_InsufficientPermission;
			}
			catch (FileNotFoundException)
			{
				newErrorText = Properties.Resources.Error_FileDoesNotExist;
			}
			catch (IOException)
			{
				newErrorText = Properties.Resources.Error_IOError;
			}

			// Success is judged only by an empty error text; exceptions other than the ones caught
			// here propagate to the caller.
			if (string.IsNullOrEmpty(newErrorText))
			{
				m_logger.LogInformation(s_source, "Loan cancelled");
				RaiseSucceeded();
			}
			else
			{
				m_logger.LogError(s_source, newErrorText);
				// The previous error is not cleared before a retry, but it stays visible only
				// until the next failure or until the window closes.
				CancelLoanError = newErrorText;
				if (loanNotFound)
				{
					CleanUpLoanFile(filePath);
				}
			}
		}

		/// <summary>
		/// Try to clean up the loan file if it exists.
		/// </summary>
		/// <remarks>
		/// This method will not throw errors if the loan file doesn't exist.
		/// </remarks>
		private static void CleanUpLoanFile(string filePath)
		{
			// Deletion is best effort: an empty path, a missing file or a failed delete all leave
			// nothing reported.
			if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
			{
				try
				{
					File.Delete(filePath);
				}
				catch
				{
					// ignore, if we can't clean up, no point in trying to report the error
				}
			}
		}

		#endregion
	}
}
