/*
 * Checks when the welcome dialog is offered, using the preferences the service saves between runs.
 * Preferences are cleared before and after the test, so it starts with no saved answer and leaves
 * none behind.
 */
using System;
using Qualefen.SoftwareLicensing.Interfaces;
using Qualefen.SoftwareLicensing.WelcomeDialog;
using Xunit;

namespace Licensing.Tests
{
    public class WelcomeDialogPreferencesTests
    {
        /// <summary>
        /// Discards every message; the service only needs some logger to write to.
        /// </summary>
        sealed class Logger : ILicenseUpdateLogger
        {
            public void LogDebug(string source, string message) { }
            public void LogInformation(string source, string message) { }
            public void LogWarning(string source, string message) { }
            public void LogError(string source, string message) { }
        }

        [Fact]
        public void DialogIsOfferedToUsersNotSignedInUnlessRecentlyAnswered()
        {
            var service = new WelcomeDialogPreferencesService(new Logger());
            service.ClearPreferences();
            try
            {
                Assert.True(service.ShouldShowWelcomeDialog(isAuthenticated: false));
                Assert.False(service.ShouldShowWelcomeDialog(isAuthenticated: true));

                var preferences = service.LoadPreferences();
                preferences.HasSeenDialog = true;
                preferences.LastAction = WelcomeDialogResult.RemindMeLater;
                // Ten days ago: without an interval argument the answer still counts as recent,
                // but with a 7-day interval it has expired.
                preferences.LastActionTimestamp = DateTime.UtcNow.AddDays(-10);
                preferences.DismissalCount++;
                service.SavePreferences(preferences);

                var saved = service.LoadPreferences();
                Assert.Equal(WelcomeDialogResult.RemindMeLater, saved.LastAction);
                Assert.Equal(1, saved.DismissalCount);
                Assert.False(service.ShouldShowWelcomeDialog(isAuthenticated: false));
                Assert.True(service.ShouldShowWelcomeDialog(isAuthenticated: false, reminderIntervalDays: 7));
            }
            finally
            {
                // The finally block clears the preferences even if an assertion fails.
                service.ClearPreferences();
            }
        }
    }
}
