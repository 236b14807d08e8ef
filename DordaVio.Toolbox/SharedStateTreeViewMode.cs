namespace DordaVio.Toolbox
{
    /// <summary>
    /// Describes the different methods the shared state can be rendered.
    /// </summary>
    public enum SharedStateTreeViewMode
    {
        /// <summary>
        /// Not determined yet...
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// The entire shared state is rendered.
        /// </summary>
        All = 2,

        /// <summary>
        /// The nodes of the shared state that are available are rendered
        /// while the other nodes are hidden.  This can only be the case if 
        /// there is an active BaseTask created for the nodes that are rendered.
        /// </summary>
        Available = 1
    }
}
