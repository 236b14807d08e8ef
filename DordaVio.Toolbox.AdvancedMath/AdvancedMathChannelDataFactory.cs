/*
 * Exposes the advanced math channels of the shared AdvancedMathManager as data for the current
 * data selection. The constructor subscribes to the manager's channel-change event, and
 * Dispose(true) unsubscribes. That event and any data selection change both run Refresh. Refresh
 * clears every entry, then asks the manager to create each named channel against the selection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.AdvancedMath
{
    internal sealed class AdvancedMathChannelDataFactory : DataFactory<QuantifiedName, Channel, IDataBlocks>
    {
        private readonly AdvancedMathManager m_advancedMathManager;

        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline"),
        SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        static AdvancedMathChannelDataFactory()
        {
            // Loaded once per type from an embedded resource, so every instance shares the same
            // Icon.
            Icon = new Icon(typeof(AdvancedMathChannelDataFactory), "AdvancedMathChannel.ico");
        }

        public AdvancedMathChannelDataFactory()
        {
            m_advancedMathManager = AdvancedMathManager.GetSingleInstance();
            // Needs the matching removal in Dispose, because the singleton manager's event keeps a
            // reference to this factory and keeps calling Refresh until it is removed.
            m_advancedMathManager.ChannelsChanged += m_advancedMathManager_ChannelsChanged;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="AdvancedMathChannelDataFactory"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources. </param>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                m_advancedMathManager.ChannelsChanged -= m_advancedMathManager_ChannelsChanged;
            }

            base.Dispose(disposing);
        }

        public Icon GetIcon(QuantifiedName key)
        {
            // Keys not added by the last Refresh get null.
            if(!Contains(key))
            {
                return null;
            }

            return Icon;
        }

        protected override void OnDataSelectionChanged(System.EventArgs e)
        {
            base.OnDataSelectionChanged(e);

            Refresh();
        }

        private void m_advancedMathManager_ChannelsChanged(object sender, System.EventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            // Clearing first means that a null selection, or a manager that creates no channels,
            // leaves the factory empty instead of keeping old entries.
            Clear();
            var dataSelection = DataSelection;
            if (dataSelection == null)
            {
                return;
            }

            var keyValuePairs = new List<KeyValuePair>();
            foreach (var advancedMathChannelName in m_advancedMathManager.AdvancedMathChannels)
            {
                var channel = m_advancedMathManager.CreateAdvancedMathChannel(advancedMathChannelName, dataSelection);
                // A name the manager cannot build for this selection is skipped, and the other
                // names are still added.
                if (channel == null)
                {
                    continue;
                }

                keyValuePairs.Add(new KeyValuePair(advancedMathChannelName, channel));
            }

            if (!keyValuePairs.Any()) 
            {
                return;
            }

            // All pairs go in through one Add call; when there are none, Add is not called.
            Add(keyValuePairs.ToArray());
        }
    }
}
