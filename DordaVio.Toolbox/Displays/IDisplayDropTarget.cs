using System.Windows.Forms;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// Describes required methods for a control to support being a drag and drop target.
    /// </summary>
    public interface IDisplayDropTarget
    {
        /// <summary>
        /// Takes the appropriate action when a drag enters the control.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Forms.DragEventArgs" /> instance containing the event data.</param>
        void DragEnter(System.Windows.Forms.DragEventArgs e);

        /// <summary>
        /// Takes the appropriate action when a drag is dragging over the control.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Forms.DragEventArgs" /> instance containing the event data.</param>
        void DragOver(System.Windows.Forms.DragEventArgs e);

        /// <summary>
        /// Takes the appropriate action when a drag exits the control.
        /// </summary>
        void DragLeave();

        /// <summary>
        /// Takes the appropriate action when a drag is dropped on the control.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Forms.DragEventArgs" /> instance containing the event data.</param>
        void Drop(System.Windows.Forms.DragEventArgs e);
    }
}
