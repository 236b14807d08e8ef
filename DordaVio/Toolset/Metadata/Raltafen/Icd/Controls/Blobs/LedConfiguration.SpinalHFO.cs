/*
 * Keeps two ordered lists of LED channel names, one for the left side and one for the right.
 * Saving writes a version number and then each list as a count followed by its strings, and
 * loading reads the same layout. A persisted version newer than the current one is rejected
 * without reading the lists. AddLed fills the lists only on writable instances, and callers get
 * read-only views of them.
 */
using DordaVio.Toolset.Metadata.Raltafen.Icd.Controls;
using System;
using System.Collections.Generic;
using System.IO;

namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs
{
    public sealed class LedConfigAlarmLights : AlarmLights
    {
        /// <summary>
        /// Saving always writes this version, and loading accepts this version or any lower one.
        /// </summary>
        private const int s_currentVersion = 1;
        private readonly List<string> m_leftLeds = new List<string>();
        private readonly List<string> m_rightLeds = new List<string>();

        internal LedConfigAlarmLights()
        {
        }

        protected override bool OnLoad(BinaryReader reader,
                                       Action<string> addErrorMessage)
        {
            bool loadFailed = false;
            // For example, a persisted version of 2 reports an error, leaves both lists untouched
            // and returns false.
            int persistedfileVersion = reader.ReadInt32();
            if (persistedfileVersion > s_currentVersion)
            {
                addErrorMessage(BlobResources.PersistenceVersionTooNew);
                loadFailed = true;
            }
            else
            {
                // The left list must be read before the right one, matching the order in OnSave.
                LoadLeds(reader,
                         m_leftLeds);
                LoadLeds(reader,
                         m_rightLeds);
            }
            return !loadFailed;
        }

        private void LoadLeds(BinaryReader reader,
                              List<string> ledChannels)
        {
            // Items are appended to whatever the list already holds; a count of zero or less reads
            // nothing.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ledChannels.Add(reader.ReadString());
            }
        }

        protected override void OnSave(BinaryWriter writer)
        {
            writer.Write(s_currentVersion);
            SaveLeds(writer,
                     m_leftLeds);
            SaveLeds(writer,
                     m_rightLeds);
        }

        private void SaveLeds(BinaryWriter writer,
                              List<string> ledChannels)
        {
            // Each list is written as an Int32 count followed by each string in BinaryWriter's
            // length-prefixed form.
            writer.Write(ledChannels.Count);
            foreach (string c in ledChannels)
            {
                writer.Write(c);
            }
        }

        public IList<string> LeftLeds
        {
            // AsReadOnly wraps the live list, so callers see later additions but cannot change the
            // list themselves.
            get { return m_leftLeds.AsReadOnly(); }
        }

        public IList<string> RightLeds
        {
            get { return m_rightLeds.AsReadOnly(); }
        }

        public void AddLed(string channel, AlarmLightLocation location)
        {
            // Only instances that are not read-only can be changed; the IsReadOnly flag is
            // inherited.
            if (IsReadOnly)
            {
                throw new InvalidOperationException();
            }

            if (string.IsNullOrEmpty(channel))
            {
                throw new ArgumentNullException("channel");
            }

            // Duplicates are not checked, so a channel can be listed more than once or appear on
            // both sides.
            switch (location)
            {
            case AlarmLightLocation.Left:
                m_leftLeds.Add(channel);
                break;

            case AlarmLightLocation.Right:
                m_rightLeds.Add(channel);
                break;

            default:
                throw new UnexpectedEnumValueException("location",
                                                       (int)location,
                                                       typeof(AlarmLightLocation));
            }
        }
    }
}
