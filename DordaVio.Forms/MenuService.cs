/*
 * Commands live in a dictionary keyed by CommandID and verbs in a separate collection; FindCommand
 * consults the dictionary first and falls back to scanning the verbs, and GlobalInvoke runs
 * whatever FindCommand returns.
 */
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace DordaVio.Forms
{
    /// <summary>
    /// The designer's menu command service: holds the commands the designers add (delete, align,
    /// z-order, keyboard moves, ...), runs them on GlobalInvoke, and shows Contextmenu when a
    /// designer asks for its context menu.
    /// </summary>
    public class MenuService : IMenuCommandService
    {
        /// <summary>
        /// Keyed by CommandID, so a second command with an equal ID replaces the first in
        /// AddCommand, and RemoveCommand drops whatever command currently holds that ID.
        /// </summary>
        private readonly Dictionary<CommandID, MenuCommand> m_commands = new Dictionary<CommandID, MenuCommand>();
        private readonly DesignerVerbCollection m_verbs = new DesignerVerbCollection();

        public ContextMenuStrip Contextmenu { get; set; }

        public DesignerVerbCollection Verbs
        {
            get { return m_verbs; }
        }

        public void AddCommand(MenuCommand command)
        {
            m_commands[command.CommandID] = command;
        }

        public void RemoveCommand(MenuCommand command)
        {
            m_commands.Remove(command.CommandID);
        }

        public void AddVerb(DesignerVerb verb)
        {
            m_verbs.Add(verb);
        }

        public void RemoveVerb(DesignerVerb verb)
        {
            m_verbs.Remove(verb);
        }

        public MenuCommand FindCommand(CommandID commandID)
        {
            MenuCommand command;
            if (m_commands.TryGetValue(commandID, out command))
            {
                return command;
            }

            foreach (DesignerVerb verb in m_verbs)
            {
                // A verb is found only when no plain command has the same ID, since the dictionary
                // is checked first.
                if (verb.CommandID.Equals(commandID))
                {
                    return verb;
                }
            }

            return null;
        }

        public bool GlobalInvoke(CommandID commandID)
        {
            MenuCommand command = FindCommand(commandID);
            // A missing or disabled command returns false without running anything, so callers can
            // tell the command was not handled.
            if (command == null || !command.Enabled)
            {
                return false;
            }

            command.Invoke();
            return true;
        }

        public void ShowContextMenu(CommandID menuID, int x, int y)
        {
            // menuID is ignored: every request shows the same strip at x, y, and nothing happens
            // while Contextmenu is null.
            if (Contextmenu != null)
            {
                Contextmenu.Show(x, y);
            }
        }
    }
}
