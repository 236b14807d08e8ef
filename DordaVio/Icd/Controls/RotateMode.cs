/*
 * Two-valued mode, Fixed or ChannelValue, selecting what drives rotation.
 */
namespace DordaVio.Icd.Controls
{
    public enum RotateMode
    {
        Fixed,
        ChannelValue
    }
}
