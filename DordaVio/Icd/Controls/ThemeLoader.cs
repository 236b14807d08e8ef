using System.IO;
using System.Text;

namespace DordaVio.Icd.Controls
{
    public class ThemeLoader
    {
        #region Public methods

        /// <summary>
        /// Gets the name of the theme file.
        /// </summary>
        /// <returns>The file name.</returns>
        public static string GetThemeFileName()
        {
            // The whole file is decoded as UTF-8; a leading byte order mark and surrounding
            // whitespace or line breaks are removed before it is appended to the folder prefix. An
            // empty file yields just the folder.
            var result = "";

            var path = "C:/Projects/ICD/Mains/Edge/Samples/Themes/";
            using (var fs = File.OpenRead(@"C:/Projects/ICD/Mains/Edge/DordaVio.Toolset.Metadata.Raltafen.Icd.Scratchpad/Themes/Theme.txt"))
            using (BinaryReader reader = new BinaryReader(fs))
            {
                int count = (int)fs.Length;
                byte[] characters = new byte[count];
                fs.Read(characters, 0, count);

                var themeName = Encoding.UTF8.GetString(characters, 0, count).TrimStart('\uFEFF').Trim();
                result = path + themeName;
            }

            return result;
        }

        #endregion
    }
}
