/*
 * An images blob named "DisplayTheme" that also holds a XAML ResourceDictionary theme and a set of
 * named custom XAML strings. SetTheme and AddCustomXaml throw when the blob is read-only. Saving
 * writes a version, the base image data, the raw theme bytes as a length-prefixed stream, and then
 * a count of name/XAML pairs. Loading reads the same sequence back and parses the theme into
 * Theme. SetTheme only keeps the raw stream for the next save; Theme itself is set by loading or
 * cleared by a reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows;


namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs
{
    public sealed class ThemeBlob
      : ImagesBlob
    {
        public ThemeBlob()
          : base(s_name, true)
        {
        }

        public ThemeBlob(BlobLoader loader)
          : base(s_name, true)
        {
            Init(loader);
        }

        public ResourceDictionary Theme { get; private set; }

        public IDictionary<String, String> CustomXaml
        {
            get
            {
                // A read-only view over the live dictionary: later additions show through, but
                // callers cannot change it.
                return new ReadOnlyDictionary<String, String>(m_customXaml);
            }
        }

        public void SetTheme(Stream stream)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException();
            }
            // An empty stream is refused as well, since it would be saved as length 0 and load
            // back as a null theme.
            if (stream == null || stream.Length == 0)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            m_rawThemeStream = stream;
        }

        public void AddCustomXaml(String name, String xaml)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException();
            }
            // Names must be unique; the name is checked before the XAML text is.
            if (m_customXaml.ContainsKey(name))
            {
                throw new ArgumentException(
                    "A custom XAML stream with this name has already been defined",
                    nameof(name));
            }
            if (String.IsNullOrEmpty(xaml))
            {
                throw new ArgumentNullException(nameof(xaml));
            }
            m_customXaml.Add(name, xaml);
        }


        protected override void OnReset()
        {
            Theme = null;
            m_customXaml.Clear();
            ResetImages();
        }

        protected override Boolean OnLoad(BinaryReader reader)
        {
            var result = false;

            var version = reader.ReadInt32();
            if (version <= s_currentVersion)
            {
                // The && operators stop early, so the theme and custom XAML are not read once an
                // earlier step fails.
                if (base.OnLoad(reader) &&
                    LoadTheme(reader) &&
                    LoadCustomXaml(reader))
                {
                    result = true;
                }
            }
            else
            {
                AddErrorMessage(BlobResources.PersistenceVersionTooNew);
            }
            return result;
        }

        private Boolean LoadTheme(BinaryReader reader)
        {
            var success = true;
            try
            {
                // Theme ends up null when the stored length was zero; parse failures are reported
                // and make the load fail.
                Theme = reader.ReadXaml<ResourceDictionary>();
            }
            catch (Exception e)
            {
                AddErrorMessage(String.Format(
                    CultureInfo.CurrentCulture,
                    BlobResources.FailedToLoadThemeX,
                    e.Message));
                success = false;
            }
            return success;
        }

        private Boolean LoadCustomXaml(BinaryReader reader)
        {
            var success = true;
            // Bad entries are reported and skipped, but the loop still reads every pair so that
            // the stream stays in step. For example, with a count of 3 and an empty second name,
            // two entries are added and the method returns false.
            var count = reader.ReadInt32();
            for (var i = 0; i < count; ++i)
            {
                var name = reader.ReadString();
                var xaml = reader.ReadString();
                if (String.IsNullOrEmpty(name))
                {
                    AddErrorMessage(String.Format(
                        CultureInfo.CurrentCulture,
                        BlobResources.FailedToLoadCustomDataXY,
                        i,
                        BlobResources.NoNameProvidedForImage));
                    success = false;
                }
                else if (String.IsNullOrEmpty(xaml))
                {
                    AddErrorMessage(String.Format(
                        CultureInfo.CurrentCulture,
                        BlobResources.FailedToLoadCustomDataXY,
                        name,
                        BlobResources.UnknownError));
                    success = false;
                }
                else
                {
                    m_customXaml.Add(name, xaml);
                }
            }
            return success;
        }

        protected override void OnSave(BinaryWriter writer)
        {
            // This write order must match the read order in OnLoad.
            writer.Write(s_currentVersion);
            base.OnSave(writer);
            SaveTheme(writer);
            SaveCustomXaml(writer);
        }

        private void SaveTheme(BinaryWriter writer)
        {
            // Writes the bytes given to SetTheme; if none were set, it writes a zero length.
            writer.WriteXamlStream(m_rawThemeStream);
        }

        private void SaveCustomXaml(BinaryWriter writer)
        {
            writer.Write(m_customXaml.Count);
            foreach (var xaml in m_customXaml)
            {
                writer.Write(xaml.Key);
                writer.Write(xaml.Value);
            }
        }


        private Stream m_rawThemeStream;
        private readonly Dictionary<String, String> m_customXaml =
            new Dictionary<String, String>();

        private const Int32 s_currentVersion = 1;
        private const String s_name = "DisplayTheme";
    }
}
