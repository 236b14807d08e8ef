using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DordaVio {
    /// <summary>
    /// Represents a group of commands.
	/// </summary>
    public sealed class CommandGroup {
        private readonly System.Collections.Generic.List<ICommand> m_commands = new System.Collections.Generic.List<ICommand>();
        private readonly System.Collections.Generic.List<ISubCommands> m_subCommands = new System.Collections.Generic.List<ISubCommands>();

        public CommandGroup() {
            Proxy = new CommandGroupProxy(this);
        }

        /// <summary>
        /// Gets the commands.
        /// </summary>
        /// <value>The commands.</value>
        public ReadOnlyCollection<ICommand> Commands {
            // A new read-only wrapper is built on each call. It still reflects later adds and
            // removes because it wraps the live list.
            get { return new ReadOnlyCollection<ICommand>(m_commands); }
        }

        /// <summary>
        /// Gets the sub commands.
        /// </summary>
        /// <value>The sub commands.</value>
        public ReadOnlyCollection<ISubCommands> SubCommands {
            get { return new ReadOnlyCollection<ISubCommands>(m_subCommands); }
        }

        /// <summary>
        /// Adds the command.
        /// </summary>
        /// <param name="command">The command.</param>
        public void AddCommand(ICommand command) {
            if (command == null) {
                throw new System.ArgumentNullException(nameof(command));
            }

            // Names must be unique. A second command with an existing name throws, and the list is
            // left unchanged.
            if (m_commands.Exists(c => c.Name == command.Name)) {
                throw new System.ArgumentException("A command with the same name already exists.", nameof(command));
            }

            m_commands.Add(command);
            OnPropertyChanged(m_commandsPropertyEventArgs);
        }

        /// <summary>
        /// Adds the sub commands.
        /// </summary>
        /// <param name="commands">The commands.</param>
        public void AddSubCommands(ISubCommands commands) {
            if (commands == null) {
                throw new System.ArgumentNullException(nameof(commands));
            }

            if (m_subCommands.Exists(g => g.Name == commands.Name)) {
                throw new System.ArgumentException("A group with the same name already exists.", nameof(commands));
            }

            m_subCommands.Add(commands);
            OnPropertyChanged(m_subCommandsPropertyEventArgs);
        }

        /// <summary>
        /// Removes the command.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <exception cref="ArgumentNullException">
        /// name is <see langword="null" />.
        /// </exception>
        public bool RemoveCommand(string name) {
            bool ret = false;

            if (name == null) {
                throw new System.ArgumentNullException(nameof(name));
            }

            // At most one command can have a given name, so removing the first match removes the
            // only one.
            ICommand command = m_commands.Find(delegate(ICommand c) {
                                                  return c.Name == name;
                                              });

            if (command != null) {
                ret = m_commands.Remove(command);
            }

            // The event is raised only when something was removed. A missing name returns false
            // quietly.
            if (ret) {
                OnPropertyChanged(m_commandsPropertyEventArgs);
            }
            return ret;
        }

        /// <summary>
        /// Removes the command.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// index is negative.
        /// </exception>
        public void RemoveCommand(int index) {
            // Unlike the name overload, a bad index throws, including an index equal to Count.
            if (index < 0 || index >= m_commands.Count) {
                throw new ArgumentOutOfRangeException("index");
            }

            m_commands.RemoveAt(index);
            OnPropertyChanged(m_commandsPropertyEventArgs);
        }

        /// <summary>
        /// Removes the sub commands.
        /// </summary>
        /// <param name="name">The name.</param>
        public bool RemoveSubCommands(string name) {
            bool ret = false;

            if (name == null) {
                throw new ArgumentNullException(nameof(name));
            }

            ISubCommands commands = m_subCommands.Find(delegate(ISubCommands sub) {
                                                           return sub.Name == name;
                                                       });

            if (commands != null) {
                ret = m_subCommands.Remove(commands);
            }

            if (ret) {
                OnPropertyChanged(m_subCommandsPropertyEventArgs);
            }

            return ret;
        }

        /// <summary>
        /// Removes the sub commands.
        /// </summary>
        /// <param name="index">The index.</param>
        public void RemoveSubCommands(int index) {
            if (index < 0 || index >= m_subCommands.Count) {
                throw new ArgumentOutOfRangeException("index");
            }

            m_subCommands.RemoveAt(index);
            OnPropertyChanged(m_subCommandsPropertyEventArgs);
        }

        /// <summary>
        /// Gets the proxy for this command group. This is the object used to
        /// make this command group available to clients.
        /// </summary>
        /// <value>The proxy.</value>
        public ICommandGroup Proxy { get; }

        #region PropertyChanged

        private event PropertyChangedEventHandler m_changed;

        private void OnPropertyChanged(PropertyChangedEventArgs e) {
            if (m_changed != null) {
                // As with Command, the sender here is the proxy, not the group itself.
                m_changed(Proxy, e);
            }
        }

        private static readonly PropertyChangedEventArgs m_commandsPropertyEventArgs = new PropertyChangedEventArgs("Commands");
        private static readonly PropertyChangedEventArgs m_subCommandsPropertyEventArgs = new PropertyChangedEventArgs("SubCommands");

        private sealed class CommandGroupProxy : ICommandGroup, INotifyPropertyChanged {
            private readonly CommandGroup m_commandGroup;

            public CommandGroupProxy(CommandGroup group) {
                m_commandGroup = group;
            }

            #region ICommandGroup Members

            /// <summary>
            /// Gets the commands.
            /// </summary>
            /// <value>The commands.</value>
            public ReadOnlyCollection<ICommand> Commands {
                get { return m_commandGroup.Commands; }
            }

            /// <summary>
            /// Gets the sub commands.
            /// </summary>
            /// <value>The sub commands.</value>
            public ReadOnlyCollection<ISubCommands> SubCommands {
                get { return m_commandGroup.SubCommands; }
            }

            #endregion

            #region INotifyPropertyChanged Members

            /// <summary>
            /// Handlers attached through the proxy are stored on the owning group's event.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged {
                add { m_commandGroup.m_changed += value; }
                remove { m_commandGroup.m_changed -= value; }
            }

            #endregion
        }

        #endregion
    }
}
