/*
 * Describes one entry of the kind EditorFileViewModel keeps in its Errors list: an icon, a number,
 * a message, and the file, line and column it refers to. Every value is set once through the
 * constructor and cannot change afterwards, because all setters are private.
 */
using System.Windows.Media.Imaging;

namespace DordaVio.Toolbox.AdvancedMath.ViewModels.AdvancedMathScriptEditorViewModels
{
    public class Error
    {
        public Error(BitmapSource icon, int errorNumber, string errorText, string fileName, int line, int column)
        {
            Icon = icon;
            ErrorNumber = errorNumber;
            ErrorText = errorText;
            FileName = fileName;
            // Line and column are stored exactly as given, with no check of range or base.
            Line = line;
            Column = column;
        }

        public BitmapSource Icon
        {
            get;
            private set;
        }

        public int ErrorNumber
        {
            get;
            private set;
        }

        public string ErrorText
        {
            get;
            private set;
        }

        public string FileName
        {
            get;
            private set;
        }

        public int Line
        {
            get;
            private set;
        }

        public int Column
        {
            get;
            private set;
        }
    }
}
