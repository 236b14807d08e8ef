using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace DordaVio.Forms
{
    /// <summary>
    /// Turns key presses on the design surface into the designer's keyboard commands: Delete,
    /// arrows move (with Shift: resize, with Ctrl: nudge), Tab and Shift+Tab select the next or
    /// previous control, Escape selects the parent, Enter runs the default action.
    /// </summary>
    public class KeyMessageFilter : IMessageFilter
    {
        private const int WM_KEYDOWN = 0x0100;

        private readonly DesignSurface m_surface;
        private readonly WorkspaceDesigner m_owner;

        public KeyMessageFilter(DesignSurface surface, WorkspaceDesigner owner)
        {
            m_surface = surface;
            m_owner = owner;
        }

        public bool PreFilterMessage(ref Message m)
        {
            Control view = m_surface.View as Control;
            if (m.Msg != WM_KEYDOWN || m_owner.IsDisposed || view == null || !view.ContainsFocus)
            {
                return false;
            }

            CommandID command = CommandFor((Keys)(int)m.WParam | Control.ModifierKeys);
            IMenuCommandService menus = m_surface.GetService(typeof(IMenuCommandService)) as IMenuCommandService;
            return command != null && menus != null && menus.GlobalInvoke(command);
        }

        /// <summary>
        /// The designer command for a key with its modifiers, or null for keys left to the control.
        /// </summary>
        private static CommandID CommandFor(Keys keyData)
        {
            bool shift = (keyData & Keys.Shift) == Keys.Shift;
            bool control = (keyData & Keys.Control) == Keys.Control;
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Delete:
                    return StandardCommands.Delete;
                case Keys.Left:
                    return shift ? MenuCommands.KeySizeWidthDecrease : control ? MenuCommands.KeyNudgeLeft : MenuCommands.KeyMoveLeft;
                case Keys.Right:
                    return shift ? MenuCommands.KeySizeWidthIncrease : control ? MenuCommands.KeyNudgeRight : MenuCommands.KeyMoveRight;
                case Keys.Up:
                    return shift ? MenuCommands.KeySizeHeightDecrease : control ? MenuCommands.KeyNudgeUp : MenuCommands.KeyMoveUp;
                case Keys.Down:
                    return shift ? MenuCommands.KeySizeHeightIncrease : control ? MenuCommands.KeyNudgeDown : MenuCommands.KeyMoveDown;
                case Keys.Tab:
                    return shift ? MenuCommands.KeySelectPrevious : MenuCommands.KeySelectNext;
                case Keys.Escape:
                    return MenuCommands.KeyCancel;
                case Keys.Return:
                    return MenuCommands.KeyDefaultAction;
                default:
                    return null;
            }
        }
    }
}
