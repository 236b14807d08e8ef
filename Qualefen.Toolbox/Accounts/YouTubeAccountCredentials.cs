using System;
using System.IO;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Qualefen.Toolbox.Properties;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Oauth2.v2;
using Google.Apis.YouTube.v3;

namespace Qualefen.Toolbox.Accounts
{
    /// <summary>
    /// Provides credentials for the YouTube account.
    /// </summary>
    internal sealed class YouTubeAccountCredentials : AccountCredentials
    {
        #region Fields
        /// <summary>
        /// The name for the Qualefen Live YouTube account.
        /// </summary>
        private const string s_youTubeUserName = "QualefenLive";

        /// <summary>
        /// The version of the data handled by <see cref="Save"/> and <see cref="Load"/>.
        /// </summary>
        private const int s_currentVersion = 1;

        /// <summary>
        /// A wait handle that is used to cancel the log in.
        /// </summary>
        private readonly AutoResetEvent m_cancelLogInEvent = new AutoResetEvent(false);
        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets the user credential.
        /// </summary>
        internal UserCredential UserCredential { get; private set; }
        #endregion
        #region Methods
        /// <summary>
        /// Loads the credentials from the specified reader.
        /// </summary>
        /// <param name="reader">The reader to load the credentials from.</param>
        public override void Load(BinaryReader reader)
        {
            // The version is written first by Save, so any change to the stored layout must bump
            // s_currentVersion; a stream of another version is rejected rather than misread.
            int version = reader.ReadInt32();
            if (version != s_currentVersion)
            {
                throw new InvalidOperationException("Invalid persistence version");
            }

            // An empty name is what Save writes for a logged-out account, so it restores the
            // logged-out state instead of starting a log in.
            UserName = reader.ReadString();

            if (!string.IsNullOrEmpty(UserName))
            {
                // The returned task is not awaited, so Load returns while the log in is still
                // running and Status moves to LoggingIn and later to its outcome.
                LogInAsync(UserName, null, CancellationToken.None).ContinueWith(
                    t => { var unused = t.Exception; Status = AccountStatus.LoggedOut; },
                    TaskContinuationOptions.OnlyOnFaulted);
            }
            else
            {
                Status = AccountStatus.LoggedOut;
            }
        }

        /// <summary>
        /// Saves the credentials to the specified writer.
        /// </summary>
        /// <param name="writer">The writer to save the credentials to.</param>
        public override void Save(BinaryWriter writer)
        {
            // Order must match Load: version first, then the user name.
            writer.Write(s_currentVersion);
            // A null name is written as an empty string, which Load reads back as logged out.
            writer.Write(UserName ?? string.Empty);
        }

        /// <summary>
        /// Requests a log in to the account and returns immediately.
        /// </summary>
        /// <param name="userName">The name of the user requiring a log in.</param>
        /// <param name="password">The password for the user.</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used to cancel asynchronous operations.
        /// </param>
        /// <returns>A task that can be used to monitor the log in progress.</returns>
        public override async Task LogInAsync(string userName, SecureString password, CancellationToken cancellationToken)
        {
            Status = AccountStatus.LoggingIn;

            // The first log in runs the full browser authorization; once a credential is held,
            // later calls only reauthorize it.
            if (UserCredential == null)
            {
                m_cancelLogInEvent.Reset();
                using (var steam = new MemoryStream(Resources.YouTubeClientSecrets))
                {
                    var secrets = GoogleClientSecrets.Load(steam);
                    // The authorization itself is given CancellationToken.None, so it keeps
                    // running after a cancel; the caller's token and CancelLogIn only stop the
                    // wait on it.
                    var userCredentialTask = GoogleWebAuthorizationBroker.AuthorizeAsync(
                        secrets.Secrets,
                        new[] { YouTubeService.Scope.YoutubeUpload, Oauth2Service.Scope.UserinfoEmail },
                        s_youTubeUserName,
                        CancellationToken.None);

                    // The second task blocks a pool thread until the caller's token is cancelled
                    // or CancelLogIn sets the event, whichever comes first.
                    var taskArray = new Task[]
                    {
                        userCredentialTask,
                        Task.Run(() =>
                        WaitHandle.WaitAny(new WaitHandle[] { cancellationToken.WaitHandle, m_cancelLogInEvent }))
                    };

                    try
                    {
                        // Whichever task finishes first decides the outcome; a cancel wins over a
                        // still pending authorization.
                        var finishedTask = await Task.WhenAny(taskArray);
                        if (finishedTask == userCredentialTask)
                        {
                            UserCredential = userCredentialTask.Result;
                            Status = AccountStatus.LoggedIn;
                        }
                        else
                        {
                            // A cancel is reported with the same status as a time out.
                            Status = AccountStatus.LoginFailedTimedOut;
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        Status = AccountStatus.LoginFailedTimedOut;
                    }
                    catch (AggregateException ex)
                    {
                        // Only token response failures are handled here, and they mark the
                        // credentials invalid; any other inner exception is rethrown by Handle.
                        ex.Handle(this.HandleTokenResponseException);
                    }
                }
            }
            else
            {
                try
                {
                    await GoogleWebAuthorizationBroker.ReauthorizeAsync(this.UserCredential, CancellationToken.None);
                    Status = AccountStatus.LoggedIn;
                }
                catch (TokenResponseException)
                {
                    // A rejected refresh clears the name so the next Save stores the account as
                    // logged out.
                    UserName = null;
                    Status = AccountStatus.LoginFailedInvalidCredentials;
                }
            }
        }

        /// <summary>
        /// Attempts to cancel the log in task.
        /// </summary>
        /// <returns>True if the task was cancelled or false if it could not.</returns>
        public override bool CancelLogIn()
        {
            // The event is auto reset, so one Set releases only one waiting log in; the return
            // value is always true.
            m_cancelLogInEvent.Set();
            return true;
        }

        /// <summary>
        /// Requests a log out from the account and returns immediately.
        /// </summary>
        /// <returns>A task that can be used to monitor the log out progress.</returns>
        public override async Task LogOutAsync()
        {
            if (UserCredential != null)
            {
                try
                {
                    // A failed revoke is ignored so the local log out still completes.
                    await UserCredential.RevokeTokenAsync(CancellationToken.None);
                }
                catch (TokenResponseException)
                {
                }

                UserCredential = null;
            }
            // The name is cleared even when no credential was held.
            UserName = null;
            Status = AccountStatus.LoggedOut;
        }

        /// <summary>
        /// An exception handler used to handle <see cref="TokenResponseException"/>.
        /// </summary>
        /// <param name="innerException">The exception to handle.</param>
        /// <returns>True if the exception has been handled, otherwise false.</returns>
        private bool HandleTokenResponseException(Exception innerException)
        {
            if (innerException is TokenResponseException)
            {
                // Clearing the name makes the next Save store the account as logged out.
                this.UserName = null;
                this.Status = AccountStatus.LoginFailedInvalidCredentials;
                return true;
            }

            return false;
        }
        #endregion
    }
}
