/*
 * Tags ticks as Major or Minor; Major is zero, so it is the default.
 */
namespace DordaVio.Icd.Controls
{
    public enum TickType
    {
        Major,
        Minor
    }
}
