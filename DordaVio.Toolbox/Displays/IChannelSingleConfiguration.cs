using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// A single configuration of channels; the channel configuration pages find a display's
    /// channels through it.
    /// </summary>
    public interface IChannelSingleConfiguration : ISingleConfiguration<QuantifiedName>
    {
    }
}
