/*
 * Serves three kinds of data (channels, metrics and event sets) through one tool object by passing
 * each request to one of four inner factories, and adds menu commands that open the editors,
 * rebuild, and run the import and export dialogs. Every instance attaches to one shared manager
 * taken from a process-wide singleton. The first instance built becomes the static owner, and only
 * the owner forwards ADM changes to that manager, reloading it or, on null, clearing its local
 * settings and releasing the singleton. Channel requests merge two inner factories, and a name
 * counts only when exactly one of them holds it. Outer events are relayed from the inner
 * factories, which are hooked on the first subscriber and unhooked on the last; serialization
 * writes a version number and lets the manager save and load its own state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DordaVio;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.AdvancedMath.Views;
using DordaVio.Toolbox.Tools;

namespace DordaVio.Toolbox.AdvancedMath
{
    [Serializable(), Tool("Advanced Math")]
    public sealed class AdvancedMathDataFactory : Tool, IDataFactory<QuantifiedName, Channel, IDataBlocks>, IDataFactory<string, EventSet, IList<Event>>, IDataFactory<QuantifiedName, Metric, Scalar>, ISerializable, IToolRequiringParentWindowHandle
    {
        #region Fields

        /// <summary>
        /// One flag per relayed event records whether this object's handlers are currently attached
        /// to the inner factories. The add and remove accessors and Dispose read these flags, so a
        /// handler is attached at most once and only attached handlers are detached.
        /// </summary>
        private bool m_connectedToChannelsAddedEvent = false;
        private bool m_connectedToChannelsRemovedEvent = false;
        private bool m_connectedToChannelsIconsChangedEvent = false;
        private bool m_connectedToChannelsStatusChangedEvent = false;
        private bool m_connectedToChannelsTerminatingEvent = false;
        private bool m_connectedToMetricsAddedEvent = false;
        private bool m_connectedToMetricsRemovedEvent = false;
        private bool m_connectedToMetricsIconsChangedEvent = false;
        private bool m_connectedToMetricsStatusChangedEvent = false;
        private bool m_connectedToMetricsTerminatingEvent = false;
        private bool m_connectedToEventsAddedEvent = false;
        private bool m_connectedToEventsRemovedEvent = false;
        private bool m_connectedToEventsIconsChangedEvent = false;
        private bool m_connectedToEventsStatusChangedEvent = false;
        private bool m_connectedToEventsTerminatingEvent = false;
        /// <summary>
        /// Kept in a field, unlike the other commands, because its Enabled state must follow the
        /// manager's CanExport each time the manager reports a change.
        /// </summary>
        private Command m_exportCommand;
        /// <summary>
        /// Every instance holds the same object here, because it comes from
        /// AdvancedMathManager.GetSingleInstance.
        /// </summary>
        private AdvancedMathManager m_advancedMathManager;
        /// <summary>
        /// Static, so it is shared across all instances: it names the single instance allowed to
        /// push ADM changes into the shared manager and to release the singleton. It is null until
        /// the first constructor runs, and again after the owner is disposed.
        /// </summary>
        private static AdvancedMathDataFactory m_advancedMathManagerOwner = null;
        /// <summary>
        /// Written under "Version" by GetObjectData and compared against on load; data saved with a
        /// larger number is refused.
        /// </summary>
        const int m_currentVersion = 1;
        /// <summary>
        /// These four inner factories hold the actual data and are owned by this instance, which
        /// disposes them. Channel requests use the first two together, metrics use the fourth and
        /// event sets the third.
        /// </summary>
        private readonly AdvancedMathChannelDataFactory m_channelDataFactory = new AdvancedMathChannelDataFactory();
        private readonly AdvancedMathMetricOutputChannelDataFactory m_metricOutputChannelDataFactory = new AdvancedMathMetricOutputChannelDataFactory();
        private readonly AdvancedMathEventDataFactory m_eventDataFactory = new AdvancedMathEventDataFactory();
        private readonly AdvancedMathMetricDataFactory m_metricDataFactory = new AdvancedMathMetricDataFactory();

        #endregion

        #region Constructors

        /// <summary>
        /// Deserialization constructor. It chains to the default constructor first, so the manager
        /// subscriptions, the ownership claim and the menus exist before any saved state is read.
        /// </summary>
        public AdvancedMathDataFactory(SerializationInfo info, StreamingContext context)
            : this()
        {
            // Reads the number that GetObjectData stores under the same name.
            int version = info.GetInt32("Version");
            // Older or equal versions are accepted. A newer version is refused, so data whose
            // layout this code does not know is never read. The refused instance first lets go of
            // what this() took, the ownership of the shared manager above all.
            if (version > m_currentVersion)
            {
                Dispose();
                throw new SerializationException("This was saved by a more recent version of Advanced Math and cannot be understood");
            }
            // The manager reads its own state, in the same order and with the same keys it uses in
            // Save.
            m_advancedMathManager.Load(info, context);
        }

        /// <summary>
        /// Attaches to the shared manager, claims ownership if no instance holds it yet, and builds
        /// the menu commands. CreateMenus comes last because it reads
        /// m_advancedMathManager.CanExport.
        /// </summary>
        public AdvancedMathDataFactory()
        {
            m_advancedMathManager = AdvancedMathManager.GetSingleInstance();
            // These subscriptions are removed again in Dispose. The shared manager outlives single
            // instances, so a disposed instance would otherwise still receive its events.
            m_advancedMathManager.AdvancedMathChanged += new EventHandler(m_advancedMathManager_AdvancedMathChanged);
            m_advancedMathManager.AdvancedMathPropertiesChanged += new EventHandler(m_advancedMathManager_AdvancedMathPropertiesChanged);

            // Only the first instance claims ownership. A later instance takes it over only after
            // the owner's Dispose has reset the field to null.
            if (m_advancedMathManagerOwner == null)
            {
                m_advancedMathManagerOwner = this;
            }

            CreateMenus();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Detaches from the manager, disposes the inner factories, drops the ADM, gives up
        /// ownership and then removes every relay handler still marked as attached, before the base
        /// class runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing with a new delegate instance works because delegates compare equal
                // when their target and method match.
                m_advancedMathManager.AdvancedMathChanged -= new EventHandler(m_advancedMathManager_AdvancedMathChanged);
                m_advancedMathManager.AdvancedMathPropertiesChanged -= new EventHandler(m_advancedMathManager_AdvancedMathPropertiesChanged);
                m_channelDataFactory.Dispose();
                m_metricOutputChannelDataFactory.Dispose();
                m_eventDataFactory.Dispose();
                m_metricDataFactory.Dispose();

                // This must run before ownership is cleared below. While this instance is still
                // the owner, the ADM setter takes the null path and clears the manager's local
                // settings and releases the singleton, but only if the ADM held before was not
                // already null.
                ADM = null;

                if (m_advancedMathManagerOwner == this)
                {
                    m_advancedMathManagerOwner = null;
                }

                // Each block removes the handler from both channel factories at once, because the
                // add accessors attach it to both together under one flag.
                if (m_connectedToChannelsAddedEvent)
                {
                    m_channelDataFactory.Added -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryAdded);
                    m_metricOutputChannelDataFactory.Added -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryAdded);
                    m_connectedToChannelsAddedEvent = false;
                }
                if (m_connectedToChannelsRemovedEvent)
                {
                    m_channelDataFactory.Removed -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryRemoved);
                    m_metricOutputChannelDataFactory.Removed -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryRemoved);
                    m_connectedToChannelsRemovedEvent = false;
                }
                if (m_connectedToChannelsIconsChangedEvent)
                {
                    m_channelDataFactory.IconsChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryIconsChanged);
                    m_metricOutputChannelDataFactory.IconsChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryIconsChanged);
                    m_connectedToChannelsIconsChangedEvent = false;
                }
                if (m_connectedToChannelsStatusChangedEvent)
                {
                    m_channelDataFactory.StatusChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryStatusChanged);
                    m_metricOutputChannelDataFactory.StatusChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryStatusChanged);
                    m_connectedToChannelsStatusChangedEvent = false;
                }
                if (m_connectedToChannelsTerminatingEvent)
                {
                    m_channelDataFactory.Terminating -= new EventHandler(m_channelDataFactoryTerminating);
                    m_metricOutputChannelDataFactory.Terminating -= new EventHandler(m_channelDataFactoryTerminating);
                    m_connectedToChannelsTerminatingEvent = false;
                }



                // Metric relays involve only the metric factory.
                if (m_connectedToMetricsAddedEvent)
                {
                    m_metricDataFactory.Added -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricDataFactoryAdded);
                    m_connectedToMetricsAddedEvent = false;
                }
                if (m_connectedToMetricsRemovedEvent)
                {
                    m_metricDataFactory.Removed -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricDataFactoryRemoved);
                    m_connectedToMetricsRemovedEvent = false;
                }
                if (m_connectedToMetricsIconsChangedEvent)
                {
                    m_metricDataFactory.IconsChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricDataFactoryIconsChanged);
                    m_connectedToMetricsIconsChangedEvent = false;
                }
                if (m_connectedToMetricsStatusChangedEvent)
                {
                    m_metricDataFactory.StatusChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricDataFactoryStatusChanged);
                    m_connectedToMetricsStatusChangedEvent = false;
                }
                if (m_connectedToMetricsTerminatingEvent)
                {
                    m_metricDataFactory.Terminating -= new EventHandler(m_metricDataFactoryTerminating);
                    m_connectedToMetricsTerminatingEvent = false;
                }


                // Event-set relays use string keys and only the event factory.
                if (m_connectedToEventsAddedEvent)
                {
                    m_eventDataFactory.Added -= new EventHandler<NamesChangedEventArgs<string>>(m_eventDataFactoryAdded);
                    m_connectedToEventsAddedEvent = false;
                }
                if (m_connectedToEventsRemovedEvent)
                {
                    m_eventDataFactory.Removed -= new EventHandler<NamesChangedEventArgs<string>>(m_eventDataFactoryRemoved);
                    m_connectedToEventsRemovedEvent = false;
                }
                if (m_connectedToEventsIconsChangedEvent)
                {
                    m_eventDataFactory.IconsChanged -= new EventHandler<NamesChangedEventArgs<string>>(m_eventDataFactoryIconsChanged);
                    m_connectedToEventsIconsChangedEvent = false;
                }
                if (m_connectedToEventsStatusChangedEvent)
                {
                    m_eventDataFactory.StatusChanged -= new EventHandler<NamesChangedEventArgs<string>>(m_eventDataFactoryStatusChanged);
                    m_connectedToEventsStatusChangedEvent = false;
                }
                if (m_connectedToEventsTerminatingEvent)
                {
                    m_eventDataFactory.Terminating -= new EventHandler(m_eventDataFactoryTerminating);
                    m_connectedToEventsTerminatingEvent = false;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Replaces the base ADM and, when this instance is the owner, mirrors the change into the
        /// shared manager. Non-owners only store the value.
        /// </summary>
        public override ADM ADM
        {
            set
            {
                // The casts to object make this a reference comparison, so any == operator that
                // ADM defines is not used. Setting the same reference again does nothing, so it
                // triggers no reload.
                if ((object)base.ADM != (object)value)
                {
                    base.ADM = value;
                    if (m_advancedMathManagerOwner == this)
                    {
                        m_advancedMathManager.ADM = value;
                        if (value == null)
                        {
                            // Local settings are cleared before the singleton is released, while
                            // the manager is still the current single instance.
                            m_advancedMathManager.ClearLocalSettings();
                            AdvancedMathManager.DisposeSingleInstance();
                        }
                        else
                        {
                            // A new non-null ADM makes the manager reload. Rebuild uses the same
                            // call.
                            m_advancedMathManager.Reload();
                        }
                    }
                }
            }
        }

        #endregion

        #region ISerializable

        /// <summary>
        /// Writes the version first and then lets the manager add its own entries. The
        /// deserialization constructor reads them back in the same order.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            int version = m_currentVersion;
            info.AddValue("Version", version);
            m_advancedMathManager.Save(info, context);
        }

        #endregion

        #region IDataFactory<QuantifiedName, Channel>

        /// <summary>
        /// The getter reads only the channel factory. The setter writes both channel factories, so
        /// the two stay in step and the getter reflects both.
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
                m_metricOutputChannelDataFactory.DataSelection = value;
            }
        }

        /// <summary>
        /// Finds which channel factory serves a key, or returns null when neither or both hold it.
        /// Example: when only the output factory holds X, channel is false and output is true, so
        /// the output factory is returned. When both hold Y, channel equals output and the result
        /// is null, so Y is hidden from every channel query.
        /// </summary>
        private IDataFactory<QuantifiedName, Channel, IDataBlocks> FindFactory(QuantifiedName key)
        {
            bool channel = m_channelDataFactory.Contains(key);
            bool output = m_metricOutputChannelDataFactory.Contains(key);
            if (channel == output)
            {
                return null;
            }
            if (!channel) return m_metricOutputChannelDataFactory;
            return m_channelDataFactory;
        }

        /// <summary>
        /// Uses the same rule as FindFactory, so a key held by both factories is reported as
        /// absent.
        /// </summary>
        bool IDataFactory<QuantifiedName, Channel, IDataBlocks>.Contains(QuantifiedName key)
        {
            return FindFactory(key) != null;
        }

        /// <summary>
        /// Undefined covers both unknown keys and keys held by both factories.
        /// </summary>
        DataState IDataFactory<QuantifiedName, Channel, IDataBlocks>.GetState(QuantifiedName key)
        {
            var factory = FindFactory(key);
            return factory == null ? DataState.Undefined : factory.GetState(key);
        }

        /// <summary>
        /// Same rule as GetState: a key FindFactory cannot place counts as Unavailable.
        /// </summary>
        DataAvailability IDataFactory<QuantifiedName, Channel, IDataBlocks>.GetAvailability(QuantifiedName key)
        {
            var factory = FindFactory(key);
            return factory == null ? DataAvailability.Unavailable : factory.GetAvailability(key);
        }

        /// <summary>
        /// Returns null for any key FindFactory cannot place.
        /// </summary>
        Channel IDataFactory<QuantifiedName, Channel, IDataBlocks>.GetData(QuantifiedName key)
        {
            var factory = FindFactory(key);
            return factory == null ? null : factory.GetData(key);
        }

        /// <summary>
        /// Returns a null icon for any key FindFactory cannot place.
        /// </summary>
        Icon IDataFactory<QuantifiedName, Channel, IDataBlocks>.GetIcon(QuantifiedName key)
        {
            var factory = FindFactory(key);
            return factory == null ? null : factory.GetIcon(key);
        }

        /// <summary>
        /// Builds the symmetric difference of the two key sets, so the list matches what Contains
        /// reports. Example: channel keys {A, B} and output keys {B, C} give {A, C}; B is left out
        /// because both hold it. The list is rebuilt on each read.
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyCollection<QuantifiedName> IDataFactory<QuantifiedName, Channel, IDataBlocks>.Keys
        {
            get
            {
                var keys = (m_channelDataFactory.Keys.Except(m_metricOutputChannelDataFactory.Keys).Concat(m_metricOutputChannelDataFactory.Keys.Except(m_channelDataFactory.Keys)));
                return new System.Collections.ObjectModel.ReadOnlyCollection<QuantifiedName>(keys.ToList());
            }
        }

        /// <summary>
        /// The first subscriber hooks both inner channel factories. The last one to leave unhooks
        /// them, so the inner factories are not observed while nobody listens.
        /// </summary>
        event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Channel, IDataBlocks>.Added
        {
            add
            {
                m_channelsAdded += value;
                // The flag keeps a second subscriber from attaching the relay handler a second
                // time. A second attachment would make each inner event be relayed twice.
                if (!m_connectedToChannelsAddedEvent)
                {
                    m_channelDataFactory.Added += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryAdded);
                    m_metricOutputChannelDataFactory.Added += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryAdded);
                    m_connectedToChannelsAddedEvent = true;
                }
            }
            remove
            {
                m_channelsAdded -= value;
                // The private event becomes null once its last delegate is removed, which is the
                // signal to detach from the inner factories.
                if (m_channelsAdded == null && m_connectedToChannelsAddedEvent)
                {
                    m_channelDataFactory.Added -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryAdded);
                    m_metricOutputChannelDataFactory.Added -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryAdded);
                    m_connectedToChannelsAddedEvent = false;
                }
            }
        }

        /// <summary>
        /// Same lazy hook pattern as Added. The relay handler reclassifies names before raising, as
        /// shown in m_channelDataFactoryRemoved.
        /// </summary>
        event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Channel, IDataBlocks>.Removed
        {
            add
            {
                m_channelsRemoved += value;
                if (!m_connectedToChannelsRemovedEvent)
                {
                    m_channelDataFactory.Removed += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryRemoved);
                    m_metricOutputChannelDataFactory.Removed += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryRemoved);
                    m_connectedToChannelsRemovedEvent = true;
                }
            }
            remove
            {
                m_channelsRemoved -= value;
                if (m_channelsRemoved == null && m_connectedToChannelsRemovedEvent)
                {
                    m_channelDataFactory.Removed -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryRemoved);
                    m_metricOutputChannelDataFactory.Removed -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryRemoved);
                    m_connectedToChannelsRemovedEvent = false;
                }
            }
        }

        /// <summary>
        /// Same pattern. Icon changes are passed on unchanged, without checking which factory
        /// serves a name.
        /// </summary>
        event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Channel, IDataBlocks>.IconsChanged
        {
            add
            {
                m_channelsIconsChanged += value;
                if (!m_connectedToChannelsIconsChangedEvent)
                {
                    m_channelDataFactory.IconsChanged += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryIconsChanged);
                    m_metricOutputChannelDataFactory.IconsChanged += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryIconsChanged);
                    m_connectedToChannelsIconsChangedEvent = true;
                }
            }
            remove
            {
                m_channelsIconsChanged -= value;
                if (m_channelsIconsChanged == null && m_connectedToChannelsIconsChangedEvent)
                {
                    m_channelDataFactory.IconsChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryIconsChanged);
                    m_metricOutputChannelDataFactory.IconsChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryIconsChanged);
                    m_connectedToChannelsIconsChangedEvent = false;
                }
            }
        }

        /// <summary>
        /// Same pattern, with status changes passed on unchanged.
        /// </summary>
        event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Channel, IDataBlocks>.StatusChanged
        {
            add
            {
                m_channelsStatusChanged += value;
                if (!m_connectedToChannelsStatusChangedEvent)
                {
                    m_channelDataFactory.StatusChanged += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryStatusChanged);
                    m_metricOutputChannelDataFactory.StatusChanged += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryStatusChanged);
                    m_connectedToChannelsStatusChangedEvent = true;
                }
            }
            remove
            {
                m_channelsStatusChanged -= value;
                if (m_channelsStatusChanged == null && m_connectedToChannelsStatusChangedEvent)
                {
                    m_channelDataFactory.StatusChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryStatusChanged);
                    m_metricOutputChannelDataFactory.StatusChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelDataFactoryStatusChanged);
                    m_connectedToChannelsStatusChangedEvent = false;
                }
            }
        }

        /// <summary>
        /// Same pattern. Either channel factory terminating raises this single outer event.
        /// </summary>
        event EventHandler IDataFactory<QuantifiedName, Channel, IDataBlocks>.Terminating
        {
            add
            {
                m_channelsTerminating += value;
                if (!m_connectedToChannelsTerminatingEvent)
                {
                    m_channelDataFactory.Terminating += new EventHandler(m_channelDataFactoryTerminating);
                    m_metricOutputChannelDataFactory.Terminating += new EventHandler(m_channelDataFactoryTerminating);
                    m_connectedToChannelsTerminatingEvent = true;
                }
            }
            remove
            {
                m_channelsTerminating -= value;
                if (m_channelsTerminating == null && m_connectedToChannelsTerminatingEvent)
                {
                    m_channelDataFactory.Terminating -= new EventHandler(m_channelDataFactoryTerminating);
                    m_metricOutputChannelDataFactory.Terminating -= new EventHandler(m_channelDataFactoryTerminating);
                    m_connectedToChannelsTerminatingEvent = false;
                }
            }
        }
        #endregion

        #region IDataFactory<QuantifiedName, Metric>

        /// <summary>
        /// Metrics come from a single inner factory, so this member and those below pass requests
        /// straight through without the two-factory check used for channels.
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

        System.Collections.ObjectModel.ReadOnlyCollection<QuantifiedName> IDataFactory<QuantifiedName, Metric, Scalar>.Keys
        {
            get
            {
                return m_metricDataFactory.Keys;
            }
        }

        /// <summary>
        /// Same lazy hook pattern as the channel events, applied to the metric factory alone.
        /// </summary>
        event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Metric, Scalar>.Added
        {
            add
            {
                m_metricsAdded += value;
                if (!m_connectedToMetricsAddedEvent)
                {
                    m_metricDataFactory.Added += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricDataFactoryAdded);
                    m_connectedToMetricsAddedEvent = true;
                }
            }
            remove
            {
                m_metricsAdded -= value;
                if (m_metricsAdded == null && m_connectedToMetricsAddedEvent)
                {
                    m_metricDataFactory.Added -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricDataFactoryAdded);
                    m_connectedToMetricsAddedEvent = false;
                }
            }
        }

        /// <summary>
        /// Attached and detached on the first and last subscriber, tracked by
        /// m_connectedToMetricsRemovedEvent.
        /// </summary>
        event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Metric, Scalar>.Removed
        {
            add
            {
                m_metricsRemoved += value;
                if (!m_connectedToMetricsRemovedEvent)
                {
                    m_metricDataFactory.Removed += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricDataFactoryRemoved);
                    m_connectedToMetricsRemovedEvent = true;
                }
            }
            remove
            {
                m_metricsRemoved -= value;
                if (m_metricsRemoved == null && m_connectedToMetricsRemovedEvent)
                {
                    m_metricDataFactory.Removed -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricDataFactoryRemoved);
                    m_connectedToMetricsRemovedEvent = false;
                }
            }
        }

        /// <summary>
        /// Attached and detached on the first and last subscriber, tracked by its own flag.
        /// </summary>
        event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Metric, Scalar>.IconsChanged
        {
            add
            {
                m_metricsIconsChanged += value;
                if (!m_connectedToMetricsIconsChangedEvent)
                {
                    m_metricDataFactory.IconsChanged += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricDataFactoryIconsChanged);
                    m_connectedToMetricsIconsChangedEvent = true;
                }
            }
            remove
            {
                m_metricsIconsChanged -= value;
                if (m_metricsIconsChanged == null && m_connectedToMetricsIconsChangedEvent)
                {
                    m_metricDataFactory.IconsChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricDataFactoryIconsChanged);
                    m_connectedToMetricsIconsChangedEvent = false;
                }
            }
        }

        /// <summary>
        /// Attached and detached on the first and last subscriber, tracked by its own flag.
        /// </summary>
        event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Metric, Scalar>.StatusChanged
        {
            add
            {
                m_metricsStatusChanged += value;
                if (!m_connectedToMetricsStatusChangedEvent)
                {
                    m_metricDataFactory.StatusChanged += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricDataFactoryStatusChanged);
                    m_connectedToMetricsStatusChangedEvent = true;
                }
            }
            remove
            {
                m_metricsStatusChanged -= value;
                if (m_metricsStatusChanged == null && m_connectedToMetricsStatusChangedEvent)
                {
                    m_metricDataFactory.StatusChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricDataFactoryStatusChanged);
                    m_connectedToMetricsStatusChangedEvent = false;
                }
            }
        }

        /// <summary>
        /// Attached and detached on the first and last subscriber, tracked by its own flag.
        /// </summary>
        event EventHandler IDataFactory<QuantifiedName, Metric, Scalar>.Terminating
        {
            add
            {
                m_metricsTerminating += value;
                if (!m_connectedToMetricsTerminatingEvent)
                {
                    m_metricDataFactory.Terminating += new EventHandler(m_metricDataFactoryTerminating);
                    m_connectedToMetricsTerminatingEvent = true;
                }
            }
            remove
            {
                m_metricsTerminating -= value;
                if (m_metricsTerminating == null && m_connectedToMetricsTerminatingEvent)
                {
                    m_metricDataFactory.Terminating -= new EventHandler(m_metricDataFactoryTerminating);
                    m_connectedToMetricsTerminatingEvent = false;
                }
            }
        }
        #endregion

        #region IDataFactory<String,EventSet>

        /// <summary>
        /// Event sets are keyed by string and served only by the event factory. Every member in
        /// this region is a direct pass-through.
        /// </summary>
        DataSelection IDataFactory<string, EventSet, IList<Event>>.DataSelection
        {
            get
            {
                return m_eventDataFactory.DataSelection;
            }
            set
            {
                m_eventDataFactory.DataSelection = value;
            }
        }

        bool IDataFactory<string, EventSet, IList<Event>>.Contains(string key)
        {
            return m_eventDataFactory.Contains(key);
        }

        DataState IDataFactory<string, EventSet, IList<Event>>.GetState(string key)
        {
            return m_eventDataFactory.GetState(key);
        }

        DataAvailability IDataFactory<string, EventSet, IList<Event>>.GetAvailability(string key)
        {
            return m_eventDataFactory.GetAvailability(key);
        }

        EventSet IDataFactory<string, EventSet, IList<Event>>.GetData(string key)
        {
            return m_eventDataFactory.GetData(key);
        }

        Icon IDataFactory<string, EventSet, IList<Event>>.GetIcon(string key)
        {
            return m_eventDataFactory.GetIcon(key);
        }

        System.Collections.ObjectModel.ReadOnlyCollection<string> IDataFactory<string, EventSet, IList<Event>>.Keys
        {
            get
            {
                return m_eventDataFactory.Keys;
            }
        }

        /// <summary>
        /// Same lazy hook pattern as the metric events, applied to the event factory.
        /// </summary>
        event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, EventSet, IList<Event>>.Added
        {
            add
            {
                m_eventsAdded += value;
                if (!m_connectedToEventsAddedEvent)
                {
                    m_eventDataFactory.Added += new EventHandler<NamesChangedEventArgs<string>>(m_eventDataFactoryAdded);
                    m_connectedToEventsAddedEvent = true;
                }
            }
            remove
            {
                m_eventsAdded -= value;
                if (m_eventsAdded == null && m_connectedToEventsAddedEvent)
                {
                    m_eventDataFactory.Added -= new EventHandler<NamesChangedEventArgs<string>>(m_eventDataFactoryAdded);
                    m_connectedToEventsAddedEvent = false;
                }
            }
        }

        /// <summary>
        /// Attached and detached on the first and last subscriber, tracked by
        /// m_connectedToEventsRemovedEvent.
        /// </summary>
        event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, EventSet, IList<Event>>.Removed
        {
            add
            {
                m_eventsRemoved += value;
                if (!m_connectedToEventsRemovedEvent)
                {
                    m_eventDataFactory.Removed += new EventHandler<NamesChangedEventArgs<string>>(m_eventDataFactoryRemoved);
                    m_connectedToEventsRemovedEvent = true;
                }
            }
            remove
            {
                m_eventsRemoved -= value;
                if (m_eventsRemoved == null && m_connectedToEventsRemovedEvent)
                {
                    m_eventDataFactory.Removed -= new EventHandler<NamesChangedEventArgs<string>>(m_eventDataFactoryRemoved);
                    m_connectedToEventsRemovedEvent = false;
                }
            }
        }

        /// <summary>
        /// Attached and detached on the first and last subscriber, tracked by its own flag.
        /// </summary>
        event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, EventSet, IList<Event>>.IconsChanged
        {
            add
            {
                m_eventsIconsChanged += value;
                if (!m_connectedToEventsIconsChangedEvent)
                {
                    m_eventDataFactory.IconsChanged += new EventHandler<NamesChangedEventArgs<string>>(m_eventDataFactoryIconsChanged);
                    m_connectedToEventsIconsChangedEvent = true;
                }
            }
            remove
            {
                m_eventsIconsChanged -= value;
                if (m_eventsIconsChanged == null && m_connectedToEventsIconsChangedEvent)
                {
                    m_eventDataFactory.IconsChanged -= new EventHandler<NamesChangedEventArgs<string>>(m_eventDataFactoryIconsChanged);
                    m_connectedToEventsIconsChangedEvent = false;
                }
            }
        }

        /// <summary>
        /// Attached and detached on the first and last subscriber, tracked by its own flag.
        /// </summary>
        event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, EventSet, IList<Event>>.StatusChanged
        {
            add
            {
                m_eventsStatusChanged += value;
                if (!m_connectedToEventsStatusChangedEvent)
                {
                    m_eventDataFactory.StatusChanged += new EventHandler<NamesChangedEventArgs<string>>(m_eventDataFactoryStatusChanged);
                    m_connectedToEventsStatusChangedEvent = true;
                }
            }
            remove
            {
                m_eventsStatusChanged -= value;
                if (m_eventsStatusChanged == null && m_connectedToEventsStatusChangedEvent)
                {
                    m_eventDataFactory.StatusChanged -= new EventHandler<NamesChangedEventArgs<string>>(m_eventDataFactoryStatusChanged);
                    m_connectedToEventsStatusChangedEvent = false;
                }
            }
        }

        /// <summary>
        /// Attached and detached on the first and last subscriber, tracked by its own flag.
        /// </summary>
        event EventHandler IDataFactory<string, EventSet, IList<Event>>.Terminating
        {
            add
            {
                m_eventsTerminating += value;
                if (!m_connectedToEventsTerminatingEvent)
                {
                    m_eventDataFactory.Terminating += new EventHandler(m_eventDataFactoryTerminating);
                    m_connectedToEventsTerminatingEvent = true;
                }
            }
            remove
            {
                m_eventsTerminating -= value;
                if (m_eventsTerminating == null && m_connectedToEventsTerminatingEvent)
                {
                    m_eventDataFactory.Terminating -= new EventHandler(m_eventDataFactoryTerminating);
                    m_connectedToEventsTerminatingEvent = false;
                }
            }
        }
        #endregion

        #region IToolRequiringParentWindowHandle implementation

        /// <summary>
        /// Each dialog below uses this handle as its owner window when it is non-zero. With zero,
        /// the dialog is shown without an owner.
        /// </summary>
        public IntPtr ParentWindowHandle { get; set; }

        #endregion

        #region Menu Handlers

        /// <summary>
        /// Registers four command groups in a fixed order: the basic function editor; the script
        /// editor and Rebuild; libraries; and export with import. Each group and command is passed
        /// to the base class through its Proxy.
        /// </summary>
        void CreateMenus()
        {
            CommandGroup g1 = new CommandGroup();
            Command mi1 = new Command("Basic Function Editor...", new ExecuteCommandHandler(ShowBasicEditor));
            // Icon(Type, string) loads the icon from a resource in the assembly of the given type,
            // so the resource names must match what is embedded there.
            mi1.Icon = new Icon(GetType(), "script form.ico");
            g1.AddCommand(mi1.Proxy);
            AddCommandGroup(g1.Proxy);

            CommandGroup g2 = new CommandGroup();
            Command mi2 = new Command("Script Editor...", new ExecuteCommandHandler(ShowScriptEditor));
            mi2.Icon = new Icon(GetType(), "script C#.ico");
            g2.AddCommand(mi2.Proxy);
            Command mi3 = new Command("Rebuild", new ExecuteCommandHandler(Rebuild));
            g2.AddCommand(mi3.Proxy);
            AddCommandGroup(g2.Proxy);

            CommandGroup g3 = new CommandGroup();
            Command mi7 = new Command("Libraries...", new ExecuteCommandHandler(ShowLibraries));
            g3.AddCommand(mi7.Proxy);
            AddCommandGroup(g3.Proxy);

            CommandGroup g4 = new CommandGroup();
            m_exportCommand = new Command("Export...", new ExecuteCommandHandler(Export));
            g4.AddCommand(m_exportCommand.Proxy);
            // The starting Enabled state is taken from the manager here. Later changes come
            // through m_advancedMathManager_AdvancedMathChanged.
            m_exportCommand.Enabled = m_advancedMathManager.CanExport;
            Command mi6 = new Command("Import...", new ExecuteCommandHandler(Import));
            g4.AddCommand(mi6.Proxy);
            AddCommandGroup(g4.Proxy);
        }

        /// <summary>
        /// Opens the script editor modally and disposes it when it closes. Like every menu handler
        /// here, it returns true whatever the dialog outcome.
        /// </summary>
        private bool ShowScriptEditor()
        {
            using (AdvancedMathScriptEditorView form = new AdvancedMathScriptEditorView())
            {
                // WindowInteropHelper lets a Win32 handle be set as the owner of this window, so
                // the dialog is attached to the host window.
                var ih = new System.Windows.Interop.WindowInteropHelper(form);
                if (ParentWindowHandle != System.IntPtr.Zero)
                {
                    ih.Owner = ParentWindowHandle;
                }
                form.ShowDialog();
            }

            return true;
        }

        /// <summary>
        /// Reloads the manager under a wait cursor, then opens the script editor only if the reload
        /// left compiler errors, so they can be seen there.
        /// </summary>
        private bool Rebuild()
        {
            var cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            m_advancedMathManager.Reload();
            // The previous cursor is saved first and restored right after Reload.
            Cursor.Current = cursor;

            // The check runs after Reload, so it looks at the errors of this rebuild.
            if (m_advancedMathManager.CompilerErrors.Count > 0)
            {
                using (AdvancedMathScriptEditorView form = new AdvancedMathScriptEditorView())
                {
                    var ih = new System.Windows.Interop.WindowInteropHelper(form);
                    if (ParentWindowHandle != System.IntPtr.Zero)
                    {
                        ih.Owner = ParentWindowHandle;
                    }
                    form.ShowDialog();
                }
            }

            return true;
        }

        /// <summary>
        /// Opens the basic function editor modally with the same owner rule, then disposes it.
        /// </summary>
        private bool ShowBasicEditor()
        {
            using (BasicFunctionEditorView form = new BasicFunctionEditorView())
            {
                var ih = new System.Windows.Interop.WindowInteropHelper(form);
                if (ParentWindowHandle != System.IntPtr.Zero)
                {
                    ih.Owner = ParentWindowHandle;
                }
                form.ShowDialog();
            }

            return true;
        }

        /// <summary>
        /// Opens the library viewer modally with the same owner rule, then disposes it.
        /// </summary>
        private bool ShowLibraries()
        {
            using (LibraryViewerView form = new LibraryViewerView())
            {
                var ih = new System.Windows.Interop.WindowInteropHelper(form);
                if (ParentWindowHandle != System.IntPtr.Zero)
                {
                    ih.Owner = ParentWindowHandle;
                }
                form.ShowDialog();
            }
            return true;
        }

        /// <summary>
        /// Opens the export wizard modally. Unlike the editors, it is not wrapped in a using block.
        /// </summary>
        private bool Export()
        {
            var form = new ExportWizardView();
            var ih = new System.Windows.Interop.WindowInteropHelper(form);
            if (ParentWindowHandle != System.IntPtr.Zero)
            {
                ih.Owner = ParentWindowHandle;
            }
            form.ShowDialog();
            return true;
        }

        /// <summary>
        /// Opens the import wizard modally, in the same way as Export.
        /// </summary>
        private bool Import()
        {
            var form = new ImportWizardView();
            var ih = new System.Windows.Interop.WindowInteropHelper(form);
            if (ParentWindowHandle != System.IntPtr.Zero)
            {
                ih.Owner = ParentWindowHandle;
            }
            form.ShowDialog();
            return true;
        }

        #endregion

        #region AdvancedMath Event Handlers

        /// <summary>
        /// Keeps the Export command enabled only while the manager reports that it can export.
        /// </summary>
        private void m_advancedMathManager_AdvancedMathChanged(object sender, EventArgs e)
        {
            m_exportCommand.Enabled = m_advancedMathManager.CanExport;
        }

        /// <summary>
        /// Any change to the manager's properties is reported as a change of this tool's persisted
        /// state, using the shared args below.
        /// </summary>
        private void m_advancedMathManager_AdvancedMathPropertiesChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(m_persistedStateChangedEventArgs);
        }

        #endregion

        #region Channel Data Factory Events

        /// <summary>
        /// A name added to one channel factory can collide with the same name in the other, which
        /// hides it. Names that FindFactory can no longer place are reported as Removed, and the
        /// rest as Added. Example: A is held only by the channel factory and the output factory
        /// then adds A; FindFactory(A) becomes null, so Removed is raised for A and Added is not
        /// raised.
        /// </summary>
        void m_channelDataFactoryAdded(object sender, NamesChangedEventArgs<QuantifiedName> e)
        {
            var removed = e.Names.Where(n => FindFactory(n) == null).ToArray();
            if (removed.Any())
            {
                if (m_channelsRemoved != null) m_channelsRemoved(this, new NamesChangedEventArgs<QuantifiedName>(removed));
            }
            // Except also drops duplicate names, so each name is reported once.
            var added = e.Names.Except(removed).ToArray();
            if (added.Any())
            {
                if (m_channelsAdded != null) m_channelsAdded(this, new NamesChangedEventArgs<QuantifiedName>(added));
            }
        }

        /// <summary>
        /// Removing a name from one factory can make a hidden name visible again. Example: B is
        /// held by both factories and the channel factory removes B; B is now only in the output
        /// factory, FindFactory(B) is not null, and Added is raised for B. A name that is now in
        /// neither factory is raised as Removed.
        /// </summary>
        void m_channelDataFactoryRemoved(object sender, NamesChangedEventArgs<QuantifiedName> e)
        {
            var removed = e.Names.Where(n => FindFactory(n) == null).ToArray();
            if (removed.Any())
            {
                if (m_channelsRemoved != null) m_channelsRemoved(this, new NamesChangedEventArgs<QuantifiedName>(removed));
            }
            var added = e.Names.Except(removed).ToArray();
            if (added.Any())
            {
                if (m_channelsAdded != null) m_channelsAdded(this, new NamesChangedEventArgs<QuantifiedName>(added));
            }
        }

        /// <summary>
        /// Icon and status changes do not change which names exist, so the inner args are passed on
        /// as they are, with this object as the sender.
        /// </summary>
        void m_channelDataFactoryIconsChanged(object sender, NamesChangedEventArgs<QuantifiedName> e)
        {
            if (m_channelsIconsChanged != null) m_channelsIconsChanged(this, e);
        }

        void m_channelDataFactoryStatusChanged(object sender, NamesChangedEventArgs<QuantifiedName> e)
        {
            if (m_channelsStatusChanged != null) m_channelsStatusChanged(this, e);
        }

        /// <summary>
        /// Either inner channel factory terminating raises this once per inner event.
        /// </summary>
        void m_channelDataFactoryTerminating(object sender, EventArgs e)
        {
            if (m_channelsTerminating != null) m_channelsTerminating(this, e);
        }

        /// <summary>
        /// Private backing events that the explicit accessors add to and remove from. Each is null
        /// while it has no subscribers, which is what the remove accessors and the relay handlers
        /// test.
        /// </summary>
        event EventHandler<NamesChangedEventArgs<QuantifiedName>> m_channelsAdded;
        event EventHandler<NamesChangedEventArgs<QuantifiedName>> m_channelsRemoved;
        event EventHandler<NamesChangedEventArgs<QuantifiedName>> m_channelsIconsChanged;
        event EventHandler<NamesChangedEventArgs<QuantifiedName>> m_channelsStatusChanged;
        event EventHandler m_channelsTerminating;

        #endregion

        #region Metric Data Factory Events

        /// <summary>
        /// Metric names need no reclassification, so each metric handler relays the inner args
        /// unchanged, with this object as the sender.
        /// </summary>
        void m_metricDataFactoryAdded(object sender, NamesChangedEventArgs<QuantifiedName> e)
        {
            if (m_metricsAdded != null) m_metricsAdded(this, e);
        }

        void m_metricDataFactoryRemoved(object sender, NamesChangedEventArgs<QuantifiedName> e)
        {
            if (m_metricsRemoved != null) m_metricsRemoved(this, e);
        }

        void m_metricDataFactoryIconsChanged(object sender, NamesChangedEventArgs<QuantifiedName> e)
        {
            if (m_metricsIconsChanged != null) m_metricsIconsChanged(this, e);
        }

        void m_metricDataFactoryStatusChanged(object sender, NamesChangedEventArgs<QuantifiedName> e)
        {
            if (m_metricsStatusChanged != null) m_metricsStatusChanged(this, e);
        }

        void m_metricDataFactoryTerminating(object sender, EventArgs e)
        {
            if (m_metricsTerminating != null) m_metricsTerminating(this, e);
        }

        /// <summary>
        /// Private backing events for the metric interface. Each is null while it has no
        /// subscribers.
        /// </summary>
        event EventHandler<NamesChangedEventArgs<QuantifiedName>> m_metricsAdded;
        event EventHandler<NamesChangedEventArgs<QuantifiedName>> m_metricsRemoved;
        event EventHandler<NamesChangedEventArgs<QuantifiedName>> m_metricsIconsChanged;
        event EventHandler<NamesChangedEventArgs<QuantifiedName>> m_metricsStatusChanged;
        event EventHandler m_metricsTerminating;

        #endregion

        #region Event Data Factory Events

        /// <summary>
        /// Event-set handlers relay the inner args unchanged, in the same way as the metric
        /// handlers.
        /// </summary>
        void m_eventDataFactoryAdded(object sender, NamesChangedEventArgs<string> e)
        {
            if (m_eventsAdded != null) m_eventsAdded(this, e);
        }

        void m_eventDataFactoryRemoved(object sender, NamesChangedEventArgs<string> e)
        {
            if (m_eventsRemoved != null) m_eventsRemoved(this, e);
        }

        void m_eventDataFactoryIconsChanged(object sender, NamesChangedEventArgs<string> e)
        {
            if (m_eventsIconsChanged != null) m_eventsIconsChanged(this, e);
        }

        void m_eventDataFactoryStatusChanged(object sender, NamesChangedEventArgs<string> e)
        {
            if (m_eventsStatusChanged != null) m_eventsStatusChanged(this, e);
        }

        void m_eventDataFactoryTerminating(object sender, EventArgs e)
        {
            if (m_eventsTerminating != null) m_eventsTerminating(this, e);
        }

        /// <summary>
        /// Private backing events for the event-set interface. Each is null while it has no
        /// subscribers.
        /// </summary>
        event EventHandler<NamesChangedEventArgs<string>> m_eventsAdded;
        event EventHandler<NamesChangedEventArgs<string>> m_eventsRemoved;
        event EventHandler<NamesChangedEventArgs<string>> m_eventsIconsChanged;
        event EventHandler<NamesChangedEventArgs<string>> m_eventsStatusChanged;
        event EventHandler m_eventsTerminating;

        #endregion

        #region Property Change Descriptions

        /// <summary>
        /// Static, so one args object is shared by every instance and every persisted-state
        /// notification instead of being built on each change.
        /// </summary>
        private static PropertyChangedEventArgs m_persistedStateChangedEventArgs = new PropertyChangedEventArgs("persisted state");

        #endregion
    }
}
