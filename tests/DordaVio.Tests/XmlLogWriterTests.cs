/*
 * Checks that XmlLogWriter writes Log entries as XML to a per-application log folder and prunes
 * old files there. Each test points XDG_DATA_HOME at a fresh temporary folder so the folder lookup
 * lands there. It then calls Log.Start, opens a writer, adds entries and ends the log inside the
 * writer's using block. Afterwards it reads the file back through XmlLogWriter.LogLocation,
 * deletes the folder and clears the variable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DordaVio.Diagnostics;
using Xunit;

namespace DordaVio.Tests
{
    public class XmlLogWriterTests
    {
        [Fact]
        public void LogEntriesAreWrittenToTheApplicationLogFolderAndOldFilesAreErased()
        {
            // The product folder resolves under the user's local application data folder here.
            string dataHome = Path.Combine(Path.GetTempPath(), "dordavio-log-" + Guid.NewGuid().ToString("N"));
            // The StartsWith check below confirms that the application folder follows this
            // variable on this platform.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            string logFolder = Path.Combine(Folders.GetApplicationFolderPath("LogTest", Folders.ApplicationFolder.Logs), Process.GetCurrentProcess().ProcessName, "Log");
            Assert.StartsWith(dataHome, logFolder);
            Directory.CreateDirectory(logFolder);
            // Thirty old files are dated 60 down to 31 days back, so old 00 is the oldest; pruning
            // must drop the oldest and keep old 29.
            for (int i = 0; i < 30; i++)
            {
                string old = Path.Combine(logFolder, "old " + i.ToString("00") + " log.xml");
                File.WriteAllText(old, "<log></log>");
                File.SetCreationTime(old, DateTime.Now.AddDays(i - 60));
                File.SetLastWriteTime(old, DateTime.Now.AddDays(i - 60));
            }
            // The larger of MaximumLogFiles and the count of running processes of this name. The
            // number of .xml files left after logging must equal it.
            int keep = Math.Max(XmlLogWriter.MaximumLogFiles, Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length);

            Log.Start();
            using (new XmlLogWriter("LogTest", "run", false))
            {
                Log.Add(Severity.Warning, "Engine", "Oil at {0} <low>", 1.5);
                // Debug entries are not written. The file holds five items: the Warning, three
                // Critical items from the exception chain with the inner exception in the fourth,
                // and the Information closing item.
                Log.Add(Severity.Debug, "Engine", "not written");
                Log.Add("Loader", new InvalidOperationException("outer", new FormatException("inner")));
                Log.End();
            }

            string[] files = Directory.GetFiles(logFolder, "*.xml");
            Assert.Equal(keep, files.Length);
            Assert.DoesNotContain(Path.Combine(logFolder, "old 00 log.xml"), files);
            Assert.Contains(Path.Combine(logFolder, "old 29 log.xml"), files);

            Assert.StartsWith(logFolder, XmlLogWriter.LogLocation);
            Assert.EndsWith(" run log.xml", XmlLogWriter.LogLocation);
            XElement[] items = XDocument.Load(XmlLogWriter.LogLocation).Root.Elements("item").ToArray();
            Assert.Equal(new[] { "Warning", "Critical", "Critical", "Critical", "Information" }, items.Select(e => (string)e.Attribute("severity")));
            // The {0} placeholder is filled from the argument, and angle brackets in the text come
            // out as round brackets.
            Assert.Equal("Oil at 1.5 (low)", (string)items[0].Attribute("description"));
            Assert.StartsWith("Exception: inner", (string)items[3].Attribute("description"));
            Assert.Equal("Closing Log File", (string)items[4].Attribute("description"));
            Directory.Delete(dataHome, true);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        }

        [Fact]
        public void AnAmpersandInAnEntryKeepsTheLogFileReadable()
        {
            string dataHome = Path.Combine(Path.GetTempPath(), "dordavio-log-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);

            Log.Start();
            using (new XmlLogWriter("LogTest", "amp", false))
            {
                // Ampersands in the source and description must leave the file parseable and read
                // back unchanged as attribute values.
                Log.Add(Severity.Warning, "Oil & Water", "Fish & chips");
                Log.End();
            }

            XElement item = XDocument.Load(XmlLogWriter.LogLocation).Root.Elements("item").First();
            Assert.Equal("Oil & Water", (string)item.Attribute("source"));
            Assert.Equal("Fish & chips", (string)item.Attribute("description"));
            Directory.Delete(dataHome, true);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        }
    }
}
