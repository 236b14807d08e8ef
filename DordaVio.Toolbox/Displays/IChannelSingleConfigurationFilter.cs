using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// An interface that qualifies whether a given type is a channel
    /// and whether it meets a given single configuration filter.
    /// </summary>
    public interface IChannelSingleConfigurationFilter
    {
        /// <summary>
        /// Applies a filter that follows the single configuration paradigm.
        /// </summary>
        /// <param name="name">The name of the channel.</param>
        bool PassesFilter(QuantifiedName name);
    }
}
