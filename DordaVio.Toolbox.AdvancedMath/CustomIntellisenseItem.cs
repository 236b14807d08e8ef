using System.Collections.Generic;
using System.Windows.Media;
using DordaVio.Toolbox.Controls.Utility;
using Syncfusion.Windows.Edit;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Represents the item that is displayed in the intellisense popup. NestedItems property is highly required because this item will be bounded to the ItemsControl when the item has child nodes. 
    /// </summary>
    public class CustomIntellisenseItem : NotifyPropertyChangedBase, IIntellisenseItem
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomIntellisenseItem" /> class.
        /// </summary>
        public CustomIntellisenseItem()
        {
        }

        #endregion

        #region Properties

        #region Implementation of IIntellisenseItem

        /// <summary>
        /// Only Icon, Text and Tooltip raise change notices. NestedItems is a plain auto-property,
        /// so replacing it after binding notifies nothing.
        /// </summary>
        private ImageSource m_icon;
        /// <summary>
        /// Gets or sets icon of the IntellisenseItem.
        /// </summary>
        public ImageSource Icon
        {
            get => m_icon;

            set
            {
                // Reference comparison; assigning the same image again raises no notice.
                if(m_icon == value) 
                { 
                    return; 
                }

                m_icon = value;
                // The property name is a literal, so renaming the property needs this string
                // changed too.
                OnPropertyChanged("Icon");
            }
        }

        private string m_text;
        /// <summary>
        /// Gets or sets text of the IntellisenseItem.
        /// </summary>
        public string Text
        {
            get => m_text;

            set
            {
                // Strings compare by value, so assigning equal text raises no notice.
                if(m_text == value)
                {
                    return;
                }

                m_text = value;
                OnPropertyChanged("Text");
            }
        }

        private string m_tooltip;
        /// <summary>
        /// Gets or sets tooltip of the IntellisenseItem.
        /// </summary>
        public string Tooltip
        {
            get => m_tooltip;

            set
            {
                if(m_tooltip == value)
                {
                    return;
                }

                m_tooltip = value;
                OnPropertyChanged("Tooltip");
            }
        }

        /// <summary>
        /// Gets or sets the items that is used for creating popup where they will be displayed after clicking the parent node.
        /// </summary>
        public IEnumerable<IIntellisenseItem> NestedItems { get; set; }

        #endregion

        #endregion
    }
}
