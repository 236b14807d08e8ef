using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Tools
{
    /// <summary>
    /// Tool base class
    /// </summary>
    public abstract class Tool : ITool
    {
        /// <summary>
        /// The attached ADM. The tool stays subscribed to its Terminating event for as long as it
        /// is set.
        /// </summary>
        private ADM m_adm;
        private readonly List<ICommandGroup> m_commands = new List<ICommandGroup>();
        private readonly List<ICommandGroup> m_dataSelectionCommands = new List<ICommandGroup>();

        /// <summary>
        /// These args are shared, so raising a change allocates nothing. Their names match the
        /// Commands and DataSelectionCommands properties.
        /// </summary>
        private static readonly PropertyChangedEventArgs s_commandsChangedEventArgs = new PropertyChangedEventArgs(nameof(Commands));
        private static readonly PropertyChangedEventArgs s_dataSelectionCommandsChangedEventArgs = new PropertyChangedEventArgs(nameof(DataSelectionCommands));
                
        /// <summary>
        /// Initializes a new instance of the <see cref="Tool"/> class.
        /// </summary>
        protected Tool()
        {
        }

        /// <summary>
        /// Releases the resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Derived classes may add a finalizer. Suppressing it stops Dispose(false) from
            // running after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Going through the property detaches the Terminating handler and raises
                // OnADMChanging and OnADMChanged, so derived classes see the release.
                ADM = null;
            }
        }

        /// <summary>
        /// An active ADM
        /// </summary>
        public virtual ADM ADM
        {
            get => m_adm;
            set
            {
                // Assigning the same instance again does nothing and raises no callbacks.
                if (!ReferenceEquals(value, m_adm))
                {
                    if (m_adm != null)
                    {
                        // OnADMChanging runs only when there was a previous ADM. OnADMChanged runs
                        // on every real change, including to or from null.
                        OnADMChanging();
                        m_adm.Terminating -= m_adm_Terminating;
                    }

                    m_adm = value;

                    if (m_adm != null)
                    {
                        m_adm.Terminating += m_adm_Terminating;
                    }

                    OnADMChanged();
                }
            }
        }

        /// <summary>
        /// Called just before the the ADM in the ADM property changes
        /// </summary>
        protected virtual void OnADMChanging()
        {
        }

        /// <summary>
        /// Called just after the the ADM in the ADM property changes
        /// </summary>
        protected virtual void OnADMChanged()
        {
        }

        /// <summary>
        /// An ADM is terminating - dereference it.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        private void m_adm_Terminating(object sender, EventArgs e)
        {
            // Clearing the property detaches the handler and drops this tool's reference to the
            // terminating ADM.
            ADM = null;
        }

        /// <summary>
        /// This tool's provided commands
        /// </summary>
        public ReadOnlyCollection<ICommandGroup> Commands
            => new ReadOnlyCollection<ICommandGroup>(m_commands);

        /// <summary>
        /// This tools's provided data selection commands
        /// </summary>
        public ReadOnlyCollection<ICommandGroup> DataSelectionCommands
            => new ReadOnlyCollection<ICommandGroup>(m_dataSelectionCommands);

        /// <inheritdoc />>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A property has changed
        /// </summary>
        /// <param name="e"> Changed event args</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// An implementing class can use this to add a <see cref="ICommandGroup"/>
        /// object. 
        /// </summary>
        /// <param name="group">The CommandGroup object to add to the collection.</param>
        /// <exception cref="ArgumentNullException">Thrown if group is null</exception>
        protected void AddCommandGroup(ICommandGroup group)
        {
            if (group == null)
                throw new ArgumentNullException(nameof(group));

            m_commands.Add(group);
            OnPropertyChanged(s_commandsChangedEventArgs);
        }

        /// <summary>
        /// An implementing class can use this to remove the CommandGroup object at the
        /// index specified from the collection.
        /// </summary>
        /// <param name="index">The index of the CommandGroup object in the collection to remove</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if index doesn't exist in the collection</exception>
        protected void RemoveCommandGroup(int index)
        {
            // Indices are zero-based. Removing a group shifts later groups down by one, so an
            // index held from before the call may now point at another group.
            if (index < 0 || index >= m_commands.Count)
                throw new ArgumentOutOfRangeException(nameof(index));

            m_commands.RemoveAt(index);
            OnPropertyChanged(s_commandsChangedEventArgs);
        }

        /// <summary>
        /// An implementing class can use this to add a <see cref="ICommandGroup"/>
        /// object to <see cref="DataSelectionCommands"/>.
        /// </summary>
        /// <param name="group">The CommandGroup object to add to the collection.</param>
        /// <exception cref="ArgumentNullException">Thrown if group is null</exception>
        protected void AddDataSelectionCommandGroup(ICommandGroup group)
        {
            if (group == null)
                throw new ArgumentNullException(nameof(group));

            m_dataSelectionCommands.Add(group);
            OnPropertyChanged(s_dataSelectionCommandsChangedEventArgs);
        }

        /// <summary>
        /// An implementing class can use this to remove the CommandGroup object at the
        /// index specified from the <see cref="DataSelectionCommands"/>.
        /// </summary>
        /// <param name="index">The index of the CommandGroup object in the collection to remove</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if index doesn't exist in the collection</exception>
        protected void RemoveDataSelectionCommandGroup(int index)
        {
            // Same rule as RemoveCommandGroup: indices are zero-based, and later groups shift down
            // by one after a removal.
            if (index < 0 || index >= m_dataSelectionCommands.Count)
                throw new ArgumentOutOfRangeException(nameof(index));

            m_dataSelectionCommands.RemoveAt(index);
            OnPropertyChanged(s_dataSelectionCommandsChangedEventArgs);
        }
    }
}
