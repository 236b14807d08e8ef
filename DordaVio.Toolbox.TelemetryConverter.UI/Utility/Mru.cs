using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace DordaVio.Toolbox.TelemetryConverter.UI.Utility
{
    /// <summary>
    /// The most recently used settings files, newest first, kept between runs in a file of the
    /// user's application data.
    /// </summary>
    public sealed class Mru : ObservableCollection<string>
    {
        private const int s_maximumCount = 10;
        private readonly string m_filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ApplicationInfo.Title ?? string.Empty, "Mru.txt");

        public Mru()
        {
            if (File.Exists(m_filePath))
            {
                foreach (var filePath in File.ReadAllLines(m_filePath).Where(l => l.Length > 0).Take(s_maximumCount))
                    base.InsertItem(Count, filePath);
            }
        }

        /// <summary>
        /// Puts the path first; a path already listed moves up, and the oldest beyond the maximum
        /// drops off.
        /// </summary>
        public new void Add(string filePath)
        {
            base.Remove(filePath);
            Insert(0, filePath);
            while (Count > s_maximumCount)
                RemoveAt(Count - 1);
            Save();
        }

        public new void Remove(string filePath)
        {
            if (base.Remove(filePath))
                Save();
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(m_filePath));
            File.WriteAllLines(m_filePath, this);
        }
    }
}
