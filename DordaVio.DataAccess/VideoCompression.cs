/*
 * Members have explicit values, so the default zero value is Mpeg2, not AutoDetect.
 */
namespace DordaVio.DataAccess
{
    public enum VideoCompression
    {
        Mpeg2 = 0,
        Mpeg1 = 1,
        Mpeg4 = 2,
        AutoDetect = 3
    }
}
