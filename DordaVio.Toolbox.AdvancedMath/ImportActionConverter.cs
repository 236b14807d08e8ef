/*
 * Maps ImportAction values to and from fixed display strings; for each of the three values
 * StringToEnum reverses EnumToString.
 */
using DordaVio.DataAnalysis;


namespace DordaVio.Toolbox.AdvancedMath
{
    static class ImportActionConverter
    {
        private const string Overwrite = "Overwrite";
        private const string Rename = "Rename";
        private const string DoNotImport = "Do not import";

        public static string EnumToString(ImportAction importAction)
        {
            // Any other enum value yields an empty string.
            string retval = string.Empty;

            switch (importAction)
            {
                case ImportAction.Rename:
                    retval = Rename;
                    break;
                case ImportAction.Overwrite:
                    retval = Overwrite;
                    break;
                case ImportAction.DoNotImport:
                    retval = DoNotImport;
                    break;
            }

            return retval;
        }

        public static ImportAction StringToEnum(string importAction)
        {
            // Matching is exact and case-sensitive; null or any other text falls back to
            // DoNotImport.
            ImportAction retval = ImportAction.DoNotImport;

            switch(importAction)
            {
                case Rename:
                    retval = ImportAction.Rename;
                    break;
                case Overwrite :
                    retval = ImportAction.Overwrite;
                    break;
                case DoNotImport:
                    retval = ImportAction.DoNotImport;
                    break;
            }

            return retval;
        }
    }
}
