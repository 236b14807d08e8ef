namespace DordaVio.Toolbox
{
    /// <summary>
    /// Enumeration of state that the applications will expose commonly.
    /// </summary>
    public enum StandardSharedState
    {
        /// <summary>
        /// Members take implicit values from zero in declaration order, so inserting or reordering
        /// entries changes the numbers of all later members.
        /// </summary>
        Filter,
        ShowUndefined,
        TreeViewMode,
        TaskTree,
        TaskProperties,
        OutingProperties,
        SelectedChannelsTree,
        XYCSelectedChannelsTree,
        AllChannelsTree,
        ChannelProperties,
        SelectedEventsTree,
        AllEventsTree,
        EventProperties,
        RealtimeServers,
        AllFavoritesTree,
        FavouritesProperties,
        SelectedMediaChannelsTree,
        AllMediaChannelsTree,
        SelectedMetricsTree,
        AllMetricsTree,
        MetricProperties,
        SelectedChannel,
        SelectedDash,
        SelectedEvent,
        SelectedMediaChannel,
        SelectedMetric,
        SelectedFavorite,
        SelectedTaskOrDataSelection,

        /// <summary>
        /// No shared state: a tree created with it keeps its selection to itself.
        /// </summary>
        None = -1
    }
}
