namespace DordaVio
{
    /// <summary>
    /// Handler for when an item within the collection changes, etc.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">
    /// The <see cref="DordaVio.CollectionWithEventItemEventArgs`1"/> instance containing the event data.
    /// </param>
    public delegate void CollectionWithEventItemEventHandler<TItem>(object sender, CollectionWithEventItemEventArgs<TItem> e);
}
