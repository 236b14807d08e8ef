namespace DordaVio.Toolbox.Displays
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>
    ///     Manages shared instances of an <see cref="Icon" /> and its dark variant
    /// </summary>
    internal class CachedIcon : IDisposable
    {
        /// <summary>
        /// Icons are shared by content hash, so equal icons from different sources map to one entry
        /// and one dark variant.
        /// </summary>
        private static readonly Dictionary<string, CachedIcon> s_icons = new Dictionary<string, CachedIcon>();

        private readonly string m_key;
        private readonly bool m_disposeWhenFinished;
        private Icon m_darkIcon;

        private CachedIcon(string key, Icon value, bool disposeWhenFinished)
        {
            this.m_key = key;
            this.Icon = value;
            this.m_disposeWhenFinished = disposeWhenFinished;
        }

        /// <summary>
        ///     Gets or creates a cached instance of the <paramref name="icon" /> with the specified hash value
        /// </summary>
        public static CachedIcon Get(Icon icon, bool disposeWhenFinished)
        {
            // The hash is the cache key; two icons with the same hash are treated as the same
            // icon.
            string hash = icon.GetHash();
            CachedIcon cachedIcon;

            // On a hit the passed icon is not kept, so if the caller handed over ownership its
            // handle is destroyed here and the cached one is returned instead.
            if (s_icons.TryGetValue(hash, out cachedIcon))
            {
                cachedIcon.AddRef();
                if (disposeWhenFinished)
                    icon.DestroyIcon();
                return cachedIcon;
            }

            // A new entry starts with one reference, for this caller.
            cachedIcon = new CachedIcon(hash, icon, disposeWhenFinished);
            s_icons.Add(hash, cachedIcon);

            return cachedIcon;
        }

        /// <summary>
        /// Count of holders; each Get or AddRef must be matched by one Release.
        /// </summary>
        private int m_ref = 1;

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The primary icon is destroyed only if the cache owns it, whereas the dark icon
                // is always created here and so is always destroyed.
                if (this.m_disposeWhenFinished)
                    this.Icon?.DestroyIcon();

                this.Icon = null;
                this.m_darkIcon?.DestroyIcon();
                this.m_darkIcon = null;
            }
        }

        /// <summary>
        ///     Increment reference count
        /// </summary>
        internal void AddRef()
        {
            this.m_ref++;
        }

        /// <summary>
        ///     Decrement reference count and dispose of it it reaches zero
        /// </summary>
        internal void Release()
        {
            // At zero the entry leaves the shared table before disposal, so a later Get with the
            // same hash builds a fresh entry instead of returning a disposed one.
            this.m_ref--;

            if (this.m_ref != 0) { return; }

            s_icons.Remove(this.m_key);
            this.Dispose();
        }

        /// <summary>
        ///     Gets the primary icon
        /// </summary>
        public Icon Icon { get; private set; }

        /// <summary>
        ///     Gets the dark icon version.
        /// </summary>
        /// <value>The dark.</value>
        public Icon DarkIcon
        {
            get
            {
                // Built lazily on first use and kept until disposal; stays null while Icon is
                // null.
                if (this.m_darkIcon == null)
                    this.m_darkIcon = this.Icon?.InvertGreyscale();

                return this.m_darkIcon;
            }
        }
    }
}
