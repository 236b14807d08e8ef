/*
 * Placeholder strings for label formats; NameAndUnit puts the unit in parentheses.
 */
namespace DordaVio.Icd.Controls
{
    public static class LabelFormatTokens
    {
        public const string Name = "$name$";
        public const string Unit = "$unit$";
        public const string NameAndUnit = "$name$ ($unit$)";
    }
}
