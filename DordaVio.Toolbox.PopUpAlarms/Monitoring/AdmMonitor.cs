/*
 * Mirrors the tasks of an ADM as TaskMonitor objects, one per task, and hands each of them the
 * shared Channels and Outings collections. The TasksChanged event re-syncs that list by removing
 * and adding monitors. The channel-property Added and Changed events refresh the channel
 * definitions. Terminating disposes everything, which unhooks all the handlers hooked in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.PopUpAlarms.Monitoring
{
    /// <summary>
    /// Follows the tasks of an ADM down to their outings: <see cref="Outings"/> holds the outings
    /// whose data selections have real-time pop-up alarms enabled, <see cref="Channels"/> the status
    /// channels seen in any outing.
    /// </summary>
    public sealed class AdmMonitor : IDisposable
    {
        private readonly List<TaskMonitor> m_tasks = new List<TaskMonitor>();
        /// <summary>
        /// Kept in a field so that Dispose detaches its handlers from the same factory they were
        /// attached to.
        /// </summary>
        private DordaVio.DataAnalysis.ChannelPropertyFactory m_channelProperties;

        /// <param name="adm">The ADM to follow; without one the collections stay empty.</param>
        public AdmMonitor(ADM adm)
        {
            ADM = adm;
            if (ADM != null)
            {
                ADM.TasksChanged += ADM_TasksChanged;
                ADM.Terminating += ADM_Terminating;
                m_channelProperties = ADM.ChannelProperties;
                m_channelProperties.Added += ChannelProperties_Changed;
                m_channelProperties.Changed += ChannelProperties_Changed;
                // Channels are filled before the task monitors are created with that collection.
                UpdateChannels();
                HookupTasks();
            }
        }

        public ADM ADM { get; private set; }

        public ObservableCollection<ChannelDefinition> Channels { get; } = new ObservableCollection<ChannelDefinition>();

        public ObservableCollection<OutingMonitor> Outings { get; } = new ObservableCollection<OutingMonitor>();

        public void Dispose()
        {
            foreach (TaskMonitor task in m_tasks)
            {
                task.Dispose();
            }
            m_tasks.Clear();
            if (ADM != null)
            {
                ADM.TasksChanged -= ADM_TasksChanged;
                ADM.Terminating -= ADM_Terminating;
                m_channelProperties.Added -= ChannelProperties_Changed;
                m_channelProperties.Changed -= ChannelProperties_Changed;
                // Clearing ADM makes a second Dispose skip the unhooking, for example when a
                // caller disposes after Terminating has already done so.
                ADM = null;
            }
        }

        internal void RemoveTask(TaskMonitor task)
        {
            // The monitor is disposed before it is removed from the list.
            task.Dispose();
            m_tasks.Remove(task);
        }

        private void HookupTasks()
        {
            // ToList copies the matches first, because RemoveTask changes m_tasks, and enumerating
            // a List while it changes throws.
            foreach (TaskMonitor task in m_tasks.Where(m => !ADM.Tasks.Contains(m.Task)).ToList())
            {
                RemoveTask(task);
            }
            // Matching uses ==. This relies on the ADM handing out the same Task instance for the
            // same task each time it is read.
            foreach (Task task in ADM.Tasks.Where(t => !m_tasks.Any(m => m.Task == t)).ToList())
            {
                m_tasks.Add(new TaskMonitor(Channels, Outings, this, task));
            }
        }

        /// <summary>
        /// Adds the channels of the ADM's channel properties, and takes their unit, user unit and
        /// decimal places.
        /// </summary>
        private void UpdateChannels()
        {
            string unit = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.Unit);
            string userUnit = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.UserUnit);
            string decimalPlaces = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.DecimalPlaces);
            foreach (KeyValuePair<QuantifiedName, PropertySet> channel in m_channelProperties)
            {
                // SingleOrDefault throws if two definitions share a name. This method adds a
                // definition only when none with that name exists.
                ChannelDefinition definition = Channels.SingleOrDefault(c => c.Name == channel.Key);
                if (definition == null)
                {
                    definition = new ChannelDefinition(channel.Key, null);
                    Channels.Add(definition);
                }
                // A missing property value counts as 0, for the unit as well as the decimal
                // places.
                definition.Unit = (Unit)Convert.ToInt32(channel.Value.GetPropertyValue(unit) ?? 0);
                definition.UserUnit = channel.Value.GetPropertyValue(userUnit) as string ?? string.Empty;
                definition.DecimalPlaces = Convert.ToInt32(channel.Value.GetPropertyValue(decimalPlaces) ?? 0);
            }
        }

        private void ChannelProperties_Changed(object sender, PropertyFactoryItemChangedEventArgs<QuantifiedName> e)
        {
            // Every change re-reads all the channels. Definitions are added or updated but never
            // removed.
            UpdateChannels();
        }

        private void ADM_TasksChanged(object sender, EventArgs e)
        {
            HookupTasks();
        }

        private void ADM_Terminating(object sender, EventArgs e)
        {
            Dispose();
        }
    }
}
