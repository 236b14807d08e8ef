using System;
using System.Windows.Forms;

namespace DordaVio.Forms
{
    /// <summary>
    /// A property grid that can open every category and expandable property when its object is set,
    /// and open or close one item with all items below it.
    /// </summary>
    public class PropertyGridEx : PropertyGrid
    {
        public bool ExpandAllProperties { get; set; }

        public void ExpandPropertyGridItems(GridItem item, bool expand)
        {
            if (item.Expandable)
            {
                item.Expanded = expand;
            }

            foreach (GridItem child in item.GridItems)
            {
                ExpandPropertyGridItems(child, expand);
            }
        }

        protected override void OnSelectedObjectsChanged(EventArgs e)
        {
            base.OnSelectedObjectsChanged(e);
            if (ExpandAllProperties)
            {
                ExpandAllGridItems();
            }
        }
    }
}
