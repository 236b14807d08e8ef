/*
 * Round-trips the converter settings classes through BinaryWriter and BinaryReader. Each test
 * writes one object into a memory stream through Written, reads it into a fresh default object and
 * compares the fields. Version handling is checked too: a version-one output record leaves the
 * fields it lacks at their earlier values, and version numbers above those the readers know throw
 * PersistenceVersionTooNewException.
 */
using System;
using System.IO;
using DordaVio.Toolbox.TelemetryConverter.DataAccess.Input.PdsLog;
using DordaVio.Toolbox.TelemetryConverter.DataAccess.Input.RtDirect;
using DordaVio.Toolbox.TelemetryConverter.DataAccess.Output.RtDirect;
using DordaVio.Toolbox.TelemetryConverter.Input;
using Xunit;

namespace TelemetryConverter.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Written flushes the writer so buffered bytes reach the stream, and rewinds to 0, since
        /// otherwise the reader would start at the end. The writer is left undisposed because
        /// disposing a BinaryWriter closes the stream the returned reader needs.
        /// </summary>
        private static BinaryReader Written(Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            write(writer);
            writer.Flush();
            stream.Position = 0;
            return new BinaryReader(stream);
        }

        [Fact]
        public void PiDatasetSettingsReadBackWhatWasWritten()
        {
            var written = new PdsLogTelemetryInputSettings { Source = @"C:\Data\Run 3.pds", UpdateIntervalMilliseconds = 50, Loop = true, DistanceChannel = "Lap Distance", PlaybackRate = 2.5 };
            var read = new PdsLogTelemetryInputSettings();

            var reader = Written(written.Write);
            read.Read(reader);

            Assert.Equal(written.Source, read.Source);
            Assert.Equal(50, read.UpdateIntervalMilliseconds);
            Assert.True(read.Loop);
            Assert.Equal("Lap Distance", read.DistanceChannel);
            Assert.Equal(2.5, read.PlaybackRate);
            // Position equal to Length shows that Read consumed exactly the bytes Write produced,
            // with nothing left over.
            Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
        }

        [Fact]
        public void RtDirectInputSettingsReadBackWhatWasWritten()
        {
            var written = new RtDirectTelemetryInputSettings { Server = "localhost", Port = 50000, UseDefaultSource = false, Source = "Car 2" };
            var read = new RtDirectTelemetryInputSettings();

            read.Read(Written(written.Write));

            Assert.Equal("localhost", read.Server);
            Assert.Equal(50000, read.Port);
            Assert.False(read.UseDefaultSource);
            Assert.Equal("Car 2", read.Source);
        }

        [Fact]
        public void RtDirectOutputSettingsReadBackWhatWasWritten()
        {
            var written = new RtDirectTelemetryOutputSettings { ProviderName = "$car$ - $driver$", ProviderPort = 50001, ResetOnOutingNumberChange = false, UseMulticast = true, MulticastAddress = "127.0.0.1", MulticastPort = 50002, LocalNetworkAddress = "127.0.0.1", TTL = 1 };
            var read = new RtDirectTelemetryOutputSettings();

            read.Read(Written(written.Write));

            Assert.Equal("$car$ - $driver$", read.ProviderName);
            Assert.Equal(50001, read.ProviderPort);
            Assert.False(read.ResetOnOutingNumberChange);
            Assert.True(read.UseMulticast);
            Assert.Equal("127.0.0.1", read.MulticastAddress);
            Assert.Equal(50002, read.MulticastPort);
            Assert.Equal("127.0.0.1", read.LocalNetworkAddress);
            Assert.Equal(1, read.TTL);
        }

        [Fact]
        public void RtDirectOutputSettingsOfVersionOneKeepTheMulticastDefaults()
        {
            // UseMulticast and TTL are set away from their defaults so the test can see that
            // reading an old record keeps them instead of resetting them.
            var read = new RtDirectTelemetryOutputSettings { UseMulticast = true, TTL = 7 };

            var reader = Written(w =>
            {
                // A hand-built version-1 record: the version as a uint, the provider name, the
                // port, then one bool, with no multicast fields after it.
                w.Write(1u);
                w.Write("Old");
                w.Write(50001);
                w.Write(false);
            });
            read.Read(reader);

            Assert.Equal("Old", read.ProviderName);
            Assert.Equal(50001, read.ProviderPort);
            Assert.True(read.UseMulticast);
            Assert.Equal(7, read.TTL);
            Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
        }

        [Fact]
        public void SettingsOfANewerVersionAreRefused()
        {
            // The second case writes a default playback-settings record before the 2, so the
            // exception shows the Pi Dataset reader reading those base settings before its own
            // version number. The output settings are only refused at 3.
            Assert.Throws<PersistenceVersionTooNewException>(() => new PdsLogTelemetryInputSettings().Read(Written(w => w.Write(2u))));
            Assert.Throws<PersistenceVersionTooNewException>(() => new PdsLogTelemetryInputSettings().Read(Written(w =>
            {
                new PlaybackTelemetryInputSettings().Write(w);
                w.Write(2u);
            })));
            Assert.Throws<PersistenceVersionTooNewException>(() => new RtDirectTelemetryInputSettings().Read(Written(w => w.Write(2u))));
            Assert.Throws<PersistenceVersionTooNewException>(() => new RtDirectTelemetryOutputSettings().Read(Written(w => w.Write(3u))));
        }
    }
}
