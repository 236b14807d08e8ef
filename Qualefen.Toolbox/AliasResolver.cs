#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;

#endregion

namespace Qualefen.Toolbox {
    /// <summary>
    /// Represents a combination of aliases and the actual items,
    /// or "resolved items", that they represent. Multiple aliases 
    /// can be defined for the same item. The resolved items are 
    /// held in memory.
    /// </summary>
    /// <remarks>
    /// This class is derived from IReadOnlyDictionary, and the 
    /// Keys property can therefore be used to obtain a list of 
    /// all defined aliases. Since multiple aliases can map to
    /// the same resolved item, this class also defines a 
    /// Values property that returns the full list of defined
    /// resolved items (including duplicates).
    /// </remarks>
    /// <typeparam name="TResolvedItem">
    /// Specifies the type of item represented by the alias.
    /// </typeparam>
    public class AliasResolver<TResolvedItem> : IReadOnlyDictionary<string, TResolvedItem> where TResolvedItem : class {
        #region Fields

        /// <summary>
        /// Holds aliases and their associated items.
        /// </summary>
        private readonly Dictionary<string, TResolvedItem> m_aliases = new Dictionary<string, TResolvedItem>();

        #endregion

        #region Events

        /// <summary>
        /// Raised when an alias is defined or redefined.
        /// </summary>
        public event EventHandler<AliasChangedEventArgs<TResolvedItem>> AliasChanged;

        #endregion

        #region Public methods

        /// <summary>
        /// Adds the specified alias, or if it already exists, updates the 
        /// resolved item that the alias refers to.
        /// </summary>
        /// <param name="alias">
        /// The new or updated alias.
        /// </param>
        /// <param name="item">
        /// An item to represent the new alias.
        /// </param>
        public virtual void Add(String alias, TResolvedItem item) {
            // Indexer assignment replaces any earlier item for the alias, so several aliases may
            // share one item but one alias never maps to two.
            m_aliases[alias] = item;

            // Raised on every call, including a redefinition with the same item, so handlers
            // cannot tell a new alias from an updated one.
            if (AliasChanged != null) {
                AliasChanged(this, new AliasChangedEventArgs<TResolvedItem> { Alias = alias, Item = item });
            }
        }

        /// <summary>
        /// Resolves the specified alias.
        /// </summary>
        /// <param name="alias">
        /// An alias.
        /// </param>
        /// <returns>
        /// The item represented by the alias, or null if the alias is unknown.
        /// </returns>
        public TResolvedItem Resolve(String alias) {
            // A null alias makes the dictionary throw ArgumentNullException rather than return
            // null.
            TResolvedItem ret;
            if (!m_aliases.TryGetValue(alias, out ret)) {
                // Because TResolvedItem is a class, null doubles as the "unknown" marker; callers
                // cannot tell an unknown alias from one stored with a null item.
                ret = null;
            }

            return ret;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets an alias.
        /// </summary>
        /// <param name="alias">
        /// An alias.
        /// </param>
        /// <returns>
        /// An item to represent the alias.
        /// </returns>
        public TResolvedItem this[String alias] {
            // Unlike Dictionary, reading an unknown alias returns null instead of throwing.
            get { return Resolve(alias); }
            // Goes through the virtual Add, so derived classes get their checks and filtering on
            // indexer writes too.
            set { Add(alias, value); }
        }

        #endregion
        #region IReadOnlyDictionary Members

        /// <summary>
        /// Determines whether the AliasResolver contains the specified
        /// alias.
        /// </summary>
        /// <param name="key">
        /// An alias.
        /// </param>
        /// <returns>
        /// True if the alias is known, false otherwise.
        /// </returns>
        public bool ContainsKey(string key) {
            return m_aliases.ContainsKey(key);
        }

        /// <summary>
        /// Gets a list of all known aliases.
        /// </summary>
        public IEnumerable<string> Keys {
            get { return m_aliases.Keys; }
        }

        /// <summary>
        /// Gets the resolved value for the specified alias, if 
        /// there is one.
        /// </summary>
        /// <param name="key">
        /// The alias to resolve.
        /// </param>
        /// <param name="value">
        /// Is set to the resolved value if one was found, or null
        /// otherwise.
        /// </param>
        /// <returns>
        /// True if a matching item was found, false otherwise.
        /// </returns>
        public bool TryGetValue(string key, out TResolvedItem value) {
            return m_aliases.TryGetValue(key, out value);
        }

        /// <summary>
        /// Gets a list of all resolved items, including duplicates.
        /// </summary>
        public IEnumerable<TResolvedItem> Values {
            // Items shared by several aliases appear once per alias.
            get { return m_aliases.Values; }
        }

        #endregion

        #region IReadOnlyCollection Members

        /// <summary>
        /// Gets the number of aliases currently defined.
        /// </summary>
        public int Count {
            get { return m_aliases.Count; }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Gets an enumerator that will iterate through the collection of aliases
        /// and their resolved items.
        /// </summary>
        public IEnumerator<KeyValuePair<string, TResolvedItem>> GetEnumerator() {
            return m_aliases.GetEnumerator();
        }

        /// <summary>
        /// Non-generic enumeration yields the same KeyValuePair entries as the generic one.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() {
            return m_aliases.GetEnumerator();
        }

        #endregion

    }
}
