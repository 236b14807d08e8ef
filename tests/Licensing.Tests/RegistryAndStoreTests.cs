/*
 * Checks the registry read, write and delete extension methods on HKEY_CURRENT_USER, and checks
 * the acknowledgement store's file. Each test instance works under its own randomly named subkey,
 * and Dispose removes that subkey afterwards, so no test sees another's values. The store test
 * deletes the file it wrote.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Qualefen.SoftwareLicensing;
using Xunit;

namespace Licensing.Tests
{
    public class RegistryAndStoreTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes. xUnit makes a new instance for each
        /// test, so each test gets a fresh subkey.
        /// </summary>
        readonly string m_subKey = @"SOFTWARE\Licensing.Tests\" + Guid.NewGuid().ToString("N");
        static readonly RegistryKey s_root = Registry.CurrentUser;

        public void Dispose()
        {
            // Passing false means no exception is thrown if the subkey was never created.
            s_root.DeleteSubKeyTree(m_subKey, false);
        }

        [Fact]
        public void ValuesRoundTripAndMissingOnesGiveTheirDefaults()
        {
            // Nothing has been written yet, so each read returns the default it was given.
            Assert.True(s_root.ReadBool(m_subKey, "Flag", true));
            Assert.Equal(60, s_root.ReadInt(m_subKey, "Retry", 60));
            Assert.Equal("none", s_root.ReadString(m_subKey, "Text", "none"));

            s_root.SaveBool(m_subKey, "Flag", false);
            s_root.WriteInt(m_subKey, "Retry", 5);
            s_root.WriteString(m_subKey, "Text", "abc");
            var time = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            s_root.WriteDateTime(m_subKey, "When", time);

            Assert.False(s_root.ReadBool(m_subKey, "Flag", true));
            Assert.Equal(5, s_root.ReadInt(m_subKey, "Retry", 60));
            // A value written as an int can be read back as its text.
            Assert.Equal("5", s_root.ReadString(m_subKey, "Retry"));
            Assert.Equal("abc", s_root.ReadString(m_subKey, "Text"));
            var read = s_root.ReadDateTime(m_subKey, "When", DateTime.MinValue);
            Assert.Equal(time, read);
            // Both the value and its UTC kind survive the round trip.
            Assert.Equal(DateTimeKind.Utc, read.Kind);
        }

        [Fact]
        public void UnreadableDatesGiveTheDefaultAndDeletedValuesAreGone()
        {
            // A stored string that does not parse as a date makes the read fall back to the
            // default.
            s_root.WriteString(m_subKey, "When", "not a date");
            Assert.Equal(DateTime.MinValue, s_root.ReadDateTime(m_subKey, "When", DateTime.MinValue));

            Assert.True(s_root.ValueExists(m_subKey, "When"));
            Assert.True(s_root.DeleteValue(m_subKey, "When"));
            Assert.False(s_root.ValueExists(m_subKey, "When"));
            // Deleting a value that is already gone still gives true while its key exists. Only a
            // missing key gives false.
            Assert.True(s_root.DeleteValue(m_subKey, "When"));
            Assert.False(s_root.DeleteValue(m_subKey + @"\Missing", "When"));
        }

        [Fact]
        public void AcknowledgementIsWrittenToTheHiddenStore()
        {
            string fileName;
            using (var store = new AcknowledgementStore("ack"))
            {
                fileName = store.FileName;
                // Disposing the writer closes the store's stream before the store itself is
                // disposed. The file is read back only after both are closed.
                using (var writer = new StreamWriter(store.FileStream))
                {
                    writer.Write("<ack />");
                }
            }

            try
            {
                Assert.StartsWith(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Qualefen", "Software Licensing"), fileName);
                // The expected file name is the "ack" prefix, two groups of six digits and the
                // .c2v extension.
                Assert.Matches(@"ack\d{6}-\d{6}\.c2v$", fileName);
                Assert.Equal("<ack />", File.ReadAllText(fileName));
            }
            finally
            {
                // The finally block removes the file even when an assertion above fails.
                File.Delete(fileName);
            }
        }
    }
}
