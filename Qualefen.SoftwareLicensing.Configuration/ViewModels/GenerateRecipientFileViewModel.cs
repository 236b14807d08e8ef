using System;
using System.Globalization;
using System.IO;
using System.Security;
using Qualefen.SoftwareLicensing.Configuration.Properties;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
	/// <summary>
	///     Base class for view models that have support for generating a recipient file.
	/// </summary>
	internal abstract class GenerateRecipientFileViewModel : ErrorNotificationObject
	{
		#region Fields

		protected readonly ILicenseUpdateLogger m_logger;
		private readonly string m_source;
		private string m_generateRecipientError;

		#endregion

		#region Construction

		/// <summary>
		///     Initializes a new instance of the <see cref="GenerateRecipientFileViewModel" /> class.
		/// </summary>
		/// <param name="logger">The logger to use.</param>
		/// <param name="source">The name to use in log messages.</param>
		protected GenerateRecipientFileViewModel(ILicenseUpdateLogger logger, string source)
		{
			m_logger = logger;
			m_source = source;
			// The command is always enabled, and derived classes share this generation logic
			// through the base class.
			GenerateRecipientFile = new ParameterlessCommand(OnGenerateRecipientFile);
		}

		#endregion

		#region Public Properties

		/// <summary>
		///     Gets error message text for generating a recipient file.
		/// </summary>
		public string GenerateRecipientError
		{
			get => m_generateRecipientError;
			protected set
			{
				if (m_generateRecipientError != value)
				{
					m_generateRecipientError = value;
					OnPropertyChanged(nameof(GenerateRecipientError));
				}
			}
		}

		#endregion

		#region Public Events

		/// <summary>
		///     Event raised when the operation succeeds.
		/// </summary>
		public event EventHandler Succeeded;

		/// <summary>
		///     Command to generate the recipient file.
		/// </summary>
		public ParameterlessCommand GenerateRecipientFile { get; private set; }

		#endregion

		#region Protected Methods

		/// <summary>
		///     Raises the <see cref="Succeeded" /> event.
		/// </summary>
		protected void RaiseSucceeded()
		{
			Succeeded?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		///     Clears all error messages.
		/// </summary>
		/// <remarks>
		///     Subclasses should override this method to clear any additional error messages.
		/// </remarks>
		protected virtual void ClearErrors()
		{
			// Errors are cleared first so the empty check after generation reflects only this
			// attempt.
			GenerateRecipientError = string.Empty;
		}

		#endregion

		#region Private Methods

		private void OnGenerateRecipientFile()
		{
			m_logger.LogInformation(m_source, "Generating recipient file");
			// Derived overrides run here, so their extra errors are also reset before every
			// generation.
			ClearErrors();
			try
			{
				RecipientFile.Generate();
			}
			catch (UnauthorizedAccessException)
			{
				GenerateRecipientError = string.Format(CultureInfo.InvariantCulture,
					Resources.Error_InsufficientPermission, Resources.RecipientFile);
			}
			catch (LicensingException ex)
			{
				GenerateRecipientError = ex.Status.ToErrorText();
			}
			catch (SecurityException)
			{
				GenerateRecipientError = string.Format(CultureInfo.InvariantCulture,
					Resources.Error_InsufficientPermission, Resources.RecipientFile);
			}
			catch (FileNotFoundException)
			{
				GenerateRecipientError = string.Format(CultureInfo.InvariantCulture,
					Resources.Error_FileDoesNotExist, Resources.RecipientFile);
			}
			catch (IOException)
			{
				GenerateRecipientError = Resources.Error_IOError;
			}

			if (string.IsNullOrEmpty(GenerateRecipientError))
			{
				// Unlike cancelling a loan, success here only logs and never raises Succeeded;
				// derived classes decide when to raise it.
				m_logger.LogInformation(m_source, "Generated recipient file");
			}
			else
			{
				m_logger.LogError(m_source, GenerateRecipientError);
			}
		}

		#endregion
	}
}
