/*
 * Lets the user choose whether crash reports are uploaded, kept as a DWORD under a per-user
 * registry key. The constructor reads the setting and OK writes it back, then calls the close
 * callback. ArgumentException from registry access is swallowed, so the dialog still opens and
 * closes.
 */
using Qualefen.UI;

using Microsoft.Win32;

using System;

namespace DordaVio.Toolbox.TelemetryConverter.UI
{
	internal class PreferencesDialogViewModel
	{
		private readonly Action m_close;
		/// <summary>
		/// Stays true when the key or value is missing.
		/// </summary>
		public bool UploadCrashReports { get; set; } = true;

		const string s_crashReportingKey = @"Software\DordaVio\Pi Error Reporting";
		const string s_crashReportingValue = "Crash Reporting";
		private enum CrashReportingOption { Upload, Local }

		public PreferencesDialogViewModel(Action close)
		{
			m_close = close;
			OkCommand = new SimpleCommand(OnOk);

			// Crash reporting
			try
			{
				RegistryKey crashReportingKey = Registry.CurrentUser.OpenSubKey(s_crashReportingKey, false);
				if (crashReportingKey != null)
				{
					// A missing value yields the boxed default Upload; a stored DWORD comes back
					// as an int, so 1 casts to Local and gives false.
					object crashReportingValue = crashReportingKey.GetValue(s_crashReportingValue, CrashReportingOption.Upload);
					if (crashReportingValue != null)
					{
						UploadCrashReports = ((CrashReportingOption)crashReportingValue) == CrashReportingOption.Upload;
					}
				}
			}
			catch (ArgumentException)
			{
			}
		}

		public SimpleCommand OkCommand { get; }

		private void OnOk()
		{
			// Crash reporting
			try
			{
				// Opened writable because SetValue needs write access.
				RegistryKey crashReportingKey = Registry.CurrentUser.OpenSubKey(s_crashReportingKey, true);
				if (crashReportingKey == null)
				{
					crashReportingKey = Registry.CurrentUser.CreateSubKey(s_crashReportingKey);
				}
				if (crashReportingKey != null)
				{
					// Writes 0 for Upload and 1 for Local.
					crashReportingKey.SetValue(s_crashReportingValue, UploadCrashReports ? CrashReportingOption.Upload : CrashReportingOption.Local, RegistryValueKind.DWord);
				}
			}
			catch (ArgumentException)
			{
			}

			// Runs even when the registry write failed with ArgumentException.
			m_close();
		}
	}
}
