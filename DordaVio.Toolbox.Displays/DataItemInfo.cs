using System;
using System.Drawing;
using System.Windows;
using DordaVio.Toolbox.Forms;
using DordaVio.Toolbox.Integration;
using DordaVio.DataAnalysis;
using DordaVio;
using Color = System.Drawing.Color;

namespace DordaVio.Toolbox.Displays
{
	/// <summary>
	/// This class defines a class containing commonly used data about names/data items.
	/// </summary>
	public abstract class DataItemInfo
        : IDisposable
	{
		#region Construction -----------------------------------------------------
		/// <summary>
		/// Initializes a new instance of the DataItemInfo class.
		/// </summary>
		protected DataItemInfo(Action<DataItemInfo> updateDisplayName, Action<DataItemInfo> updateIcon,
            Action<DataItemInfo> updateBitmapIcon, Action<DataItemInfo> updateIsDisplayed)
		{
            // The actions are invoked without null checks, on the first read of each lazy value.
            this.m_updateDisplayName = updateDisplayName;
            this.m_updateIcon = updateIcon;
            this.m_updateBitmapIcon = updateBitmapIcon;
            this.m_updateIsDisplayed = updateIsDisplayed;
        }
		#endregion
		#region IDisposable Implementation ---------------------------------------
		/// <summary>
		/// Release all resources used by this instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Releases the resources used by this instance.
		/// </summary>
		/// <param name="disposing"><c>true</c> if this instance is being disposed.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The setter is used rather than the getter, so disposal never runs an update
				// action.
				SetIcon(null, false);
                this.BitmapIcon = null;
			}
		}
		#endregion
		#region Public Properties ------------------------------------------------
		/// <summary>
		/// Gets the display name that this instance has
		/// </summary>
		public string DisplayName
		{
			get
			{
                // The update action sets the value through the setter; the flag is cleared only
                // after it returns.
                if (this.m_displayNameDirty)
                {
                    this.m_updateDisplayName.Invoke(this);
                    this.m_displayNameDirty = false;
                }
				return this.m_displayName;
			}
            // Does not clear the dirty flag, so a value set while dirty is replaced on the next
            // read.
            set { this.m_displayName = value; }
		}
		/// <summary>
		/// Gets the icon that this instance has
		/// </summary>
		public Icon Icon
		{
			get
			{
                if (this.m_iconDirty)
                {
                    this.m_updateIcon.Invoke(this);
                    this.m_iconDirty = false;
                }
				return this.m_icon == null ? null : this.m_icon.Icon;
			}
		}
        /// <summary>
        /// For internal use only. Sets the icon, releasing any previously cached one.
        /// </summary>
        /// <param name="value">The new icon value</param>
        /// <param name="disposeWhenFinished">If the value should be disposed</param>
        internal void SetIcon(Icon value, bool disposeWhenFinished)
        {
            if (this.m_icon != null)
            {
                // The previous icon is released before it is replaced; a null value just leaves no
                // icon.
                this.m_icon.Release();
                this.m_icon = null;
            }

            if (value != null)
            {
                this.m_icon = CachedIcon.Get(value, disposeWhenFinished);
            }
        }
        /// <summary>
        /// Gets the dark icon that this instance has if there was an icon
        /// </summary>
        public Icon DarkIcon
        {
            get
            {
                // Reading Icon first runs any pending icon update, so m_icon is current.
                return this.Icon == null ? null : this.m_icon.DarkIcon;
            }
        }
        /// <summary>
        /// Gets the bitmap icon that this instance has.
        /// </summary>
        public Bitmap BitmapIcon
        {
            get
            {
                if (this.m_bitmapIconDirty)
                {
                    this.m_updateBitmapIcon.Invoke(this);
                    this.m_bitmapIconDirty = false;
                }
                return this.m_bitmapIcon;
            }
            set { this.m_bitmapIcon = value; }
        }
		/// <summary>
		/// Gets or sets the state of the name represented.
		/// </summary>
        public CombinedDataState CombinedState
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets a value indicating if it is displayed to the user.
        /// </summary>
        public bool IsDisplayed
        {
            get
            {
                if (this.m_isDisplayedDirty)
                {
                    this.m_updateIsDisplayed.Invoke(this);
                    this.m_isDisplayedDirty = false;
                }
                return this.m_isDisplayed;
            }
            set { this.m_isDisplayed = value; }
        }
        /// <summary>
        /// If true the name is overridden.
        /// </summary>
        public bool IsOverridden
        {
            get;
            set;
        }
		#endregion
		#region Internal Methods -------------------------------------------------
        /// <summary>
        /// Marks all the cached values as needing a refresh.
        /// </summary>
        internal void MarkDirty()
        {
            // CombinedState and IsOverridden are plain properties and are not touched here.
            this.m_displayNameDirty = true;
            this.m_iconDirty = true;
            this.m_bitmapIconDirty = true;
            this.m_isDisplayedDirty = true;
        }
		#endregion
		#region Private, Protected & Internal Fields -----------------------------
        /// <summary>
        /// The display name
        /// </summary>
        private string m_displayName;
        /// <summary>
        /// An action to update the display name if any property definitions change
        /// </summary>
        private readonly Action<DataItemInfo> m_updateDisplayName;
        /// <summary>
        /// Whether the display name is dirty
        /// </summary>
        private bool m_displayNameDirty = true;
        /// <summary>
        /// The icon
        /// </summary>
        private CachedIcon m_icon;
        /// <summary>
        /// An action to update the icon if any property definitions change
        /// </summary>
        private readonly Action<DataItemInfo> m_updateIcon;
        /// <summary>
        /// Whether the icon are dirty
        /// </summary>
        private bool m_iconDirty = true;
        /// <summary>
        /// The "bitmap" style icon
        /// </summary>
        private Bitmap m_bitmapIcon;
        /// <summary>
        /// An action to update the bitmap icon if any property definitions change
        /// </summary>
        private readonly Action<DataItemInfo> m_updateBitmapIcon;
        /// <summary>
        /// Whether the bitmap icon are dirty
        /// </summary>
        private bool m_bitmapIconDirty = true;
        /// <summary>
        /// A flag indicating whether this data item is being displayed.
        /// </summary>
        private bool m_isDisplayed;
        /// <summary>
        /// An action to update the isDisplayed state
        /// </summary>
        private readonly Action<DataItemInfo> m_updateIsDisplayed;
        /// <summary>
        /// Whether the displayed state is dirty
        /// </summary>
        private bool m_isDisplayedDirty = true;
		#endregion
	}
    /// <summary>
    /// This class defines a class containing commonly used data about names/data items, and the key itself.
    /// </summary>
    public class DataItemInfo<TKey> : DataItemInfo
        where TKey : IComparable<TKey>, IEquatable<TKey>
    {
        #region Construction -----------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the DataItemInfo class.
        /// </summary>
        internal DataItemInfo(TKey key, Action<DataItemInfo> updateDisplayName, Action<DataItemInfo> updateIcon, 
            Action<DataItemInfo> updateBitmapIcon, Action<DataItemInfo> updateIsDisplayed)
            : base(updateDisplayName, updateIcon, updateBitmapIcon, updateIsDisplayed)
        {
            this.Key = key;
        }
        #endregion
        #region Public Properties ------------------------------------------------
        /// <summary>
        /// Gets the key of the item.
        /// </summary>
        public TKey Key
        {
            get;
            private set;
        }
        #endregion
    }
}
