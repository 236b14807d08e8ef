using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Properties;
using Google.Apis.Oauth2.v2;
using Google.Apis.Oauth2.v2.Data;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.YouTube.v3;
using Google.Apis.YouTube.v3.Data;

namespace Qualefen.Toolbox.Accounts
{
    /// <summary>
    /// Encapsulates a YouTube account.
    /// </summary>
    public sealed class YouTubeAccount : Account
    {
        #region Public Constructor

        /// <summary>
        /// Creates an instance of the YouTubeAccount object.
        /// </summary>
        public YouTubeAccount()
            : base(AccountType.YouTube, new YouTubeAccountCredentials())
        {
        }

        #endregion // Public Constructor

        #region Public Properties

        /// <summary>
        /// Event raised when the upload progress changes.
        /// </summary>
        public event EventHandler<YouTubeUploadProgressEventArgs> UploadProgress;

        #endregion // Public Properties

        #region UploadClipAsync Method

        /// <summary>
        /// Uploads a clip to YouTube.
        /// </summary>
        /// <param name="clip">The clip to upload.</param>
        /// <param name="title">The video title.</param>
        /// <param name="description">The video description.</param>
        /// <param name="tags">The video tags.</param>
        /// <param name="cancellationToken">The means by which an upload may be cancelled.</param>
        /// <param name="privacySetting">The privacy setting of the uploaded video.</param>
        /// <returns>A task object whose result indicates the online URL of the clip.</returns>
        public async Task<YouTubeUploadClipResult> UploadClipAsync(Stream clip, string title, string description, string[] tags, CancellationToken cancellationToken, PrivacySetting privacySetting)
        {
            // Each branch below assigns a result. Exceptions other than the two caught ones
            // propagate to the caller.
            YouTubeUploadClipResult result = null;

            // The cast gives null only when Credentials is null. Credentials of any other type
            // throw InvalidCastException.
            var credentials = (YouTubeAccountCredentials)Credentials;
            if (credentials != null)
            {
                var initializer = new BaseClientService.Initializer();
                initializer.HttpClientInitializer = credentials.UserCredential;
                // The executing assembly's name is sent as the application name on each request.
                initializer.ApplicationName = Assembly.GetExecutingAssembly().GetName().Name;

                var youtubeService = new YouTubeService(initializer);

                var video = new Video()
                {
                    Snippet = new VideoSnippet() 
                    { 
                        Title = title,
                        Description = description,
                        Tags = tags,
                        // 22 is People & Blogs category.
                        CategoryId = "22",
                    },
                    Status = new VideoStatus()
                    {
                        PrivacyStatus = privacySetting.ToString(),
                    }
                };

                // This is kept for the progress percentage. Stream.Length throws
                // NotSupportedException for a stream that cannot seek.
                m_fileSize = clip.Length;

                // The part list must name every part set on the video above, or that part is not
                // written.
                var videosInsertRequest = youtubeService.Videos.Insert(video, "snippet,status", clip, "video/*");
                videosInsertRequest.ProgressChanged += videosInsertRequest_ProgressChanged;
                // Both handlers are attached before UploadAsync, so the returned video ID is
                // captured before the completion check below.
                videosInsertRequest.ResponseReceived += videosInsertRequest_ResponseReceived;
                // Resumable uploads need chunk sizes in multiples of 256 KB; this is 262,144
                // bytes.
                videosInsertRequest.ChunkSize = 256 * 1024;

                IUploadProgress uploadProgress = null;
                try
                {
                    uploadProgress = await videosInsertRequest.UploadAsync(cancellationToken);
                }
                catch (AggregateException e)
                {
                    result = new YouTubeUploadClipResult(false, e.Flatten().Message, string.Empty);
                }
                catch (TaskCanceledException)
                {
                    result = new YouTubeUploadClipResult(false, Resources.UploadCancelled, string.Empty);
                }

                // This is null only when one of the catches ran, and in that case result is
                // already set.
                if (uploadProgress != null)
                {
                    if (uploadProgress.Status == UploadStatus.Completed)
                    {
                        // Success, no error message
                        result = new YouTubeUploadClipResult(true, string.Empty, m_youTubeId);
                    }
                    else
                    {
                        // Any status other than Completed is treated as a failure, and its
                        // exception message is shown.
                        var errorString = uploadProgress.Exception.Message;

                        // If the response had a 401 unauthorized status in it, add some help text.
                        if (errorString.Contains("401"))
                        {
                            // The 401 check is a plain substring match on the message text. The
                            // help text is appended after one blank line.
                            var helpErrorString = new StringBuilder(errorString);
                            helpErrorString.AppendLine();
                            helpErrorString.AppendLine();
                            helpErrorString.Append(Resources.UnauthorizedErrorHelp);
                            errorString = helpErrorString.ToString();
                        }
                        result = new YouTubeUploadClipResult(false, errorString, string.Empty);
                    }
                }
            }
            else
            {
                // Reached only when Credentials is null.
                result = new YouTubeUploadClipResult(false, Resources.NotLoggedIn, string.Empty);
            }
            return result;
        }

        #endregion // UploadClipAsync Method

        #region OnLoggedInAsync Method

        /// <summary>
        /// Updates account information upon logging into YouTube.
        /// </summary>
        /// <returns>A Task object.</returns>
        protected override async Task OnLoggedInAsync()
        {
            var credentials = (YouTubeAccountCredentials)Credentials;
            var initializer = new BaseClientService.Initializer();
            initializer.HttpClientInitializer = credentials.UserCredential;
            initializer.ApplicationName = Assembly.GetExecutingAssembly().GetName().Name;

            var oAuth2Service = new Oauth2Service(initializer);
            Userinfo userInfo = null;
            try
            {
                // If this fails, the names and e-mail are left unchanged and only LoginMessage
                // records why.
                userInfo = await oAuth2Service.Userinfo.Get().ExecuteAsync();
            }
            catch (AggregateException e)
            {
                LoginMessage = Resources.FailedToObtainUserInformation + "(" + e.Flatten().Message + ")";
            }
            catch (TaskCanceledException)
            {
                LoginMessage = Resources.LoginCancelled;
            }
            catch (Exception e)
            {
                LoginMessage = Resources.FailedToObtainUserInformation + "(" + e.Message + ")";
            }

            if (userInfo != null)
            {
                FirstName = userInfo.GivenName;
                Surname = userInfo.FamilyName;
                // The Google account e-mail becomes the stored user name.
                Credentials.UserName = userInfo.Email;
            }
        }

        #endregion // OnLoggedInAsync Method

        #region Helper Methods

        /// <summary>
        /// Event handler for YouTube upload progress changes.
        /// This event handler is invoked when the upload process's progress changes.
        /// </summary>
        /// <param name="progress">The IUploadProgress object containing the upload status.</param>
        private void videosInsertRequest_ProgressChanged(IUploadProgress progress)
        {
            switch (progress.Status)
            {
                // Only Uploading raises UploadProgress; completion and failure are reported
                // through UploadClipAsync's result.
                case UploadStatus.Uploading:
                    if (UploadProgress != null)
                    {
                        // For example, 1,048,576 bytes sent of 4,194,304 gives 25. The cast
                        // truncates, so 99.9 reports as 99.
                        UploadProgress(this, new YouTubeUploadProgressEventArgs((int)((100.0) * ((double)progress.BytesSent / (double)m_fileSize))));
                    }
                    break;
            }
        }

        /// <summary>
        /// Event handler for getting YouTube data after the upload was completed.
        /// This event handler is invoked after the upload process is completed and YouTube returns information about the uploaded video.
        /// </summary>
        /// <param name="video">The Video object containing the result of the upload process.</param>
        private void videosInsertRequest_ResponseReceived(Video video)
        {
            // This runs while UploadAsync is still in progress, before the caller checks the
            // completion status.
            m_youTubeId = video.Id;
        }

        #endregion // Helper Methods

        #region Fields

        private long m_fileSize;
        private string m_youTubeId;

        #endregion // Fields
    }
}
