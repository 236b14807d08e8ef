/*
 * Reads the entry assembly's title and description attributes on first access and caches each in a
 * static field, so later reads skip reflection.
 */
using System.Reflection;

namespace DordaVio {
    public static class ApplicationInfo {
        private static string m_title = null;
        private static string m_description = null;
        public static string Title {
            get {
                // Null and empty both count as not cached, so when the attribute is absent or
                // empty, every read queries reflection again and returns that null or empty value.
                if (string.IsNullOrEmpty(m_title)) {
                    object[] attribs = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                    if (attribs != null && attribs.Length > 0) {
                        m_title = (attribs[0] as AssemblyTitleAttribute).Title;
                    }
                }
                return m_title;
            }
        }
        public static string Description {
            get {
                if (string.IsNullOrEmpty(m_description)) {
                    object[] attribs = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                    if (attribs != null && attribs.Length > 0) {
                        // Only the first matching attribute is used.
                        m_description = (attribs[0] as AssemblyDescriptionAttribute).Description;
                    }
                }
                return m_description;
            }
        }
    }
}
