/*
 * Tests SubClip and MFCopyWrapper. A clip is made of an outing loaded from a temporary text file,
 * and the test checks that both types throw on null or out-of-range arguments. The copy wrapper is
 * disposed through using.
 */
using System;
using System.IO;
using System.Threading;
using AnalysisHost.Model;
using DordaVio.DataAnalysis;
using Qualefen.Toolbox;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Media;
using Xunit;

namespace Toolbox.App.Tests
{
    /// <summary>
    /// Clip cutting: the clip's settings checks and the transcoder wrapper's argument rules.
    /// </summary>
    public class MediaTests
    {
        [Fact]
        public void ClipOfAnOutingIsNotMadeWhereNoTranscoderIsInstalled()
        {
            DataSelection dataSelection = new HostADM().Tasks.AddNew().AddDataSelection();
            string source = Outings.Write("time Speed[kph]\n0 10\n10 20\n");
            dataSelection.Outing = new HostOutingFactory().GetOuting(source);
            var metrics = new MetricAliasResolver { UnitSchemeManager = new UnitSchemeManager { UnitScheme = UnitScheme.Metric } };

            // SourcePath is expected to be the outing's file. Generate is expected to report false
            // and leave ClipPath null, since the test's name says no transcoder is installed.
            using (var clip = new SubClip(dataSelection, metrics, 0, TimeSpan.FromSeconds(5), false, false, false))
            {
                Assert.Equal(source, clip.SourcePath);
                Assert.False(clip.Generate(CancellationToken.None).Result);
                Assert.Null(clip.ClipPath);
            }
        }

        [Fact]
        public void ClipAndTranscoderRefuseEmptySettings()
        {
            DataSelection dataSelection = new HostADM().Tasks.AddNew().AddDataSelection();
            var metrics = new MetricAliasResolver();
            Assert.Throws<ArgumentNullException>(() => new SubClip(null, metrics, 0, TimeSpan.FromSeconds(1), false, false, false));
            // A zero duration is out of range, and a null data selection throws
            // ArgumentNullException before any other check.
            Assert.Throws<ArgumentOutOfRangeException>(() => new SubClip(dataSelection, metrics, 0, TimeSpan.Zero, false, false, false));

            using (var copy = new MFCopyWrapper())
            {
                // Each setter refuses a value it cannot use: a zero duration, a zero as the second
                // frame-rate argument, the unknown interlace mode, and a null second path to Copy.
                Assert.Throws<ArgumentOutOfRangeException>(() => copy.SetDuration(0));
                Assert.Throws<ArgumentOutOfRangeException>(() => copy.SetVideoFrameRate(30000, 0));
                Assert.Throws<ArgumentOutOfRangeException>(() => copy.SetVideoInterlaceMode(_MFVideoInterlaceMode.MFVideoInterlace_Unknown));
                Assert.Throws<ArgumentNullException>(() => copy.Copy("source.mp4", null));
            }
        }
    }
}
