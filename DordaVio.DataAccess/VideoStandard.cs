/*
 * Unspecified is 2, so the default zero value of this enum is NTSC.
 */
namespace DordaVio.DataAccess
{
    public enum VideoStandard
    {
        NTSC = 0,
        PAL = 1,
        Unspecified = 2
    }
}
