/*
 * Stores the welcome dialog answers as four named values under one per-user registry key, and
 * decides from them whether to show the dialog again. LoadPreferences builds a
 * WelcomeDialogPreferences from whatever values are stored, and SavePreferences writes them all
 * back. ShouldShowWelcomeDialog reads the registry afresh on every call instead of caching, and
 * ClearPreferences deletes all four values.
 */
using System;
using Microsoft.Win32;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.WelcomeDialog
{
    /// <summary>
    /// Keeps the welcome dialog preferences per user in the registry.
    /// </summary>
    public class WelcomeDialogPreferencesService : IWelcomeDialogPreferencesService
    {
        private const string s_source = "WelcomeDialogPreferencesService";
        private const string s_welcomeDialogKey = @"SOFTWARE\Qualefen Electronics Ltd\Software Licensing\Settings\WelcomeDialog";
        private const string s_hasSeenDialogValueName = "HasSeenDialog";
        private const string s_lastActionValueName = "LastAction";
        private const string s_lastActionTimestampValueName = "LastActionTimestamp";
        private const string s_dismissalCountValueName = "DismissalCount";
        private static readonly RegistryKey s_rootKey = Registry.CurrentUser;

        private readonly ILicenseUpdateLogger m_logger;

        public WelcomeDialogPreferencesService(ILicenseUpdateLogger logger)
        {
            m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public WelcomeDialogPreferences LoadPreferences()
        {
            var preferences = new WelcomeDialogPreferences
            {
                HasSeenDialog = s_rootKey.ReadBool(s_welcomeDialogKey, s_hasSeenDialogValueName),
                DismissalCount = s_rootKey.ReadInt(s_welcomeDialogKey, s_dismissalCountValueName)
            };

            // The last action is stored as the enum name. Enum.TryParse returns false for a
            // missing or unrecognised name, which leaves LastAction at the enum's default value.
            if (Enum.TryParse(s_rootKey.ReadString(s_welcomeDialogKey, s_lastActionValueName), out WelcomeDialogResult lastAction))
            {
                preferences.LastAction = lastAction;
            }

            // Checking that the value exists first keeps LastActionTimestamp null when nothing was
            // stored, rather than taking whatever ReadDateTime returns with its DateTime.MinValue
            // default.
            if (s_rootKey.ValueExists(s_welcomeDialogKey, s_lastActionTimestampValueName))
            {
                preferences.LastActionTimestamp = s_rootKey.ReadDateTime(s_welcomeDialogKey, s_lastActionTimestampValueName, DateTime.MinValue).ToUniversalTime();
            }

            return preferences;
        }

        public void SavePreferences(WelcomeDialogPreferences preferences)
        {
            if (preferences == null) throw new ArgumentNullException(nameof(preferences));

            s_rootKey.SaveBool(s_welcomeDialogKey, s_hasSeenDialogValueName, preferences.HasSeenDialog);
            s_rootKey.WriteString(s_welcomeDialogKey, s_lastActionValueName, preferences.LastAction.ToString());
            s_rootKey.WriteInt(s_welcomeDialogKey, s_dismissalCountValueName, preferences.DismissalCount);

            if (preferences.LastActionTimestamp.HasValue)
            {
                // The timestamp is converted to UTC on save and again on load, so the comparison
                // with DateTime.UtcNow below works on UTC times. A null timestamp deletes the
                // stored value, so a later load gives null again.
                s_rootKey.WriteDateTime(s_welcomeDialogKey, s_lastActionTimestampValueName, preferences.LastActionTimestamp.Value.ToUniversalTime());
            }
            else
            {
                s_rootKey.DeleteValue(s_welcomeDialogKey, s_lastActionTimestampValueName);
            }

            m_logger.LogDebug(s_source, $"Welcome dialog preferences saved: {preferences.LastAction}");
        }

        /// <summary>
        /// Never for a signed-in user; otherwise when the dialog has not been answered yet, or the
        /// last answer is at least the reminder interval old.
        /// </summary>
        public bool ShouldShowWelcomeDialog(bool isAuthenticated, int reminderIntervalDays = 30)
        {
            if (isAuthenticated)
            {
                return false;
            }

            var preferences = LoadPreferences();

            // With the default 30 days, an answer given 29 days ago gives false and one given
            // exactly 30 days ago gives true. An interval of 0 shows the dialog on every call
            // unless the stored time lies in the future. DismissalCount plays no part in this
            // decision.
            return !preferences.HasSeenDialog
                || !preferences.LastActionTimestamp.HasValue
                || DateTime.UtcNow - preferences.LastActionTimestamp.Value >= TimeSpan.FromDays(reminderIntervalDays);
        }

        public void ClearPreferences()
        {
            s_rootKey.DeleteValue(s_welcomeDialogKey, s_hasSeenDialogValueName);
            s_rootKey.DeleteValue(s_welcomeDialogKey, s_lastActionValueName);
            s_rootKey.DeleteValue(s_welcomeDialogKey, s_lastActionTimestampValueName);
            s_rootKey.DeleteValue(s_welcomeDialogKey, s_dismissalCountValueName);
            m_logger.LogInformation(s_source, "Welcome dialog preferences cleared.");
        }
    }
}
