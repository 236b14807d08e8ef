// Stand-in for the YouTube Data API v3 client (not served by the package feed): the service and the
// video insert upload. YouTube is a sign-in service that cannot be reached from here, so an upload
// reports failure without sending anything.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.YouTube.v3.Data;

namespace Google.Apis.YouTube.v3
{
    public class YouTubeService
    {
        public YouTubeService(BaseClientService.Initializer initializer)
        {
            if (initializer == null) throw new ArgumentNullException("initializer");
            Videos = new VideosResource();
        }

        public VideosResource Videos { get; private set; }

        public static class Scope
        {
            public const string YoutubeUpload = "https://www.googleapis.com/auth/youtube.upload";
        }
    }

    public class VideosResource
    {
        public InsertMediaUpload Insert(Video body, string part, Stream stream, string contentType)
        {
            return new InsertMediaUpload(body, stream);
        }

        public class InsertMediaUpload
        {
            private readonly Stream m_stream;

            internal InsertMediaUpload(Video body, Stream stream)
            {
                Body = body;
                m_stream = stream;
            }

            public Video Body { get; private set; }

            public int ChunkSize { get; set; }

            public event Action<IUploadProgress> ProgressChanged;

            public event Action<Video> ResponseReceived;

            /// <summary>
            /// The service cannot be reached: the upload fails, having sent nothing.
            /// </summary>
            public Task<IUploadProgress> UploadAsync(CancellationToken cancellationToken)
            {
                cancellationToken.ThrowIfCancellationRequested();
                IUploadProgress progress = new Progress(new InvalidOperationException("The YouTube service cannot be reached."));
                ProgressChanged?.Invoke(progress);
                return Task.FromResult(progress);
            }

            private sealed class Progress : IUploadProgress
            {
                public Progress(Exception exception)
                {
                    Exception = exception;
                }

                public UploadStatus Status { get { return UploadStatus.Failed; } }

                public long BytesSent { get { return 0; } }

                public Exception Exception { get; private set; }
            }
        }
    }
}
