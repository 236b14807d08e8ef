/*
 * Keeps one alarm-evaluating wrapper for each realtime outing of the assigned ADM and keeps every
 * wrapper's qualifiers and enabled alarms in step with the latest definitions. Assigning ADM tears
 * down the previous monitor and wrappers, then builds an AdmMonitor and follows its outing
 * collection, so adds, removes, resets and per-outing resets rebuild wrappers from the stored
 * qualifier and alarm dictionaries. UpdateDefinitions compares new definitions with those
 * dictionaries by name and pushes add, replace and remove calls to every outing, qualifiers before
 * alarms. AnyTriggered is recomputed after changes that could alter whether any alarm in any
 * outing is not Healthy.
 */
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.PopUpAlarms.Definitions;
using DordaVio.Toolbox.PopUpAlarms.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace DordaVio.Toolbox.PopUpAlarms.Engine
{
    public sealed class AlarmEngine : DisposableNotifyPropertyChangedBase
    {
        private ADM m_adm;
        private AlarmDefinitions m_definitions;
        private  AdmMonitor m_admMonitor;

        /// <summary>
        /// Holds only enabled alarms, keyed by name; together with m_qualifiers it is the source
        /// used to populate every newly built AlarmOuting, so it must reflect the last applied
        /// definitions.
        /// </summary>
        private Dictionary<string, Definitions.Alarm> m_alarms = new Dictionary<string, Definitions.Alarm>();
        private Dictionary<string, Qualifier> m_qualifiers = new Dictionary<string, Qualifier>();

        internal AlarmEngine()
        {
            Outings = new ObservableCollection<AlarmOuting>();
        }

        protected override void Dispose(bool disposing)
        {
            // Assigning null runs the setter's teardown: the monitor is unsubscribed and disposed,
            // every outing is disposed and AnyTriggered returns to false.
            if (disposing)
            {
                ADM = null;
            }
        }

        /// <summary>
        /// Disposes each wrapper and then empties the collection; callers must recompute
        /// AnyTriggered afterwards if it matters.
        /// </summary>
        private void CleanUpOutings()
        {
            foreach (var outing in Outings)
            {
                outing.Dispose();
            }
            Outings.Clear();
        }

        public ADM ADM
        {
            get { return m_adm; }
            internal set
            {
                if (value != m_adm)
                {
                    if (m_admMonitor != null)
                    {
                        // Unsubscribing before disposal stops the old monitor's collection changes
                        // from reaching this engine.
                        m_admMonitor.Outings.CollectionChanged -= m_admMonitor_Outings_CollectionChanged;
                        m_admMonitor.Dispose();
                        m_admMonitor = null;
                    }

                    CleanUpOutings();
                    // Cleared before the new ADM is stored, so a null assignment leaves the engine
                    // reporting nothing triggered; a non-null ADM is recomputed below.
                    AnyTriggered = false;

                    m_adm = value;
                    OnPropertyChanged("ADM");

                    if (m_adm != null)
                    {
                        m_admMonitor =  new AdmMonitor(this.m_adm);
                        m_admMonitor.Outings.CollectionChanged += m_admMonitor_Outings_CollectionChanged;

                        // Outings already present when the monitor is created are wrapped here;
                        // AddOuting's result is ignored because UpdateAnyTriggered runs
                        // regardless.
                        foreach (OutingMonitor outingMonitor in m_admMonitor.Outings)
                        {
                            AddOuting(outingMonitor);
                        }

                        UpdateAnyTriggered();
                    }
                }
            }
        }

        internal AdmMonitor AdmMonitor
        {
            get { return m_admMonitor; }
        }

        public ObservableCollection<AlarmOuting> Outings
        {
            get; private set;
        }

        private bool m_anyTriggered;
        public bool AnyTriggered
        {
            get { return m_anyTriggered; }
            private set
            {
                if (value != m_anyTriggered)
                {
                    m_anyTriggered = value;
                    OnAnyTriggeredChanged();
                }
            }
        }
        public event EventHandler AnyTriggeredChanged;
        private void OnAnyTriggeredChanged()
        {
            var handler = AnyTriggeredChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
            OnPropertyChanged("AnyTriggered");
        }

        /// <summary>
        /// Lazily evaluated across all outings, so Any() in UpdateAnyTriggered stops at the first
        /// non-Healthy alarm.
        /// </summary>
        private IEnumerable<AlarmEvaluator> TriggeredAlarms
        {
            get
            {
                // Find those alarms that have any triggered state
                return from o in Outings
                       from a in o.Alarms
                       where a.TriggerState != TriggerState.Healthy
                       select a;
            }
        }

        internal void UpdateAnyTriggered()
        {
            AnyTriggered = TriggeredAlarms.Any();
        }

        internal void UpdateDefinitions(AlarmDefinitions definitions)
        {
            if (definitions == null) { throw new ArgumentNullException("definitions"); }

            // Reference comparison: passing the same instance again does nothing.
            if (definitions != m_definitions)
            {
                bool needsReTrigger = UpdateQualifiers(definitions.Qualifiers);
                // The |= operator makes UpdateAlarms run even when qualifiers already changed,
                // whereas || would skip it.
                needsReTrigger |= UpdateAlarms(definitions.Alarms);

                if (needsReTrigger)
                {
                    UpdateAnyTriggered();
                }

                m_definitions = definitions;
            }
        }

        /// <summary>
        /// Example: old {A, B}, new {A equal, C, D disabled}. A is passed to ReplaceAlarm with keep
        /// true and does not count; C is added and sets updated; D is skipped; B stays in the old
        /// dictionary and is removed from every outing. The result is m_alarms {A, C} and true. A
        /// previously enabled alarm that is now disabled is removed the same way.
        /// </summary>
        private bool UpdateAlarms(IEnumerable<Definitions.Alarm> newAlarms)
        {
            bool updated = false;
            // The previous dictionary turns into the leftover set: every name matched by the new
            // definitions is removed from it, so what remains is exactly what must be deleted.
            var oldAlarms = m_alarms;
            m_alarms = new Dictionary<string, Definitions.Alarm>();

            foreach (var newAlarm in newAlarms)
            {
                if (newAlarm.IsEnabled)
                {
                    Definitions.Alarm oldAlarm;
                    if (oldAlarms.TryGetValue(newAlarm.Name, out oldAlarm))
                    {
                        // Alarm exists let's see if we need to replace it.
                        bool keep = AlarmEvaluationEqualityComparer.Instance.Equals(newAlarm, oldAlarm);

                        foreach (var outing in Outings)
                        {
                            // ReplaceAlarm receives the keep flag even for equal alarms; only an
                            // unequal alarm counts as a change.
                            outing.ReplaceAlarm(newAlarm, keep);
                        }

                        oldAlarms.Remove(newAlarm.Name);
                        if (!keep)
                        {
                            updated = true;
                        }
                    }
                    else
                    {
                        foreach (var outing in Outings)
                        {
                            outing.AddAlarm(newAlarm);
                        }
                        updated = true;
                    }
                    // Dictionary.Add throws ArgumentException if two enabled alarms in the new
                    // definitions share a name.
                    m_alarms.Add(newAlarm.Name, newAlarm);
                }
            }

            // Remove the remaining old alarms
            foreach (var alarmName in oldAlarms.Keys)
            {
                foreach (var outing in Outings)
                {
                    outing.RemoveAlarm(alarmName);
                }
                updated = true;
            }

            return updated;
        }

        private bool UpdateQualifiers(IEnumerable<Qualifier> newQualifiers)
        {
            bool updated = false;
            var oldQualifiers = m_qualifiers;
            m_qualifiers = new Dictionary<string, Qualifier>();

            foreach (var newQualifier in newQualifiers)
            {
                Qualifier oldQualifier;
                if (oldQualifiers.TryGetValue(newQualifier.Name, out oldQualifier))
                {
                    // Unlike alarms, an equal qualifier is not passed to the outings at all,
                    // although m_qualifiers below stores the new instance.
                    if (!QualifierEvaluationEqualityComparer.Instance.Equals(newQualifier, oldQualifier))
                    {
                        foreach (var outing in Outings)
                        {
                            outing.ReplaceQualifier(newQualifier);
                        }
                        updated = true;
                    }
                    oldQualifiers.Remove(newQualifier.Name);
                }
                else
                {
                    foreach (var outing in Outings)
                    {
                        outing.AddQualifier(newQualifier);
                    }
                    updated = true;
                }
                // Duplicate qualifier names in the new definitions make Dictionary.Add throw.
                m_qualifiers.Add(newQualifier.Name, newQualifier);
            }

            // Remove old qualifiers.
            foreach (var qualifierName in oldQualifiers.Keys)
            {
                foreach (var outing in Outings)
                {
                    outing.RemoveQualifier(qualifierName);
                }
                updated = true;
            }

            return updated;
        }

        private void m_admMonitor_Outings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            bool shouldUpdateAnyTriggered = false;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (OutingMonitor outingMonitor in e.NewItems)
                    {
                        shouldUpdateAnyTriggered |= AddOuting(outingMonitor);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (OutingMonitor outingMonitor in e.OldItems)
                    {
                        shouldUpdateAnyTriggered |= RemoveOuting(outingMonitor);
                    }
                    break;
                // The wrappers are rebuilt from the monitor's current list; the flag is set
                // because the cleared wrappers may have held triggered alarms.
                case NotifyCollectionChangedAction.Reset:
                    CleanUpOutings();
                    shouldUpdateAnyTriggered = true;
                    foreach (OutingMonitor outingMonitor in m_admMonitor.Outings)
                    {
                        shouldUpdateAnyTriggered |= AddOuting(outingMonitor);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    // Only Add, Remove and Reset are handled; replacing or moving monitor outings
                    // throws.
                    throw new NotSupportedException();
                default:
                    throw new UnexpectedEnumValueException("Action", (int)e.Action, typeof(NotifyCollectionChangedAction));
            }

            if (shouldUpdateAnyTriggered)
            {
                UpdateAnyTriggered();
            }
        }

        /// <summary>
        /// Returns false and subscribes to nothing for outings that are not IRealtimeOuting.
        /// Qualifiers are added to the new wrapper before alarms.
        /// </summary>
        private bool AddOuting(OutingMonitor outingMonitor)
        {
            bool addedOuting = false;

            if (outingMonitor.Outing is IRealtimeOuting)
            {
                AlarmOuting outing = new AlarmOuting(this, outingMonitor.Outing);

                foreach (Qualifier qualifier in m_qualifiers.Values)
                {
                    outing.AddQualifier(qualifier);
                }

                foreach (Definitions.Alarm alarm in m_alarms.Values)
                {
                    outing.AddAlarm(alarm);
                }

                Outings.Add(outing);
                outingMonitor.OutingReset += outingMonitor_OutingReset;
                addedOuting = true;
            }

            return addedOuting;
        }

        private bool RemoveOuting(OutingMonitor outingMonitor)
        {
            bool removedOuting = false;

            // SingleOrDefault throws if more than one wrapper refers to the same outing.
            var outing = Outings.SingleOrDefault(o => o.Outing == outingMonitor.Outing);
            if (outing != null)
            {
                Outings.Remove(outing);
                outing.Dispose();
                // Unsubscribes only when a wrapper was found, matching AddOuting, which subscribes
                // only for wrapped outings.
                outingMonitor.OutingReset -= outingMonitor_OutingReset;
                removedOuting = true;
            }

            return removedOuting;
        }

        private void outingMonitor_OutingReset(object sender, EventArgs e)
        {
            // The sender is cast directly; only OutingMonitor instances subscribed in AddOuting
            // raise this event here.
            OutingMonitor outingMonitor = (OutingMonitor)sender;

            var outing = Outings.SingleOrDefault(o => o.Outing == outingMonitor.Outing);
            if (outing != null)
            {
                // A reset outing gets a freshly built wrapper from the current dictionaries; it is
                // appended at the end of Outings rather than at its earlier position, and the
                // OutingReset subscription stays in place.
                Outings.Remove(outing);
                outing.Dispose();

                outing = new AlarmOuting(this, outingMonitor.Outing);

                foreach (Qualifier qualifier in m_qualifiers.Values)
                {
                    outing.AddQualifier(qualifier);
                }

                foreach (Definitions.Alarm alarm in m_alarms.Values)
                {
                    outing.AddAlarm(alarm);
                }

                Outings.Add(outing);

                UpdateAnyTriggered();
            }
        }
    }
}
