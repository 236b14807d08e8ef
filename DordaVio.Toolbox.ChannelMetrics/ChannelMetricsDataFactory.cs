/*
 * Exposes one tool object as two data factories, one serving channels as data blocks and one
 * serving metrics as scalars, by forwarding every query to an inner factory of the matching kind.
 * Subscriptions are relayed lazily. The first handler added to an outward event hooks the inner
 * factory's event, and removing the last one unhooks it, with one flag per event recording whether
 * the hook is in place. A Terminating notification from an inner factory is passed on, and then
 * all hooks on that side are dropped. The first instance constructed while the static owner slot
 * is empty becomes owner of the shared manager, and only the owner pushes ADM changes to it.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Tools;


namespace DordaVio.Toolbox.ChannelMetrics
{
    /// <summary>
    /// Both generic interfaces declare members with the same names, so every member is implemented
    /// explicitly. A caller must cast the tool to the specific IDataFactory type to choose the
    /// channel side or the metric side.
    /// </summary>
    [Serializable()]
    [ToolAttribute("Channel Metrics")]
    public class ChannelMetricsDataFactory : Tool, 
            IDataFactory<QuantifiedName, Channel, IDataBlocks>, 
            IDataFactory<QuantifiedName, Metric, Scalar>,
            ISerializable
    {
        /// <summary>
        /// Each private event holds the handlers registered through one outward interface event.
        /// The bool beside it records whether this instance's relay method is attached to the
        /// matching inner factory event. The flag, not the handler list, decides when to attach,
        /// and every attach in this class is guarded by it, so a relay is not attached twice.
        /// </summary>
        private event EventHandler<NamesChangedEventArgs<QuantifiedName>> m_channelsAdded;
        private bool m_connectedToChannelsAddedEvent = false;
        private event EventHandler<NamesChangedEventArgs<QuantifiedName>> m_channelsRemoved;
        private bool m_connectedToChannelsRemovedEvent = false;
        private event EventHandler<NamesChangedEventArgs<QuantifiedName>> m_channelsIconsChanged;
        private bool m_connectedToChannelsIconsChangedEvent = false;
        private event EventHandler<NamesChangedEventArgs<QuantifiedName>> m_channelsStatusChanged;
        private bool m_connectedToChannelsStatusChangedEvent = false;
        private event EventHandler m_channelsTerminating;
        private bool m_connectedToChannelsTerminatingEvent = false;

        /// <summary>
        /// The metric side repeats the same five event and flag pairs, but they are tied to
        /// m_metricDataFactory instead.
        /// </summary>
        private event EventHandler<NamesChangedEventArgs<QuantifiedName>> m_metricsAdded;
        private bool m_connectedToMetricsAddedEvent = false;
        private event EventHandler<NamesChangedEventArgs<QuantifiedName>> m_metricsRemoved;
        private bool m_connectedToMetricsRemovedEvent = false;
        private event EventHandler<NamesChangedEventArgs<QuantifiedName>> m_metricsIconsChanged;
        private bool m_connectedToMetricsIconsChangedEvent = false;
        private event EventHandler<NamesChangedEventArgs<QuantifiedName>> m_metricsStatusChanged;
        private bool m_connectedToMetricsStatusChangedEvent = false;
        private event EventHandler m_metricsTerminating;
        private bool m_connectedToMetricsTerminatingEvent = false;

        /// <summary>
        /// This is the format number written by GetObjectData and the upper bound accepted on load.
        /// A stream carrying a larger number is rejected, while this number or any smaller one is
        /// accepted.
        /// </summary>
        private const int m_currentVersion = 1;

        /// <summary>
        /// The reference to the shared manager is taken at construction. The owner replaces it with
        /// a new GetSingleInstance result on every ADM change that passes the inequality test.
        /// </summary>
        private ChannelMetricsManager m_channelMetricsManager;
        /// <summary>
        /// This field is static, so every instance in the process shares it, and it names the one
        /// instance allowed to forward ADM to the manager. Only a constructor sets it, and only
        /// when it is empty; only the owner's Dispose clears it. After the owner is disposed, the
        /// next instance constructed becomes owner, while instances already alive never take over.
        /// </summary>
        private static ChannelMetricsDataFactory s_channelMetricsManagerOwner;

        /// <summary>
        /// The formatter uses this constructor because the class implements ISerializable. It
        /// chains to the default constructor, so the inner factories, manager reference and owner
        /// claim are set up exactly as for a new instance. It then only checks the stored version
        /// and reads no other state back.
        /// </summary>
        public ChannelMetricsDataFactory(SerializationInfo info, StreamingContext context) :   
                this()
        {

            // GetInt32 throws a SerializationException if the stream has no entry named Version,
            // so this name must match the one GetObjectData writes.
            int version = info.GetInt32("Version");

            // With m_currentVersion at 1, a stored 1 loads and a stored 2 throws. Numbers at or
            // below the current one need no conversion because nothing else is stored.
            if (version > m_currentVersion)
            {
                throw new SerializationException("This was saved by a more recent version of Channel Metrics and " +
                                                 "cannot be understood");
            }
        }

        /// <summary>
        /// Field initializers run as part of the default constructor, which the deserialization
        /// constructor chains to. Each instance therefore gets its own pair of inner factories on
        /// both paths.
        /// </summary>
        private readonly ChannelMetricsChannelDataFactory m_channelDataFactory = new ChannelMetricsChannelDataFactory();
        private readonly ChannelMetricsMetricDataFactory m_metricDataFactory = new ChannelMetricsMetricDataFactory();

        /// <summary>
        /// Every instance takes the current shared manager, but only one created while the owner
        /// slot is empty claims ownership. For example, creating A and then B makes A the owner,
        /// and B never forwards ADM changes, even after A is disposed.
        /// </summary>
        public ChannelMetricsDataFactory()
        {
            m_channelMetricsManager = ChannelMetricsManager.GetSingleInstance();

            if (s_channelMetricsManagerOwner == null)
            {
                s_channelMetricsManagerOwner = this;
            }
        }

        /// <summary>
        /// Detaches each relay that its flag marks as attached, disposes both inner factories, and
        /// gives up the owner slot if this instance holds it. The relays are removed before the
        /// inner factories are disposed, so nothing raised during their disposal reaches this
        /// instance's handlers. In the shown code the shared manager is not disposed here;
        /// DisposeSingleInstance is reached only through the ADM setter when the owner receives
        /// null.
        /// </summary>
        protected override void Dispose(bool disposing) 
        {
            if (disposing)
            {
                if (m_connectedToChannelsAddedEvent)
                {
                    m_channelDataFactory.Added -= m_channelDataFactory_Added;
                    m_connectedToChannelsAddedEvent = false;
                }

                if (m_connectedToChannelsRemovedEvent)
                {
                    m_channelDataFactory.Removed -= m_channelDataFactory_Removed;
                    m_connectedToChannelsRemovedEvent = false;
                }

                if (m_connectedToChannelsIconsChangedEvent)
                {
                    m_channelDataFactory.IconsChanged -= m_channelDataFactory_IconsChanged;
                    m_connectedToChannelsIconsChangedEvent = false;
                }

                if (m_connectedToChannelsStatusChangedEvent)
                {
                    m_channelDataFactory.StatusChanged -= m_channelDataFactory_StatusChanged;
                    m_connectedToChannelsStatusChangedEvent = false;
                }

                if (m_connectedToChannelsTerminatingEvent)
                {
                    m_channelDataFactory.Terminating -= m_channelDataFactory_Terminating;
                    m_connectedToChannelsTerminatingEvent = false;
                }

                if (m_connectedToMetricsAddedEvent)
                {
                    m_metricDataFactory.Added -= m_metricDataFactory_Added;
                    m_connectedToMetricsAddedEvent = false;
                }

                if (m_connectedToMetricsRemovedEvent)
                {
                    m_metricDataFactory.Removed -= m_metricDataFactory_Removed;
                    m_connectedToMetricsRemovedEvent = false;
                }

                if (m_connectedToMetricsIconsChangedEvent)
                {
                    m_metricDataFactory.IconsChanged -= m_metricDataFactory_IconsChanged;
                    m_connectedToMetricsIconsChangedEvent = false;
                }

                if (m_connectedToMetricsStatusChangedEvent)
                {
                    m_metricDataFactory.StatusChanged -= m_metricDataFactory_StatusChanged;
                    m_connectedToMetricsStatusChangedEvent = false;
                }

                if (m_connectedToMetricsTerminatingEvent)
                {
                    m_metricDataFactory.Terminating -= m_metricDataFactory_Terminating;
                    m_connectedToMetricsTerminatingEvent = false;
                }

                // Both inner factories are created by this instance's field initializers, and they
                // are disposed with it.
                m_channelDataFactory.Dispose();
                m_metricDataFactory.Dispose();

                // Clearing the slot lets the next constructed instance claim ownership. The shared
                // manager is not told about this disposal.
                if (s_channelMetricsManagerOwner == this)
                {
                    s_channelMetricsManagerOwner = null;
                }
            }

            // The base cleanup runs for both values of disposing, after this class's own cleanup.
            base.Dispose(disposing);
        }

        /// <summary>
        /// A non-owner only stores the value in the base class, while the owner also passes it on
        /// to the shared manager.
        /// </summary>
        public override ADM ADM
        {
            get
            {
                return base.ADM;
            }
            set
            {
                // An assignment that is not different by != does nothing. Repeating the same ADM
                // therefore neither fetches the manager again nor, for null, calls
                // DisposeSingleInstance a second time.
                if (base.ADM != value)
                {
                    base.ADM = value;

                    if (s_channelMetricsManagerOwner == this)
                    {
                        // The owner asks GetSingleInstance again instead of reusing the field, so
                        // the field follows whatever that call returns now. This matters after an
                        // earlier null assignment has ended the previous instance.
                        m_channelMetricsManager = ChannelMetricsManager.GetSingleInstance();
                        m_channelMetricsManager.ADM = value;

                        // Setting null on the owner ends the session's manager. Other instances
                        // still hold their m_channelMetricsManager reference to that disposed
                        // instance, since a non-owner takes the reference only in the constructor.
                        if (value == null)
                        {
                            // This runs only for the owner, after the manager has already received
                            // null. The owner's field keeps pointing at the instance that was in
                            // place here until the next non-null assignment fetches again.
                            ChannelMetricsManager.DisposeSingleInstance();
                        }
                    }
                }
            }
        }

        #region ISerializable Implementation

        /// <summary>
        /// Writes only the version number, so the inner factories, their selections and the ADM are
        /// not stored. A loaded tool starts with new inner factories.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            int currrentVersion = m_currentVersion;

            info.AddValue("Version", currrentVersion);
        }

        #endregion

        #region IDataFactory<QuantifiedName, Channel, IDataBlocks>

        /// <summary>
        /// Each channel member below forwards straight to m_channelDataFactory. Its handling of
        /// null, unknown keys and empty data is therefore whatever the inner factory does.
        /// </summary>
        DataSelection IDataFactory<QuantifiedName, Channel, IDataBlocks>.DataSelection
        {
            get
            {
                return m_channelDataFactory.DataSelection;
            }

            set
            {
                m_channelDataFactory.DataSelection = value;
            }
        }

        bool IDataFactory<QuantifiedName, Channel, IDataBlocks>.Contains(QuantifiedName key)
        {
            return m_channelDataFactory.Contains(key);
        }

        DataState IDataFactory<QuantifiedName, Channel, IDataBlocks>.GetState(QuantifiedName key)
        {
            return m_channelDataFactory.GetState(key);
        }

        DataAvailability IDataFactory<QuantifiedName, Channel, IDataBlocks>.GetAvailability(QuantifiedName key)
        {
            return m_channelDataFactory.GetAvailability(key);
        }

        Channel IDataFactory<QuantifiedName, Channel, IDataBlocks>.GetData(QuantifiedName key)
        {
            return m_channelDataFactory.GetData(key);
        }

        Icon IDataFactory<QuantifiedName, Channel, IDataBlocks>.GetIcon(QuantifiedName key)
        {
            return m_channelDataFactory.GetIcon(key);
        }

        ReadOnlyCollection<QuantifiedName> IDataFactory<QuantifiedName, Channel, IDataBlocks>.Keys
        {
            get
            {
                return m_channelDataFactory.Keys;
            }
        }

        /// <summary>
        /// Adding stores the handler locally and attaches the relay only while the flag says it is
        /// detached. Removing detaches the relay only once the local list becomes empty. For
        /// example, adding H1 attaches and adding H2 does not; removing H1 keeps the relay, and
        /// removing H2 leaves the list null and detaches it.
        /// </summary>
        event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Channel, IDataBlocks>.Added
        {
            add
            {
                m_channelsAdded += value;

                if (!m_connectedToChannelsAddedEvent)
                {
                    m_channelDataFactory.Added += m_channelDataFactory_Added;
                    m_connectedToChannelsAddedEvent = true;
                }
            }

            remove
            {
                m_channelsAdded -= value;

                // A multicast delegate becomes null once its last handler is removed, so this test
                // is what detects that no outward subscriber is left.
                if (m_channelsAdded == null && m_connectedToChannelsAddedEvent)
                {
                    m_channelDataFactory.Added -= m_channelDataFactory_Added;
                    m_connectedToChannelsAddedEvent = false;
                }
            }
        }

        event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Channel, IDataBlocks>.Removed
        {
            add
            {
                m_channelsRemoved += value;

                if (!m_connectedToChannelsRemovedEvent)
                {
                    m_channelDataFactory.Removed += m_channelDataFactory_Removed;
                    m_connectedToChannelsRemovedEvent = true;
                }
            }

            remove
            {
                m_channelsRemoved -= value;

                if (m_channelsRemoved == null && m_connectedToChannelsRemovedEvent)
                {
                    m_channelDataFactory.Removed -= m_channelDataFactory_Removed;
                    m_connectedToChannelsRemovedEvent = false;
                }
            }
        }

        event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Channel, IDataBlocks>.IconsChanged
        {
            add
            {
                m_channelsIconsChanged += value;

                if (!m_connectedToChannelsIconsChangedEvent)
                {
                    m_channelDataFactory.IconsChanged += m_channelDataFactory_IconsChanged;
                    m_connectedToChannelsIconsChangedEvent = true;
                }
            }

            remove
            {
                m_channelsIconsChanged -= value;

                if (m_channelsIconsChanged == null && m_connectedToChannelsIconsChangedEvent)
                {
                    m_channelDataFactory.IconsChanged -= m_channelDataFactory_IconsChanged;
                    m_connectedToChannelsIconsChangedEvent = false;
                }
            }
        }

        event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Channel, IDataBlocks>.StatusChanged
        {
            add
            {
                m_channelsStatusChanged += value;

                if (!m_connectedToChannelsStatusChangedEvent)
                {
                    m_channelDataFactory.StatusChanged += m_channelDataFactory_StatusChanged;
                    m_connectedToChannelsStatusChangedEvent = true;
                }
            }

            remove
            {
                m_channelsStatusChanged -= value;

                if (m_channelsStatusChanged == null && m_connectedToChannelsStatusChangedEvent)
                {
                    m_channelDataFactory.StatusChanged -= m_channelDataFactory_StatusChanged;
                    m_connectedToChannelsStatusChangedEvent = false;
                }
            }
        }

        /// <summary>
        /// Terminating follows the same lazy pattern. When it fires, the relay method also removes
        /// every channel hook, itself included.
        /// </summary>
        event EventHandler IDataFactory<QuantifiedName, Channel, IDataBlocks>.Terminating
        {
            add
            {
                m_channelsTerminating += value;

                if (!m_connectedToChannelsTerminatingEvent)
                {
                    m_channelDataFactory.Terminating += m_channelDataFactory_Terminating;
                    m_connectedToChannelsTerminatingEvent = true;
                }
            }

            remove
            {
                m_channelsTerminating -= value;

                if (m_channelsTerminating == null && m_connectedToChannelsTerminatingEvent)
                {
                    m_channelDataFactory.Terminating -= m_channelDataFactory_Terminating;
                    m_connectedToChannelsTerminatingEvent = false;
                }
            }
        }

        #endregion

        #region IDataFactory<QuantifiedName, Metric, Scalar>

        /// <summary>
        /// The metric members mirror the channel ones but forward to m_metricDataFactory, which has
        /// its own selection, keys and flags. Changes on one side never touch the other.
        /// </summary>
        DataSelection IDataFactory<QuantifiedName, Metric, Scalar>.DataSelection
        {
            get
            {
                return m_metricDataFactory.DataSelection;
            }
            set
            {
                m_metricDataFactory.DataSelection = value;
            }
        }

        bool IDataFactory<QuantifiedName, Metric, Scalar>.Contains(QuantifiedName key)
        {
            return m_metricDataFactory.Contains(key);
        }

        DataState IDataFactory<QuantifiedName, Metric, Scalar>.GetState(QuantifiedName key)
        {
            return m_metricDataFactory.GetState(key);
        }

        DataAvailability IDataFactory<QuantifiedName, Metric, Scalar>.GetAvailability(QuantifiedName key)
        {
            return m_metricDataFactory.GetAvailability(key);
        }

        Metric IDataFactory<QuantifiedName, Metric, Scalar>.GetData(QuantifiedName key)
        {
            return m_metricDataFactory.GetData(key);
        }

        Icon IDataFactory<QuantifiedName, Metric, Scalar>.GetIcon(QuantifiedName key)
        {
            return m_metricDataFactory.GetIcon(key);
        }

        ReadOnlyCollection<QuantifiedName> IDataFactory<QuantifiedName, Metric, Scalar>.Keys
        {
            get
            {
                return m_metricDataFactory.Keys;
            }
        }

        /// <summary>
        /// Follows the same rule as the channel events: attach on the first add, detach on the last
        /// remove, using the metric flags.
        /// </summary>
        event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Metric, Scalar>.Added
        {
            add
            {
                m_metricsAdded += value;

                if (!m_connectedToMetricsAddedEvent)
                {
                    m_metricDataFactory.Added += m_metricDataFactory_Added;
                    m_connectedToMetricsAddedEvent = true;
                }
            }

            remove
            {
                m_metricsAdded -= value;

                if (m_metricsAdded == null && m_connectedToMetricsAddedEvent)
                {
                    m_metricDataFactory.Added -= m_metricDataFactory_Added;
                    m_connectedToMetricsAddedEvent = false;
                }
            }
        }

        event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Metric, Scalar>.Removed
        {
            add
            {
                m_metricsRemoved += value;

                if (!m_connectedToMetricsRemovedEvent)
                {
                    m_metricDataFactory.Removed += m_metricDataFactory_Removed;
                    m_connectedToMetricsRemovedEvent = true;
                }
            }

            remove
            {
                m_metricsRemoved -= value;

                if (m_metricsRemoved == null && m_connectedToMetricsRemovedEvent)
                {
                    m_metricDataFactory.Removed -= m_metricDataFactory_Removed;
                    m_connectedToMetricsRemovedEvent = false;
                }
            }
        }

        event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Metric, Scalar>.IconsChanged
        {
            add
            {
                m_metricsIconsChanged += value;

                if (!m_connectedToMetricsIconsChangedEvent)
                {
                    m_metricDataFactory.IconsChanged += m_metricDataFactory_IconsChanged;
                    m_connectedToMetricsIconsChangedEvent = true;
                }
            }

            remove
            {
                m_metricsIconsChanged -= value;

                if (m_metricsIconsChanged == null && m_connectedToMetricsIconsChangedEvent)
                {
                    m_metricDataFactory.IconsChanged -= m_metricDataFactory_IconsChanged;
                    m_connectedToMetricsIconsChangedEvent = false;
                }
            }
        }

        event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Metric, Scalar>.StatusChanged
        {
            add
            {
                m_metricsStatusChanged += value;

                if (!m_connectedToMetricsStatusChangedEvent)
                {
                    m_metricDataFactory.StatusChanged += m_metricDataFactory_StatusChanged;
                    m_connectedToMetricsStatusChangedEvent = true;
                }
            }

            remove
            {
                m_metricsStatusChanged -= value;

                if (m_metricsStatusChanged == null && m_connectedToMetricsStatusChangedEvent)
                {
                    m_metricDataFactory.StatusChanged -= m_metricDataFactory_StatusChanged;
                    m_connectedToMetricsStatusChangedEvent = false;
                }
            }
        }

        event EventHandler IDataFactory<QuantifiedName, Metric, Scalar>.Terminating
        {
            add
            {
                m_metricsTerminating += value;

                if (!m_connectedToMetricsTerminatingEvent)
                {
                    m_metricDataFactory.Terminating += m_metricDataFactory_Terminating;
                    m_connectedToMetricsTerminatingEvent = true;
                }
            }

            remove
            {
                m_metricsTerminating -= value;

                if (m_metricsTerminating == null && m_connectedToMetricsTerminatingEvent)
                {
                    m_metricDataFactory.Terminating -= m_metricDataFactory_Terminating;
                    m_connectedToMetricsTerminatingEvent = false;
                }
            }
        }

        #endregion

        /// <summary>
        /// Relay methods re-raise an inner factory event to this instance's own handlers with this
        /// tool as sender. They pass the inner event args through unchanged, so subscribers never
        /// see the inner factory as sender.
        /// </summary>
        private void m_channelDataFactory_Added(object sender, NamesChangedEventArgs<QuantifiedName> e)
        {
            if (m_channelsAdded != null)
            {
                m_channelsAdded?.Invoke(this, e);
            }
        }

        private void m_channelDataFactory_Removed(object sender, NamesChangedEventArgs<QuantifiedName> e)
        {
            if (m_channelsRemoved != null)
            {
                m_channelsRemoved?.Invoke(this, e);
            }
        }

        private void m_channelDataFactory_IconsChanged(object sender, NamesChangedEventArgs<QuantifiedName> e)
        {
            if (m_channelsIconsChanged != null)
            {
                m_channelsIconsChanged?.Invoke(this, e);
            }
        }

        private void m_channelDataFactory_StatusChanged(object sender, NamesChangedEventArgs<QuantifiedName> e)
        {
            if (m_channelsStatusChanged != null)
            {
                m_channelsStatusChanged?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Terminating is passed on before any hook is removed, and then all five channel relays
        /// are detached, this method included. Handlers stay in the private lists but get nothing
        /// more until a new add finds its flag false and reattaches that relay. For example, adding
        /// another Added handler after termination reattaches the Added relay, and both the old and
        /// new Added handlers receive later events.
        /// </summary>
        private void m_channelDataFactory_Terminating(object sender, EventArgs e)
        {
            if (m_channelsTerminating != null)
            {
                m_channelsTerminating?.Invoke(this, e);
            }

            // Each flag must end false so that the add accessors know to attach again, and the
            // same guarded pattern is used in Dispose.
            if (m_connectedToChannelsAddedEvent)
            {
                m_channelDataFactory.Added -= m_channelDataFactory_Added;
                m_connectedToChannelsAddedEvent = false;
            }

            if (m_connectedToChannelsRemovedEvent)
            {
                m_channelDataFactory.Removed -= m_channelDataFactory_Removed;
                m_connectedToChannelsRemovedEvent = false;
            }

            if (m_connectedToChannelsIconsChangedEvent)
            {
                m_channelDataFactory.IconsChanged -= m_channelDataFactory_IconsChanged;
                m_connectedToChannelsIconsChangedEvent = false;
            }

            if (m_connectedToChannelsStatusChangedEvent)
            {
                m_channelDataFactory.StatusChanged -= m_channelDataFactory_StatusChanged;
                m_connectedToChannelsStatusChangedEvent = false;
            }

            if (m_connectedToChannelsTerminatingEvent)
            {
                m_channelDataFactory.Terminating -= m_channelDataFactory_Terminating;
                m_connectedToChannelsTerminatingEvent = false;
            }
        }

        /// <summary>
        /// The metric relays work like the channel ones and re-raise with this tool as sender.
        /// </summary>
        private void m_metricDataFactory_Added(object sender, NamesChangedEventArgs<QuantifiedName> e)
        {
            if (m_metricsAdded != null)
            {
                m_metricsAdded?.Invoke(this, e);
            }
        }

        private void m_metricDataFactory_Removed(object sender, NamesChangedEventArgs<QuantifiedName> e)
        {
            if (m_metricsRemoved != null)
            {
                m_metricsRemoved?.Invoke(this, e);
            }
        }

        private void m_metricDataFactory_IconsChanged(object sender, NamesChangedEventArgs<QuantifiedName> e)
        {
            if (m_metricsIconsChanged != null)
            {
                m_metricsIconsChanged?.Invoke(this, e);
            }
        }

        private void m_metricDataFactory_StatusChanged(object sender, NamesChangedEventArgs<QuantifiedName> e)
        {
            if (m_metricsStatusChanged != null)
            {
                m_metricsStatusChanged?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Runs the same pass-on-then-detach sequence for the metric side. The channel hooks are
        /// left untouched, so termination of one inner factory does not silence the other.
        /// </summary>
        private void m_metricDataFactory_Terminating(object sender, EventArgs e)
        {
            if (m_metricsTerminating != null)
            {
                m_metricsTerminating?.Invoke(this, e);
            }

            if (m_connectedToMetricsAddedEvent)
            {
                m_metricDataFactory.Added -= m_metricDataFactory_Added;
                m_connectedToMetricsAddedEvent = false;
            }

            if (m_connectedToMetricsRemovedEvent)
            {
                m_metricDataFactory.Removed -= m_metricDataFactory_Removed;
                m_connectedToMetricsRemovedEvent = false;
            }

            if (m_connectedToMetricsIconsChangedEvent)
            {
                m_metricDataFactory.IconsChanged -= m_metricDataFactory_IconsChanged;
                m_connectedToMetricsIconsChangedEvent = false;
            }

            if (m_connectedToMetricsStatusChangedEvent)
            {
                m_metricDataFactory.StatusChanged -= m_metricDataFactory_StatusChanged;
                m_connectedToMetricsStatusChangedEvent = false;
            }

            if (m_connectedToMetricsTerminatingEvent)
            {
                m_metricDataFactory.Terminating -= m_metricDataFactory_Terminating;
                m_connectedToMetricsTerminatingEvent = false;
            }
        }
    }
}
