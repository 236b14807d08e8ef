/*
 * Enumerates two condition kinds, where Group is 0 and Comparison is 1.
 */
namespace DordaVio.Toolbox.PopUpAlarms.Definitions
{
    public enum ConditionType
    {
        Group,
        Comparison
    }
}
