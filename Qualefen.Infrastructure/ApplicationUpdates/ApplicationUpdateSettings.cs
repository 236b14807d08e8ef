/*
 * Exposes the update preferences held in Properties.Settings.Default through one shared instance.
 * Getters and setters read and write that store directly, and nothing is persisted until Save is
 * called. The major-version and beta flags raise their own change events, but only when the stored
 * value really differs.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Qualefen.Infrastructure.ApplicationUpdates
{

	[SuppressMessage("ReSharper", "UnusedMember.Local")]
	public class ApplicationUpdateSettings
	{
		/// <summary>
		/// The private constructor makes Instance the only object of this class.
		/// </summary>
		private ApplicationUpdateSettings()
		{
		}

		public static readonly ApplicationUpdateSettings Instance = new ApplicationUpdateSettings();

		#region CheckForApplicationUpdates

		public bool CheckForUpdatesOnStartup
		{
			get => Properties.Settings.Default.CheckForUpdatesOnStartup;
			set => Properties.Settings.Default.CheckForUpdatesOnStartup = value;
		}

		public bool CheckForApplicationUpdates
		{
			get => Properties.Settings.Default.CheckForApplicationUpdates;
			set => Properties.Settings.Default.CheckForApplicationUpdates = value;
		}

		#endregion

		#region AllowCheckToFindMajorVersions

		public bool AllowCheckToFindMajorVersions
		{
			get => Properties.Settings.Default.AllowCheckToFindMajorVersions;

			set
			{
				// Comparing first keeps a repeated assignment of the same value from raising the
				// event.
				if (Properties.Settings.Default.AllowCheckToFindMajorVersions != value)
				{
					Properties.Settings.Default.AllowCheckToFindMajorVersions = value;
					AllowCheckToFindMajorVersionsChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler AllowCheckToFindMajorVersionsChanged;

		#endregion

		#region AllowBetaVersions

		/// <summary>
		/// This value is read-only here; no member of this class writes it.
		/// </summary>
		public string UpdatesDownloadRoot => Properties.Settings.Default.UpdatesDownloadRoot;

		public bool AllowBetaVersions
		{
			get => Properties.Settings.Default.AllowBetaVersions;

			set
			{
				if (Properties.Settings.Default.AllowBetaVersions != value)
				{
					Properties.Settings.Default.AllowBetaVersions = value;
					AllowBetaVersionsChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler AllowBetaVersionsChanged;

		#endregion

		public void Save() => Properties.Settings.Default.Save();
	}
}
