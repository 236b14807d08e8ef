/*
 * Selected-items tree for QuantifiedName channels, built from the Channels resource and the shared
 * selected-channel state.
 */
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays.Properties;

namespace DordaVio.Toolbox.Displays
{
    internal sealed class SelectedChannelsTree : SelectedItemsTree<QuantifiedName>
    {
        public SelectedChannelsTree() :
            base(Resources.Channels, StandardSharedState.SelectedChannel)
        {
        }
    }
}
