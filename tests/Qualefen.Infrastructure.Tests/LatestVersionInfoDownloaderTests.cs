/*
 * Tests LatestVersionInfoDownloader against an in-process server. Download serves the given XML,
 * starts DownloadAsync and blocks until either the result callback or the error callback signals,
 * then returns whichever value was set. A complete manifest yields the version, description and
 * download URL; a manifest that lacks parts yields the exception types these tests expect, with no
 * result.
 */
using System;
using System.Text;
using System.Threading;
using Xunit;

namespace Qualefen.Infrastructure.Tests
{
    public class LatestVersionInfoDownloaderTests
    {
        private static (VersionInfo, Exception) Download(string content)
        {
            using (var server = new LocalWebServer())
            using (var done = new ManualResetEvent(false))
            {
                server.Add("VersionInfo.xml", Encoding.UTF8.GetBytes(content));
                VersionInfo info = null;
                Exception error = null;
                new LatestVersionInfoDownloader().DownloadAsync(server.RootUrl + "VersionInfo.xml",
                    i => { info = i; done.Set(); },
                    e => { error = e; done.Set(); });
                // Waits at most 30 seconds, so a callback that never fires fails the test instead
                // of hanging it.
                Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
                return (info, error);
            }
        }

        [Fact]
        public void ReadsTheLatestVersionFromTheServedManifest()
        {
            // VersionInfo is nested under a Latest root element, with all four version parts:
            // 4.2.310.7.
            var (info, error) = Download(
                "<Latest><VersionInfo><Major>4</Major><Minor>2</Minor><Build>310</Build><Revision>7</Revision>" +
                "<Description>Faster maps</Description><DownloadUrl>http://127.0.0.1/Setup.exe</DownloadUrl></VersionInfo></Latest>");

            Assert.Null(error);
            Assert.Equal(new Version(4, 2, 310, 7), info.Version);
            Assert.Equal("Faster maps", info.Description);
            Assert.Equal("http://127.0.0.1/Setup.exe", info.DownloadUrl);
        }

        [Fact]
        public void ReportsAManifestWithoutAVersionPartAsAnError()
        {
            // Build and Revision are missing and the root is VersionInfo itself.
            var (info, error) = Download("<VersionInfo><Major>4</Major><Minor>2</Minor></VersionInfo>");

            Assert.Null(info);
            Assert.IsType<NullReferenceException>(error);
        }

        [Fact]
        public void ReportsAManifestWithoutVersionInfoAsAnError()
        {
            // No VersionInfo element at all.
            var (info, error) = Download("<Latest><Release>4.2</Release></Latest>");

            Assert.Null(info);
            Assert.IsType<InvalidOperationException>(error);
        }
    }
}
