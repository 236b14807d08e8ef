/*
 * Tree node that pairs a property's display name with its editing control; a null control is
 * rejected and the control cannot be replaced later.
 */
using System;
using System.Windows.Forms;

namespace DordaVio.Toolbox.Displays
{
    internal class PropertyConfigurationTreeNode : TreeNode
    {
        public PropertyConfigurationTreeNode(string name, Control control)
            : base()
        {
            if (control == null)
                throw new ArgumentNullException("control");

            Text = name;
            Control = control;
        }

        public Control Control { get; private set; }
    }
}
