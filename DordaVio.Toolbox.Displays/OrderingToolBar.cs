using DordaVio.DataAnalysis;
using System;
using System.Windows.Forms;
using SortOrder = DordaVio.DataAnalysis.SortOrder;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// A toolbar for specifying the sorting order of a list of items.
    /// </summary>
    public partial class OrderingToolBar : UserControl
    {
        /// <summary>
        /// Starts false, matching the sort buttons the designer creates disabled. The setter's
        /// early return relies on the two agreeing.
        /// </summary>
        bool m_canOrder;
        /// <summary>
        /// Starts at the default SortOrder value. It is kept while CanOrder is false and shown
        /// again once ordering is enabled.
        /// </summary>
        SortOrder m_sortOrder;

        /// <summary>
        /// Initializes a new instance of the <see cref="OrderingToolBar"/> class.
        /// </summary>
        public OrderingToolBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="OrderingToolBar"/> can order.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this toolbar can order; otherwise, <c>false</c>.
        /// </value>
        public bool CanOrder
        {
            get 
            {
                return m_canOrder;
            }
            set 
            {
                // An unchanged value returns early, so setting the same value never touches the
                // buttons.
                if (value != m_canOrder)
                {
                    m_canOrder = value;
                    toolStripButtonSortAscending.Enabled = value;
                    toolStripButtonSortDescending.Enabled = value;

                    // Must run after m_canOrder is stored, because the checked state depends on
                    // it. Disabling ordering clears both checks.
                    UpdateSortButtons();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this toolbar can move an item up.
        /// </summary>
        /// <value><c>true</c> if this toolbar can move an item up; otherwise, <c>false</c>.</value>
        public bool CanMoveUp
        {
            // There is no backing field. The move button's Enabled state is the value, and it does
            // not depend on CanOrder.
            get { return toolStripButtonMoveUp.Enabled; }
            set { toolStripButtonMoveUp.Enabled = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this toolbar can move an item down.
        /// </summary>
        /// <value><c>true</c> if this toolbar can move an item down; otherwise, <c>false</c>.</value>
        public bool CanMoveDown
        {
            get { return toolStripButtonMoveDown.Enabled; }
            set { toolStripButtonMoveDown.Enabled = value; }
        }

        /// <summary>
        /// Gets or sets the sorting order.
        /// </summary>
        /// <value>The sorting order.</value>
        public SortOrder SortOrder
        {
            get 
            {
                return m_sortOrder;
            }
            set 
            {
                if (value != m_sortOrder)
                {
                    m_sortOrder = value;

                    // The stored order is shown only while CanOrder is true.
                    UpdateSortButtons();
                }
            }
        }

        /// <summary>
        /// Occurs when [sort ascending].
        /// </summary>
        public event EventHandler SortAscending;

        /// <summary>
        /// Occurs when [sort descending].
        /// </summary>
        public event EventHandler SortDescending;

        /// <summary>
        /// Occurs when [move up].
        /// </summary>
        public event EventHandler MoveUp;

        /// <summary>
        /// Occurs when [move down].
        /// </summary>
        public event EventHandler MoveDown;

        /// <summary>
        /// Raises the <see cref="E:SortAscending" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void toolStripButtonSortAscending_Click(object sender, EventArgs e)
        {
            // The toolbar, not the button, is passed as sender, and the button's EventArgs are
            // forwarded unchanged. With no subscribers the click does nothing.
            if (SortAscending != null)
            {
                SortAscending(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:SortDescending" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void toolStripButtonSortDescending_Click(object sender, EventArgs e)
        {
            if (SortDescending != null)
            {
                SortDescending(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:MoveUp" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void toolStripButtonMoveUp_Click(object sender, EventArgs e)
        {
            if (MoveUp != null)
            {
                MoveUp(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:MoveDown" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void toolStripButtonMoveDown_Click(object sender, EventArgs e)
        {
            if (MoveDown != null)
            {
                MoveDown(this, e);
            }
        }

        /// <summary>
        /// Updates the sort buttons.
        /// </summary>
        private void UpdateSortButtons()
        {
            // At most one sort button is checked. An order other than Ascending or Descending
            // leaves both unchecked, as does CanOrder being false.
            toolStripButtonSortAscending.Checked = (m_canOrder && m_sortOrder == SortOrder.Ascending);
            toolStripButtonSortDescending.Checked = (m_canOrder && m_sortOrder == SortOrder.Descending);
        }
    }
}
