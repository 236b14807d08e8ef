/*
 * Unspecified is 2, so the default zero value of this enum is SIF.
 */
namespace DordaVio.DataAccess
{
    public enum VideoResolution
    {
        SIF = 0,
        D1 = 1,
        Unspecified = 2
    }
}
