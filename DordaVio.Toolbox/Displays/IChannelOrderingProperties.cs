using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// Exposes the basic ordering properties for channels.
    /// </summary>
    public interface IChannelOrderingProperties
    {
        /// <summary>
        /// Gets the channel ordering.
        /// </summary>
        IOrdering<QuantifiedName> ChannelOrdering { get; }
    }
}
