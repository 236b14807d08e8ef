namespace DordaVio.Toolbox.Controls.Controls
{
    /// <summary>
    /// Interface for use by <see cref="SelectableItemsControl"/>
    /// </summary>
    public interface ISelectable
    {
        /// <summary>
        /// SelectableItemsControl flips this flag on each left click on the item.
        /// </summary>
        bool IsSelected { get; set; }
    }
}
