using System;
using System.Linq;

namespace DordaVio
{
    /// <summary>
    /// An attribute that maps a <see cref="System.Environment.SpecialFolder"/> value
    /// to one from Microsoft's KnownFolders.h
    /// (http://msdn.microsoft.com/en-us/library/windows/desktop/dd378457.aspx).
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field,
                            AllowMultiple = false,
                            Inherited = false)]
    public class KnownFolderAttribute : System.Attribute
    {
        /// <summary>
        /// Gets or sets the GUID value.
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// Initializes the <see cref="KnownFolderAttribute"/> class.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        public KnownFolderAttribute(string guid)
        {
            // Stored as given; it is not parsed or checked as a GUID here.
            Guid = guid;
        }
    }
}
