using System;
using System.ComponentModel;
using System.Drawing;

namespace DordaVio {
    /// <summary>
    /// Represents a command that can be executed.
    /// </summary>
    public sealed class Command {
        private string m_name;
        private string m_description;
        private bool m_checked;
        private Icon m_icon;
        private bool m_enabled = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="Command"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="execute">The handler called when the command is executed.</param>
        public Command(string name, ExecuteCommandHandler execute) {
            if (execute == null) {
                throw new ArgumentNullException(nameof(execute));
            }

            // The proxy is created once and never replaced, so subscribers keep the same sender
            // for the command's whole lifetime.
            Proxy = new CommandProxy(this, execute);
            m_name = name;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name {
            get { return m_name; }
            set {
                // Name rejects null because CommandGroup matches commands by name, while
                // Description may be null.
                if (value == null) {
                    throw new ArgumentNullException(nameof(value));
                }

                // Each setter raises PropertyChanged only when the value actually differs, so
                // assigning the same value is silent.
                if (m_name != value) {
                    m_name = value;
                    OnPropertyChanged(m_namePropertyEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description {
            get { return m_description; }
            set {
                if (m_description != value) {
                    m_description = value;
                    OnPropertyChanged(m_descriptionPropertyEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Command"/> is checked.
        /// </summary>
        /// <value><c>true</c> if checked; otherwise, <c>false</c>.</value>
        public bool Checked {
            get { return m_checked; }
            set {
                if (m_checked != value) {
                    m_checked = value;
                    OnPropertyChanged(m_checkedPropertyEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Command"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled {
            get { return m_enabled; }
            set {
                if (m_enabled != value) {
                    m_enabled = value;
                    OnPropertyChanged(m_enabledPropertyEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public Icon Icon {
            get { return m_icon; }
            set {
                // Icons are compared by reference, so an equal but distinct Icon still raises the
                // event.
                if (m_icon != value) {
                    m_icon = value;
                    OnPropertyChanged(m_iconPropertyEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets the proxy for this command. This is the object used to
        /// make this command available to clients.
        /// </summary>
        /// <value>The proxy.</value>
        public ICommand Proxy { get; private set; }

        #region PropertyChanged

        private event PropertyChangedEventHandler m_changed;

        /// <summary>
        /// The proxy is passed as sender so handlers never receive the mutable Command itself.
        /// </summary>
        private void OnPropertyChanged(PropertyChangedEventArgs e) {
            if (m_changed != null) {
                m_changed(Proxy, e);
            }
        }

        /// <summary>
        /// The argument objects are shared and static, since each one only carries a property name.
        /// </summary>
        private static readonly PropertyChangedEventArgs m_iconPropertyEventArgs = new PropertyChangedEventArgs("Icon");
        private static readonly PropertyChangedEventArgs m_enabledPropertyEventArgs = new PropertyChangedEventArgs("Enabled");
        private static readonly PropertyChangedEventArgs m_checkedPropertyEventArgs = new PropertyChangedEventArgs("Checked");
        private static readonly PropertyChangedEventArgs m_namePropertyEventArgs = new PropertyChangedEventArgs("Name");
        private static readonly PropertyChangedEventArgs m_descriptionPropertyEventArgs = new PropertyChangedEventArgs("Description");

        #endregion

        private sealed class CommandProxy : ICommand, INotifyPropertyChanged {
            private readonly Command m_command;
            private readonly ExecuteCommandHandler m_execute;

            public CommandProxy(Command command, ExecuteCommandHandler execute) {
                m_command = command;
                m_execute = execute;
            }

            #region ICommand Members

            public string Name {
                get { return m_command.Name; }
            }

            public string Description {
                get { return m_command.Description; }
            }

            public bool Checked {
                get { return m_command.Checked; }
            }

            public bool Enabled {
                get { return m_command.Enabled; }
            }

            public Icon Icon {
                get { return m_command.Icon; }
            }

            /// <summary>
            /// A disabled command returns false without calling the handler.
            /// </summary>
            public bool Execute() {
                bool ret = false;

                if (Enabled) {
                    ret = m_execute();
                }

                return ret;
            }

            #endregion

            #region INotifyPropertyChanged Members

            /// <summary>
            /// Subscriptions are stored on the owning Command, which lets the Command's setters
            /// raise them.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged {
                add { m_command.m_changed += value; }
                remove { m_command.m_changed -= value; }
            }

            #endregion
        }
    }
}
