using System;

namespace Qualefen.Toolbox
{
    /// <summary>
    /// Provides arguments for the <see cref="AliasManager{TResolvedItem}.AliasChanged"/> event.
    /// </summary>
    /// <typeparam name="TResolvedItem">The type of the alias.</typeparam>
    public class AliasChangedEventArgs<TResolvedItem> : EventArgs where TResolvedItem : class
    {
        #region Properties
        /// <summary>
        /// Gets or sets the alias.
        /// </summary>
        /// <value>
        /// The alias.
        /// </value>
        public string Alias { get; set; }

        /// <summary>
        /// Gets or sets the item.
        /// </summary>
        /// <value>
        /// The item.
        /// </value>
        public TResolvedItem Item { get; set; }
        #endregion
    }
}
