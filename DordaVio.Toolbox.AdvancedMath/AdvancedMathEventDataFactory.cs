/*
 * Keeps a set of event sets, keyed by name, in step with the shared AdvancedMathManager and the
 * current data selection. The constructor hooks the manager's events-changed notification, and
 * Dispose(true) unhooks it. That notification and any data selection change both run Refresh.
 * Refresh empties the factory and then asks the manager to build each named event set for the
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.AdvancedMath
{
    internal sealed class AdvancedMathEventDataFactory : DataFactory<string, EventSet, IList<Event>>
    {
        private readonly AdvancedMathManager m_advancedMathManager;

        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        static AdvancedMathEventDataFactory()
        {
            Icon = new Icon(typeof(AdvancedMathEventDataFactory), "AdvancedMathEvent.ico");
        }

        public AdvancedMathEventDataFactory()
        {
            m_advancedMathManager = AdvancedMathManager.GetSingleInstance();
            // Removed again in Dispose so the singleton manager stops invoking this instance.
            m_advancedMathManager.EventsChanged += m_advancedMathManager_EventsChanged;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="AdvancedMathEventDataFactory"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources. </param>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                m_advancedMathManager.EventsChanged -= m_advancedMathManager_EventsChanged;
            }

            base.Dispose(disposing);
        }

        protected override void OnDataSelectionChanged(EventArgs e)
        {
            base.OnDataSelectionChanged(e);

            Refresh();
        }

        private void m_advancedMathManager_EventsChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            // Emptying first means no entries from a previous selection are kept when the new
            // selection is null.
            Clear();
            var dataSelection = DataSelection;
            if (dataSelection == null)
            {
                return;
            }

            var pairs = new List<KeyValuePair>();
            foreach (var advancedMathEventSetName in m_advancedMathManager.AdvancedMathEventSets)
            {
                var eventSet = m_advancedMathManager.CreateAdvancedMathEventSet(advancedMathEventSetName, dataSelection);
                // Names for which the manager returns null are left out; the rest are still added.
                if (eventSet == null)
                {
                    continue;
                }

                pairs.Add(new KeyValuePair(advancedMathEventSetName, eventSet));
            }

            // An empty result skips Add, which leaves the factory cleared.
            if (!pairs.Any()) 
            {
                return;
            }

            Add(pairs.ToArray());
        }
    }
}
