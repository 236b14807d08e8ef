namespace Qualefen.SoftwareLicensing.WelcomeDialog
{
    /// <summary>
    /// Interface for managing welcome dialog preferences
    /// </summary>
    public interface IWelcomeDialogPreferencesService
    {
        /// <summary>
        /// Loads welcome dialog preferences from storage
        /// </summary>
        /// <returns>Welcome dialog preferences</returns>
        WelcomeDialogPreferences LoadPreferences();
        
        /// <summary>
        /// Saves welcome dialog preferences to storage
        /// </summary>
        /// <param name="preferences">Preferences to save</param>
        void SavePreferences(WelcomeDialogPreferences preferences);
        
        /// <summary>
        /// Determines whether the welcome dialog should be shown
        /// </summary>
        /// <param name="isAuthenticated">Whether the user is currently authenticated</param>
        /// <param name="reminderIntervalDays">Days between reminders (default 30)</param>
        /// <returns>True if the welcome dialog should be shown</returns>
        bool ShouldShowWelcomeDialog(bool isAuthenticated, int reminderIntervalDays = 30);
        
        /// <summary>
        /// Clears all stored preferences (useful for testing or reset)
        /// </summary>
        void ClearPreferences();
    }
}
