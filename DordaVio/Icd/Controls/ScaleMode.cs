/*
 * Two-valued mode, Fixed or ChannelValue, selecting what drives scaling.
 */
namespace DordaVio.Icd.Controls
{
    public enum ScaleMode
    {
        Fixed,
        ChannelValue
    }
}
