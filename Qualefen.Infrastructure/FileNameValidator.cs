/*
 * Checks a proposed file name and, when it is rejected, returns a message fit for display.
 */
using System.Globalization;
using System.IO;
using Qualefen.Infrastructure.Properties;

namespace Qualefen.Infrastructure
{
    /// <summary>
    /// Checks that a name can be used as a file name.
    /// </summary>
    public static class FileNameValidator
    {
        public static bool IsValid(string fileName, out string errorMessage)
        {
            errorMessage = null;
            // Null, empty and whitespace-only names all get the same empty-name message.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                errorMessage = Resources.FileNameIsEmpty;
            }
            else if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                // The message lists every character Path.GetInvalidFileNameChars returns,
                // separated by spaces; e.g. "a/b" is rejected because '/' is in that set.
                errorMessage = string.Format(CultureInfo.CurrentCulture, Resources.FileNameCannotContainX, string.Join(" ", Path.GetInvalidFileNameChars()));
            }
            return errorMessage == null;
        }
    }
}
