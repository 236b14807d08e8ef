using System;

namespace Qualefen.SoftwareLicensing.WelcomeDialog
{
    /// <summary>
    /// The user's past answers to the welcome dialog.
    /// </summary>
    public class WelcomeDialogPreferences
    {
        public bool HasSeenDialog { get; set; }

        public WelcomeDialogResult LastAction { get; set; }

        /// <summary>Gets or sets when the last answer was given (UTC), or null.</summary>
        public DateTime? LastActionTimestamp { get; set; }

        /// <summary>Gets or sets how often the user chose to be reminded later.</summary>
        public int DismissalCount { get; set; }
    }
}
