/*
 * Holds the category names that group control properties in designer property lists.
 */
namespace DordaVio.Icd.Controls
{
    internal static class Categories
    {
        public const string Data = "Toolset - Data";
        public const string Layout = "Toolset  - Layout";
    }
}
