using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Qualefen.Toolbox.Properties;

namespace Qualefen.Toolbox
{
    /// <summary>
    /// Keeps the recent and favourite outing lists of one outing kind in the user settings, each as
    /// the XML of its list of OutingInfo. An empty or unreadable setting gives an empty list.
    /// </summary>
    public abstract class RecentOutingsListStorage
    {
        private static readonly XmlSerializer s_serializer = new XmlSerializer(typeof(List<OutingInfo>));

        protected abstract string RecentOutings { get; set; }
        protected abstract string FavoriteOutings { get; set; }

        public List<OutingInfo> LoadRecentOutings()
        {
            return Load(RecentOutings);
        }

        public List<OutingInfo> LoadFavoriteOutings()
        {
            return Load(FavoriteOutings);
        }

        public void SaveRecentOutings(List<OutingInfo> outings)
        {
            RecentOutings = Serialize(outings);
            Settings.Default.Save();
        }

        public void SaveFavoriteOutings(List<OutingInfo> outings)
        {
            FavoriteOutings = Serialize(outings);
            Settings.Default.Save();
        }

        private static List<OutingInfo> Load(string xml)
        {
            if (!String.IsNullOrEmpty(xml))
            {
                try
                {
                    using (var reader = new StringReader(xml))
                        return (List<OutingInfo>)s_serializer.Deserialize(reader);
                }
                catch (InvalidOperationException)
                {
                    // Not a list written here: start again with an empty one.
                }
            }

            return new List<OutingInfo>();
        }

        private static string Serialize(List<OutingInfo> outings)
        {
            using (var writer = new StringWriter())
            {
                s_serializer.Serialize(writer, outings ?? new List<OutingInfo>());
                return writer.ToString();
            }
        }
    }

    /// <summary>
    /// The lists of outings opened as the current outing.
    /// </summary>
    public class RecentCurrentOutingsListStorage : RecentOutingsListStorage
    {
        protected override string RecentOutings
        {
            get { return Settings.Default.RecentOutings; }
            set { Settings.Default.RecentOutings = value; }
        }

        protected override string FavoriteOutings
        {
            get { return Settings.Default.FavoriteOutings; }
            set { Settings.Default.FavoriteOutings = value; }
        }
    }

    /// <summary>
    /// The lists of outings opened as the datum (reference) outing.
    /// </summary>
    public class RecentDatumOutingsListStorage : RecentOutingsListStorage
    {
        protected override string RecentOutings
        {
            get { return Settings.Default.RecentDatumOutings; }
            set { Settings.Default.RecentDatumOutings = value; }
        }

        protected override string FavoriteOutings
        {
            get { return Settings.Default.FavoriteDatumOutings; }
            set { Settings.Default.FavoriteDatumOutings = value; }
        }
    }
}
