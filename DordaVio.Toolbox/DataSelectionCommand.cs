/*
 * A mutable command that acts on a DataSelection, holding a name, description, checked and enabled
 * flags and an icon, and raising property-change notifications when they change. Consumers reach
 * it through Proxy, a nested DataSelectionCommandProxy. The proxy reads every property live from
 * the owning command, runs the execute delegate only while the command is enabled, and subscribes
 * PropertyChanged handlers to the command's private event. Notifications are raised with the proxy
 * as sender, so listeners see the same object they subscribed on.
 */
using System;
using System.ComponentModel;
using DordaVio.DataAnalysis;
using System.Drawing;

namespace DordaVio.Toolbox
{
    public sealed class DataSelectionCommand
    {
        /// <summary>
        /// The proxy is built before m_name is assigned, and the name is stored in the field rather
        /// than through the setter, so construction raises no PropertyChanged. A new command starts
        /// enabled and unchecked, with no description and no icon.
        /// </summary>
        public DataSelectionCommand( String name, Func<DataSelection,bool> execute )
        {
            // A null or empty name is rejected, as the Name setter rejects null.
            if( ( string.IsNullOrEmpty( name ) ) )
            {
                throw new ArgumentNullException( "name" );
            }

            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            
            Proxy = new DataSelectionCommandProxy( this, execute );
            m_name = name;
        }

        #region Proxy class definition
        
        /// <summary>
        /// Outside code sees this only as Proxy's ICommand. Each getter reads from the owning
        /// command, so the proxy never holds values of its own.
        /// </summary>
        private sealed class DataSelectionCommandProxy : IDataSelectionCommand
        {
            private readonly DataSelectionCommand m_command;
            private readonly Func<DataSelection, bool> m_execute;

            public DataSelectionCommandProxy( DataSelectionCommand command, Func<DataSelection, bool> execute )
            {
                m_command = command;
                m_execute = execute;
            }

            #region Properties

            public String Name
            {
                get
                {
                    return m_command.Name;
                }
            }

            public String Description
            {
                get
                {
                    return m_command.Description;
                }
            }

            public bool Checked
            {
                get
                {
                    return m_command.Checked;
                }
            }

            public bool Enabled
            {
                get
                {
                    return m_command.Enabled;
                }
            }

            public Icon Icon
            {
                get
                {
                    return m_command.Icon;
                }
            }

            #endregion

            /// <summary>
            /// Only the overload taking a DataSelection is supported; this one always throws
            /// NotSupportedException.
            /// </summary>
            public bool Execute()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Returns false without calling the delegate while the command is disabled. Otherwise
            /// it returns the delegate's result, and any exception from the delegate passes to the
            /// caller.
            /// </summary>
            public bool Execute(DataSelection dataSelection)
            {
                bool bRet = false;

                if (this.Enabled == true)
                {
                    bRet = m_execute(dataSelection);
                }

                return bRet;
            }

            #region IDataSelectionCommand Members

            /// <summary>
            /// Handlers are stored on the owning command's m_changed, which OnPropertyChanged
            /// raises. Because that event is private, subscribing through the proxy is the only way
            /// to receive notifications.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged
            {
                add
                {
                    m_command.m_changed += value;
                }
                remove
                {
                    m_command.m_changed -= value;
                }
            }
            #endregion
        }
        #endregion

        #region Properties

        public String Name
        {
            get
            {
                return m_name;
            }

            // Unlike the constructor, the setter lets an empty string through and refuses only
            // null. Strings are compared by value, so assigning an equal name raises nothing.
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException( "value" );
                }
                
                if (m_name != value)
                {
                    m_name = value;
                    OnPropertyChanged( m_namePropertyEventArgs );
                }
            }
        }

        public String Description
        {
            get
            {
                return m_description;
            }

            // Null is allowed, and the event fires only when the value differs from the current
            // one.
            set
            {
                if (m_description != value)
                {
                    m_description = value;
                    OnPropertyChanged( m_descriptionPropertyEventArgs );
                }
            }
        }

        public bool Checked
        {
            get
            {
                return m_checked;
            }

            set
            {
                if (m_checked != value)
                {
                    m_checked = value;
                    OnPropertyChanged( m_checkedPropertyEventArgs );
                }
            }
        }

        public bool Enabled
        {
            get
            {
                return m_enabled;
            }

            set
            {
                if (m_enabled != value)
                {
                    m_enabled = value;
                    OnPropertyChanged( m_enabledPropertyEventArgs );
                }
            }
        }

        public Icon Icon
        {
            get
            {
                return m_icon;
            }

            set
            {
                if (m_icon != value)
                {
                    m_icon = value;
                    OnPropertyChanged( m_iconPropertyEventArgs );
                }
            }
        }

        /// <summary>
        /// Set once by the constructor. It is typed as ICommand, but the object is the
        /// DataSelectionCommandProxy, which also implements IDataSelectionCommand.
        /// </summary>
        public ICommand Proxy
        {
            get; private set;
        }

        #endregion

        #region Event change notification

        /// <summary>
        /// Raised with Proxy rather than this as the sender, matching the object the handlers were
        /// attached through.
        /// </summary>
        private void OnPropertyChanged( PropertyChangedEventArgs e )
        {
            if (m_changed != null)
            {
                m_changed( Proxy, e );
            }
        }

        private event PropertyChangedEventHandler m_changed;

        /// <summary>
        /// These are shared by all instances, so raising a notification allocates no new event
        /// arguments; each one carries the property name that listeners compare against.
        /// </summary>
        private static readonly PropertyChangedEventArgs m_iconPropertyEventArgs = new PropertyChangedEventArgs( "Icon" );
        private static readonly PropertyChangedEventArgs m_enabledPropertyEventArgs = new PropertyChangedEventArgs( "Enabled" );
        private static readonly PropertyChangedEventArgs m_checkedPropertyEventArgs = new PropertyChangedEventArgs( "Checked" );
        private static readonly PropertyChangedEventArgs m_namePropertyEventArgs = new PropertyChangedEventArgs( "Name" );
        private static readonly PropertyChangedEventArgs m_descriptionPropertyEventArgs = new PropertyChangedEventArgs( "Description" );

        #endregion

        private String m_name;

        private String m_description;

        /// <summary>
        /// Commands start enabled, so the proxy's Execute runs the delegate until Enabled is set to
        /// false.
        /// </summary>
        private bool m_enabled = true;

        private bool m_checked;

        private Icon m_icon;
    }
}
