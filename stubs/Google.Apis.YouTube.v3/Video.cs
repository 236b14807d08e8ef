// Stand-in for the YouTube Data API v3 resources (not served by the package feed): the video and
// the parts the Toolbox sets.
using System.Collections.Generic;

namespace Google.Apis.YouTube.v3.Data
{
    public class Video
    {
        public string Id { get; set; }

        public VideoSnippet Snippet { get; set; }

        public VideoStatus Status { get; set; }
    }

    public class VideoSnippet
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public IList<string> Tags { get; set; }

        public string CategoryId { get; set; }
    }

    public class VideoStatus
    {
        public string PrivacyStatus { get; set; }
    }
}
