/*
 * Account for the live service, built on QualefenLiveAccountCredentials for the server URI. It
 * keeps a separate web access URI used to build a link for each uploaded clip. After a successful
 * credentials login, OnLoggedInAsync fetches the user profile to fill in the names. A profile
 * failure only adds a message and does not fail the login. UploadClipAsync uploads through the
 * credentials' Service and turns the outcome into a QualefenLiveUploadClipResult.
 */
using Qualefen.Live.Sdk;
using Qualefen.Toolbox.Properties;
using System;
using System.Linq.Expressions;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Qualefen.Toolbox.Accounts
{
    public sealed class QualefenLiveAccount : Account
    {
        private readonly Uri m_webAccessUri;

        internal QualefenLiveAccount(Uri serverUri, Uri webAccessUri)
            : base(AccountType.QualefenLive, new QualefenLiveAccountCredentials(serverUri))
        {
            // Initialisation.
            m_webAccessUri = webAccessUri;
        }

        /// <summary>
        /// On success the link is the web access URI's text, followed directly by "drives/" and the
        /// clip's PublicID, with no separator added. For example, a PublicID of 42 yields the URI
        /// text followed by "drives/42".
        /// </summary>
        public async Task<QualefenLiveUploadClipResult> UploadClipAsync(Clip clip, CancellationToken cancellationToken)
        {
            // Initialise the result.
            QualefenLiveUploadClipResult result = null;

            // Get the live credentials.
            QualefenLiveAccountCredentials credentials = Credentials as QualefenLiveAccountCredentials;
            // The credentials type is checked before use; without it the result reports not logged
            // in.
            if (credentials != null)
            {
                // Initialise.
                Clip uploadedClip = null;

                // Upload the clip.
                try
                {
                    // Upload the clip.
                    uploadedClip = await credentials.Service.UploadClipAsync(clip, cancellationToken);
                }
                catch (ServiceException ex)
                {
                    // Service errors become a failed result carrying the exception message; other
                    // exception types propagate to the caller.
                    result = new QualefenLiveUploadClipResult(false, ex.Message, String.Empty);
                }
                catch (TaskCanceledException)
                {
                    // Cancellation through the token becomes a failed result with the cancelled
                    // message rather than an exception.
                    result = new QualefenLiveUploadClipResult(false, Properties.Resources.UploadCancelled, String.Empty);
                }
                
                // Did we upload the clip.
                if(uploadedClip != null)
                {
                    // Create the uri.
                    String uri = String.Format("{0}drives/{1}", m_webAccessUri, uploadedClip.PublicID);

                    // Create the result.
                    result = new QualefenLiveUploadClipResult(true, String.Empty, uri);
                }
            }
            else
            {
                // Create the result.
                result = new QualefenLiveUploadClipResult(false, Properties.Resources.NotLoggedIn, String.Empty);
            }

            // Return the result.
            return result;
        }

        /// <summary>
        /// Called from Account.LogInAsync while the status is still LoggingIn.
        /// </summary>
        protected override async Task OnLoggedInAsync()
        {
            // Get the live credentials.
            QualefenLiveAccountCredentials credentials = Credentials as QualefenLiveAccountCredentials;

            // Initialise.
            UserProfile userProfile = null;

            try
            {
                // Get the user's profile data.
                userProfile = await credentials.Service.GetUserProfileAsync();
            }
            catch (ServiceException ex)
            {
                // The login still succeeds; for an exception message "X" the resource text is
                // followed by "(X)" and becomes the success result's Message.
                LoginMessage = Resources.FailedToObtainUserInformation + "(" + ex.Message + ")";
            }

            // Check we have the user profile.
            if (userProfile != null)
            {
                // Update the properties.
                FirstName = userProfile.FirstName;
                // The profile's LastName maps to Surname; both setters raise PropertyChanged only
                // on change.
                Surname = userProfile.LastName;
            }
        }
    }
}
