/*
 * Keeps a named, growing list of command groups and shows it to clients through a nested proxy
 * that implements ISubCommands. The proxy forwards Name and Groups to its owner and routes
 * PropertyChanged subscriptions onto the owner's private event, so the notification AddGroup
 * raises reaches anyone who subscribed through the proxy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    /// A named sub-menu of command groups, the ISubCommands counterpart of DordaVio.CommandGroup:
    /// TbxADM builds one per native object node below the root. Clients see it through
    /// <see cref="Proxy"/>.
    /// </summary>
    internal sealed class SubCommands
    {
        private readonly List<ICommandGroup> m_groups = new List<ICommandGroup>();
        private event PropertyChangedEventHandler m_changed;
        /// <summary>
        /// One shared args instance serves every notification; it names the Groups property, the
        /// only thing AddGroup changes.
        /// </summary>
        private static readonly PropertyChangedEventArgs s_groupsPropertyEventArgs = new PropertyChangedEventArgs("Groups");

        public SubCommands(string name)
        {
            Name = name;
            Proxy = new SubCommandsProxy(this);
        }

        public string Name { get; }

        public ReadOnlyCollection<ICommandGroup> Groups
        {
            // Each read wraps the live list in a new read-only view, so callers cannot add to it
            // but do see groups added later.
            get { return new ReadOnlyCollection<ICommandGroup>(m_groups); }
        }

        public ISubCommands Proxy { get; }

        public void AddGroup(ICommandGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }

            m_groups.Add(group);
            // Raised after the add, so handlers that read Groups already see the new group;
            // skipped when nobody subscribed.
            m_changed?.Invoke(this, s_groupsPropertyEventArgs);
        }

        private sealed class SubCommandsProxy : ISubCommands
        {
            private readonly SubCommands m_subCommands;

            public SubCommandsProxy(SubCommands subCommands)
            {
                m_subCommands = subCommands;
            }

            public string Name
            {
                get { return m_subCommands.Name; }
            }

            public ReadOnlyCollection<ICommandGroup> Groups
            {
                get { return m_subCommands.Groups; }
            }

            public event PropertyChangedEventHandler PropertyChanged
            {
                add { m_subCommands.m_changed += value; }
                remove { m_subCommands.m_changed -= value; }
            }
        }
    }
}
