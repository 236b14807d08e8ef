/*
 * Combines three data stores behind one object: channels keyed by QuantifiedName, event sets keyed
 * by string, and metrics keyed by QuantifiedName. It implements the data factory interface once
 * for each store, and every interface member is explicit and forwards to the matching
 * InternalDataFactory. Change events are re-raised with this object as sender, through private
 * delegate fields kept per event. The constructor builds the stores, then the virtual
 * InitialiseDataItems lets a subclass fill them through AddChannels, AddEvents and AddMetrics. All
 * three interfaces and the public Terminating event share one subscriber list, raised when a
 * hooked store terminates or when this object is disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using DordaVio.Toolbox.Tools;

namespace DordaVio.Toolbox {


  /// <summary>
  /// Each interface member is explicit, so callers must cast to the specific IDataFactory
  /// instantiation to reach Keys, GetData or the change events. The three instantiations would
  /// otherwise clash on member names such as Added and Contains.
  /// </summary>
  public class DataFactoryBase : IDataFactory<QuantifiedName, Channel, IDataBlocks>, ITool, INotifyPropertyChanged, IDisposable, IDataFactory<string, EventSet, IList<Event>>, IDataFactory<QuantifiedName, Metric, Scalar> {


    /// <summary>
    /// Backing list shared by the public Terminating event and by all three explicit interface
    /// Terminating events. A listener added through any of them is called for every termination
    /// source that is hooked.
    /// </summary>
    private event EventHandler m_terminating;


    /// <summary>
    /// The stores are created before InitialiseDataItems runs, so an override can call the Add
    /// methods straight away.
    /// </summary>
    public DataFactoryBase() {
      m_channelFactory    = new InternalDataFactory<QuantifiedName, Channel, IDataBlocks>();
      m_eventFactory      = new InternalDataFactory<string, EventSet, IList<Event>>();
      m_metricFactory     = new InternalDataFactory<QuantifiedName, Metric, Scalar>();
      // This is a virtual call from the constructor, so an override runs before the body of a
      // derived class's own constructor and cannot rely on state that body sets.
      InitialiseDataItems();
    }


    /// <summary>
    /// Runs the same teardown as Dispose when the object is collected without being disposed.
    /// </summary>
    ~DataFactoryBase() {
      Dispose(false);
    }


    /// <summary>
    /// The disposing flag is not consulted, so finalization and explicit disposal take identical
    /// steps, including raising Terminating to listeners.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      // Clearing the field directly bypasses the ADM setter, so ADMChanged is not raised during
      // teardown.
      m_adm = null;
      // The store forwarders are detached before the stores are disposed, so a store's own
      // termination is not forwarded here. Listeners are then notified by the single OnTerminating
      // call at the end of this method.
      m_channelFactory.Terminating -= new EventHandler(m_channelFactory_Terminating);
      m_eventFactory.Terminating -= new EventHandler(m_eventFactory_Terminating);
      m_metricFactory.Terminating -= new EventHandler(m_metricFactory_Terminating);
      m_channelFactory.Dispose();
      m_eventFactory.Dispose();
      m_metricFactory.Dispose();
      // Raised last, after the stores are disposed, so handlers see this object already torn down.
      OnTerminating(EventArgs.Empty);
    }

    public void Dispose() {
      this.Dispose(true);
      // Tells the runtime not to run the finalizer, which would otherwise repeat the teardown and
      // raise Terminating a second time.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// This class only stores the ADM and reports when it changes. The metric DataSelection setter
    /// reaches an ADM through the selection instead.
    /// </summary>
    public ADM ADM {
      get { return m_adm; }
      set {
        // Assigning a value that is not different under != leaves the field alone and raises no
        // event.
        if (m_adm != value) {
          m_adm = value;
          OnADMChanged(EventArgs.Empty);
        }
      }
    }

    public event EventHandler ADMChanged;

    /// <summary>
    /// The null check makes raising with no subscribers a no-op; the sender passed is this object.
    /// </summary>
    protected virtual void OnADMChanged(EventArgs args) {
      if (ADMChanged != null)
        ADMChanged(this, args);
    }

    public ReadOnlyCollection<ICommandGroup> Commands {
      get { return null; }
    }

    public ReadOnlyCollection<ICommandGroup> DataSelectionCommands {
      get { return null; }
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Lets subclasses raise PropertyChanged with this object as sender.
    /// </summary>
    protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e) {
      if (PropertyChanged != null)
        PropertyChanged(this, e);
    }

    /// <summary>
    /// Subscribing here only adds to the shared list and, unlike the interface Terminating events,
    /// hooks no store. A listener added only this way hears a store's termination only if an
    /// interface subscriber has hooked that store. It also hears the Terminating raised by Dispose.
    /// </summary>
    public event EventHandler Terminating {
      add { m_terminating += value; }
      remove { m_terminating -= value; }
    }

    /// <summary>
    /// Every termination path ends here: disposal of this object and the Terminating of each hooked
    /// store.
    /// </summary>
    protected virtual void OnTerminating(EventArgs e) {
      if (m_terminating != null)
        m_terminating(this, e);
    }

    
    /// <summary>
    /// Set through the ADM property and cleared by Dispose.
    /// </summary>
    private ADM                                             m_adm;

    /// <summary>
    /// Hook for subclasses to populate the three stores; the base implementation does nothing.
    /// </summary>
    protected virtual void InitialiseDataItems() {
    }

    /// <summary>
    /// Every channel member of this class forwards to this store.
    /// </summary>
    private InternalDataFactory<QuantifiedName, Channel, IDataBlocks>       m_channelFactory;

    /// <summary>
    /// Passes the list straight to the channel store's CreateItems. It can be called from
    /// InitialiseDataItems because the store already exists by then.
    /// </summary>
    protected void AddChannels(List<DataFactory<QuantifiedName, Channel, IDataBlocks>.KeyValuePair> items) {
      m_channelFactory.CreateItems(items);
    }

    #region IChannelFactory Members

    /// <summary>
    /// Outer subscribers for channel Added; while it is non-null, the inner forwarder is attached.
    /// </summary>
    private EventHandler<NamesChangedEventArgs<QuantifiedName>> m_channelAdded;

    event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Channel, IDataBlocks>.Added {
      add {
        // A single inner forwarder is kept, and it is hooked up only while someone listens
        // through this interface.
        m_channelFactory.Added -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelFactory_Added);
        // Removing before adding keeps a single forwarder on the inner event, because a new
        // delegate for the same method and target compares equal and is removed. Without the
        // removal, two outer listeners would attach the forwarder twice, and each listener would
        // be called twice per inner Added.
        m_channelFactory.Added += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelFactory_Added);
        m_channelAdded += value;
      }
      remove {
        m_channelAdded -= value;
        // The forwarder is detached only when the last outer listener leaves, so the store holds
        // no reference back to this object while nobody listens.
        if (m_channelAdded == null)
          m_channelFactory.Added -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelFactory_Added);
      }
    }

    /// <summary>
    /// Re-raises with this object as sender rather than the store, passing the inner event
    /// arguments unchanged.
    /// </summary>
    private void m_channelFactory_Added(object sender, NamesChangedEventArgs<QuantifiedName> e) {
      if (m_channelAdded != null)
        m_channelAdded(this, e);
    }

    /// <summary>
    /// Returns false instead of throwing when the channel store field is null.
    /// </summary>
    bool IDataFactory<QuantifiedName, Channel, IDataBlocks>.Contains(QuantifiedName key) {
      if (m_channelFactory == null)
        return false;
      else
        return m_channelFactory.Contains(key);
    }

    /// <summary>
    /// The selection is held by the channel store; unlike the metric version, setting it does
    /// nothing else here.
    /// </summary>
    DataSelection IDataFactory<QuantifiedName, Channel, IDataBlocks>.DataSelection {
      get { return m_channelFactory.DataSelection; }
      set { m_channelFactory.DataSelection = value; }
    }

    /// <summary>
    /// This and the remaining channel getters pass straight through, so their behaviour on unknown
    /// keys is whatever InternalDataFactory does.
    /// </summary>
    DataAvailability IDataFactory<QuantifiedName, Channel, IDataBlocks>.GetAvailability(QuantifiedName key) {
      return m_channelFactory.GetAvailability(key);
    }

    Channel IDataFactory<QuantifiedName, Channel, IDataBlocks>.GetData(QuantifiedName key) {
      return m_channelFactory.GetData(key);
    }

    Icon IDataFactory<QuantifiedName, Channel, IDataBlocks>.GetIcon(QuantifiedName key) {
      return m_channelFactory.GetIcon(key);
    }

    DataState IDataFactory<QuantifiedName, Channel, IDataBlocks>.GetState(QuantifiedName key) {
      return m_channelFactory.GetState(key);
    }

    /// <summary>
    /// Same attach-once, detach-on-last pattern as Added, applied to icon changes.
    /// </summary>
    private EventHandler<NamesChangedEventArgs<QuantifiedName>> m_channelIconsChanged;

    event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Channel, IDataBlocks>.IconsChanged {
      add {
        m_channelFactory.IconsChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelFactory_IconsChanged);
        m_channelFactory.IconsChanged += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelFactory_IconsChanged);
        m_channelIconsChanged += value;
      }
      remove {
        m_channelIconsChanged -= value;
        if (m_channelIconsChanged == null)
          m_channelFactory.IconsChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelFactory_IconsChanged);
      }
    }

    private void m_channelFactory_IconsChanged(object sender, NamesChangedEventArgs<QuantifiedName> e) {
      if (m_channelIconsChanged != null)
        m_channelIconsChanged(this, e);
    }

    ReadOnlyCollection<QuantifiedName> IDataFactory<QuantifiedName, Channel, IDataBlocks>.Keys {
      get { return m_channelFactory.Keys; }
    }

    private EventHandler<NamesChangedEventArgs<QuantifiedName>> m_channelRemoved;

    event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Channel, IDataBlocks>.Removed {
      add {
        m_channelFactory.Removed -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelFactory_Removed);
        m_channelFactory.Removed += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelFactory_Removed);
        m_channelRemoved += value;
      }
      remove {
        m_channelRemoved -= value;
        if (m_channelRemoved == null)
          m_channelFactory.Removed -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelFactory_Removed);
      }
    }

    private void m_channelFactory_Removed(object sender, NamesChangedEventArgs<QuantifiedName> e) {
      if (m_channelRemoved != null)
        m_channelRemoved(this, e);
    }

    /// <summary>
    /// Status changes are forwarded with the same attach-once, detach-on-last pattern.
    /// </summary>
    private EventHandler<NamesChangedEventArgs<QuantifiedName>> m_channelStatusChanged;

    event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Channel, IDataBlocks>.StatusChanged {
      add {
        m_channelFactory.StatusChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelFactory_StatusChanged);
        m_channelFactory.StatusChanged += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelFactory_StatusChanged);
        m_channelStatusChanged += value;
      }
      remove {
        m_channelStatusChanged -= value;
        if (m_channelStatusChanged == null)
          m_channelFactory.StatusChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_channelFactory_StatusChanged);
      }
    }

    private void m_channelFactory_StatusChanged(object sender, NamesChangedEventArgs<QuantifiedName> e) {
      if (m_channelStatusChanged != null)
        m_channelStatusChanged(this, e);
    }

    /// <summary>
    /// Adds to the shared list, not a channel-only one. This listener therefore also hears Dispose
    /// and terminations from the event and metric stores when those are hooked.
    /// </summary>
    event EventHandler IDataFactory<QuantifiedName, Channel, IDataBlocks>.Terminating {
      add {
        m_channelFactory.Terminating -= new EventHandler(m_channelFactory_Terminating);
        m_channelFactory.Terminating += new EventHandler(m_channelFactory_Terminating);
        this.m_terminating += value;
      }
      remove {
        this.m_terminating -= value;
        // Because the list is shared, the channel forwarder stays attached while any Terminating
        // listener remains through any route. For example, after the only listener added here is
        // removed, a listener added through the public event keeps it attached.
        if (this.m_terminating == null)
          m_channelFactory.Terminating -= new EventHandler(m_channelFactory_Terminating);
      }
    }

    /// <summary>
    /// Turns the channel store's termination into this object's Terminating, with this object as
    /// sender.
    /// </summary>
    private void m_channelFactory_Terminating(object sender, EventArgs e) {
      OnTerminating(e);
    }

    /// <summary>
    /// Same as AddChannels, but for event sets keyed by string.
    /// </summary>
    protected void AddEvents(List<DataFactory<string, EventSet, IList<Event>>.KeyValuePair> items) {
      m_eventFactory.CreateItems(items);
    }

    /// <summary>
    /// Event-set store; the members below mirror the channel ones, with string keys and EventSet
    /// data.
    /// </summary>
    InternalDataFactory<string, EventSet, IList<Event>> m_eventFactory;

    private EventHandler<NamesChangedEventArgs<string>> m_eventsAdded;

    event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, EventSet, IList<Event>>.Added {
      add {
        m_eventFactory.Added -= new EventHandler<NamesChangedEventArgs<string>>(m_eventFactory_Added);
        m_eventFactory.Added += new EventHandler<NamesChangedEventArgs<string>>(m_eventFactory_Added);
        m_eventsAdded += value;
      }
      remove {
        m_eventsAdded -= value;
        if (m_eventsAdded == null)
          m_eventFactory.Added -= new EventHandler<NamesChangedEventArgs<string>>(m_eventFactory_Added);
      }
    }

    private void m_eventFactory_Added(object sender, NamesChangedEventArgs<string> e) {
      if (m_eventsAdded != null)
        m_eventsAdded(this, e);
    }

    /// <summary>
    /// Null-safe in the same way as the channel Contains.
    /// </summary>
    bool IDataFactory<string, EventSet, IList<Event>>.Contains(string key) {
      if (m_eventFactory == null)
        return false;
      else
        return m_eventFactory.Contains(key);
    }

    DataSelection IDataFactory<string, EventSet, IList<Event>>.DataSelection {
      get { return m_eventFactory.DataSelection; }
      set { m_eventFactory.DataSelection = value; }
    }

    DataAvailability IDataFactory<string, EventSet, IList<Event>>.GetAvailability(string key) {
      return m_eventFactory.GetAvailability(key);
    }

    EventSet IDataFactory<string, EventSet, IList<Event>>.GetData(string key) {
      return m_eventFactory.GetData(key);
    }

    Icon IDataFactory<string, EventSet, IList<Event>>.GetIcon(string key) {
      return m_eventFactory.GetIcon(key);
    }

    DataState IDataFactory<string, EventSet, IList<Event>>.GetState(string key) {
      return m_eventFactory.GetState(key);
    }

    private EventHandler<NamesChangedEventArgs<string>> m_eventIconsChanged;

    event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, EventSet, IList<Event>>.IconsChanged {
      add {
        m_eventFactory.IconsChanged -= new EventHandler<NamesChangedEventArgs<string>>(m_eventFactory_IconsChanged);
        m_eventFactory.IconsChanged += new EventHandler<NamesChangedEventArgs<string>>(m_eventFactory_IconsChanged);
        m_eventIconsChanged += value;
      }
      remove {
        m_eventIconsChanged -= value;
        if (m_eventIconsChanged == null)
          m_eventFactory.IconsChanged -= new EventHandler<NamesChangedEventArgs<string>>(m_eventFactory_IconsChanged);
      }
    }

    private void m_eventFactory_IconsChanged(object sender, NamesChangedEventArgs<string> e) {
      if (m_eventIconsChanged != null)
        m_eventIconsChanged(this, e);
    }

    ReadOnlyCollection<string> IDataFactory<string, EventSet, IList<Event>>.Keys {
      get { return m_eventFactory.Keys; }
    }

    private EventHandler<NamesChangedEventArgs<string>> m_eventsRemoved;

    event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, EventSet, IList<Event>>.Removed {
      add {
        m_eventFactory.Removed -= new EventHandler<NamesChangedEventArgs<string>>(m_eventFactory_Removed);
        m_eventFactory.Removed += new EventHandler<NamesChangedEventArgs<string>>(m_eventFactory_Removed);
        m_eventsRemoved += value;
      }
      remove {
        m_eventsRemoved -= value;
        if (m_eventsRemoved == null)
          m_eventFactory.Removed -= new EventHandler<NamesChangedEventArgs<string>>(m_eventFactory_Removed);
      }
    }

    private void m_eventFactory_Removed(object sender, NamesChangedEventArgs<string> e) {
      if (m_eventsRemoved != null)
        m_eventsRemoved(this, e);
    }

    private EventHandler<NamesChangedEventArgs<string>> m_eventStatusChanged;

    event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, EventSet, IList<Event>>.StatusChanged {
      add {
        m_eventFactory.StatusChanged -= new EventHandler<NamesChangedEventArgs<string>>(m_eventFactory_StatusChanged);
        m_eventFactory.StatusChanged += new EventHandler<NamesChangedEventArgs<string>>(m_eventFactory_StatusChanged);
        m_eventStatusChanged += value;
      }
      remove {
        m_eventStatusChanged -= value;
        if (m_eventStatusChanged == null)
          m_eventFactory.StatusChanged -= new EventHandler<NamesChangedEventArgs<string>>(m_eventFactory_StatusChanged);
      }
    }

    private void m_eventFactory_StatusChanged(object sender, NamesChangedEventArgs<string> e) {
      if (m_eventStatusChanged != null)
        m_eventStatusChanged(this, e);
    }

    /// <summary>
    /// Shares its list with the channel and metric Terminating events; the inner forwarder stays
    /// attached while any listener remains on that list.
    /// </summary>
    event EventHandler IDataFactory<string, EventSet, IList<Event>>.Terminating {
      add {
        m_eventFactory.Terminating -= new EventHandler(m_eventFactory_Terminating);
        m_eventFactory.Terminating += new EventHandler(m_eventFactory_Terminating);
        m_terminating += value;
      }
      remove {
        m_terminating -= value;
        if (m_terminating == null)
          m_eventFactory.Terminating -= new EventHandler(m_eventFactory_Terminating);
      }
    }

    private void m_eventFactory_Terminating(object sender, EventArgs e) {
      OnTerminating(e);
    }

    #endregion

    #region IMetricFactory Members

    /// <summary>
    /// Metric store, the only one whose DataSelection setter does extra work.
    /// </summary>
    InternalDataFactory<QuantifiedName, Metric, Scalar> m_metricFactory;

    /// <summary>
    /// Same as AddChannels, but for metrics.
    /// </summary>
    protected void AddMetrics(List<DataFactory<QuantifiedName, Metric, Scalar>.KeyValuePair> items) {
      m_metricFactory.CreateItems(items);
    }

    private EventHandler<NamesChangedEventArgs<QuantifiedName>> m_metricAdded;

    event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Metric, Scalar>.Added {
      add {
        m_metricFactory.Added -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricFactory_Added);
        m_metricFactory.Added += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricFactory_Added);
        m_metricAdded += value;
      }
      remove {
        m_metricAdded -= value;
        if (m_metricAdded == null)
          m_metricFactory.Added -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricFactory_Added);
      }
    }

    private void m_metricFactory_Added(object sender, NamesChangedEventArgs<QuantifiedName> e) {
      if (m_metricAdded != null)
        m_metricAdded(this, e);
    }

    /// <summary>
    /// Null-safe in the same way as the other Contains implementations.
    /// </summary>
    bool IDataFactory<QuantifiedName, Metric, Scalar>.Contains(QuantifiedName key) {
      if (m_metricFactory == null)
        return false;
      else
        return m_metricFactory.Contains(key);
    }

    /// <summary>
    /// Besides storing the selection, setting it copies display settings from each metric into the
    /// ADM's metric property sets and hands the selection to each metric.
    /// </summary>
    DataSelection IDataFactory<QuantifiedName, Metric, Scalar>.DataSelection {
      get { return m_metricFactory.DataSelection; }
      set {
        // The store is updated first and then read back, so the later work depends on what the
        // store returns rather than on value itself.
        m_metricFactory.DataSelection = value;
        // A null selection stops here: metrics keep their previous selection and no properties are
        // written.
        if (m_metricFactory.DataSelection != null) {
          // Reached through the selection's ADM, not the ADM property of this class, so the two
          // can refer to different objects.
          DordaVio.DataAnalysis.MetricPropertyFactory properties = m_metricFactory.DataSelection.ADM.MetricProperties;
          // The three display names are looked up once, outside the loop, and used as property
          // names on every set.
          string decimalPlacesName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DecimalPlaces);
          string unitName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Unit);
          string unitStringName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.UnitString);
          // Iterates the store's current keys; metrics added after this setter runs are not
          // updated until the selection is set again.
          foreach (QuantifiedName key in m_metricFactory.Keys) {
            Metric m = m_metricFactory.GetData(key);
            // Keys for which GetData returns null are skipped, and no property set is touched for
            // them.
            if (m != null) {
              // The property set is found by the metric's own Name, not by the key used to fetch
              // the metric.
              PropertySet propertySet = ((PropertyFactory<QuantifiedName>)properties)[m.Name];
              propertySet.SetPropertyValue(decimalPlacesName, m.DecimalPlaces);
              propertySet.SetPropertyValue(unitName, m.Unit);
              propertySet.SetPropertyValue(unitStringName, m.UnitString);
              // Each metric receives value, the argument, only after its three properties are
              // written.
              m.DataSelection = value;
            }
          }
        }
      }
    }

    DataAvailability IDataFactory<QuantifiedName, Metric, Scalar>.GetAvailability(QuantifiedName key) {
      return m_metricFactory.GetAvailability(key);
    }

    Metric IDataFactory<QuantifiedName, Metric, Scalar>.GetData(QuantifiedName key) {
      return m_metricFactory.GetData(key);
    }

    Icon IDataFactory<QuantifiedName, Metric, Scalar>.GetIcon(QuantifiedName key) {
      return m_metricFactory.GetIcon(key);
    }

    DataState IDataFactory<QuantifiedName, Metric, Scalar>.GetState(QuantifiedName key) {
      return m_metricFactory.GetState(key);
    }

    private EventHandler<NamesChangedEventArgs<QuantifiedName>> m_metricIconsChanged;

    event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Metric, Scalar>.IconsChanged {
      add {
        m_metricFactory.IconsChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricFactory_IconsChanged);
        m_metricFactory.IconsChanged += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricFactory_IconsChanged);
        m_metricIconsChanged += value;
      }
      remove {
        m_metricIconsChanged -= value;
        if (m_metricIconsChanged == null)
          m_metricFactory.IconsChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricFactory_IconsChanged);
      }
    }

    private void m_metricFactory_IconsChanged(object sender, NamesChangedEventArgs<QuantifiedName> e) {
      if (m_metricIconsChanged != null)
        m_metricIconsChanged(this, e);
    }

    ReadOnlyCollection<QuantifiedName> IDataFactory<QuantifiedName, Metric, Scalar>.Keys {
      get { return m_metricFactory.Keys; }
    }

    private EventHandler<NamesChangedEventArgs<QuantifiedName>> m_metricRemoved;

    event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Metric, Scalar>.Removed {
      add {
        m_metricFactory.Removed -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricFactory_Removed);
        m_metricFactory.Removed += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricFactory_Removed);
        m_metricRemoved += value;
      }
      remove {
        m_metricRemoved -= value;
        if (m_metricRemoved == null)
          m_metricFactory.Removed -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricFactory_Removed);
      }
    }

    private void m_metricFactory_Removed(object sender, NamesChangedEventArgs<QuantifiedName> e) {
      if (m_metricRemoved != null)
        m_metricRemoved(this, e);
    }

    private EventHandler<NamesChangedEventArgs<QuantifiedName>> m_metricStatusChanged;

    event EventHandler<NamesChangedEventArgs<QuantifiedName>> IDataFactory<QuantifiedName, Metric, Scalar>.StatusChanged {
      add {
        m_metricFactory.StatusChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricFactory_StatusChanged);
        m_metricFactory.StatusChanged += new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricFactory_StatusChanged);
        m_metricStatusChanged += value;
      }
      remove {
        m_metricStatusChanged -= value;
        if (m_metricStatusChanged == null)
          m_metricFactory.StatusChanged -= new EventHandler<NamesChangedEventArgs<QuantifiedName>>(m_metricFactory_StatusChanged);
      }
    }

    private void m_metricFactory_StatusChanged(object sender, NamesChangedEventArgs<QuantifiedName> e) {
      if (m_metricStatusChanged != null)
        m_metricStatusChanged(this, e);
    }

    /// <summary>
    /// As with the other two Terminating events, subscribers join the shared list.
    /// </summary>
    event EventHandler IDataFactory<QuantifiedName, Metric, Scalar>.Terminating {
      add {
        m_metricFactory.Terminating -= new EventHandler(m_metricFactory_Terminating);
        m_metricFactory.Terminating += new EventHandler(m_metricFactory_Terminating);
        m_terminating += value;
      }
      remove {
        m_terminating -= value;
        // The metric forwarder is detached only when the shared list is empty, whichever route the
        // remaining listeners used.
        if (m_terminating == null)
          m_metricFactory.Terminating -= new EventHandler(m_metricFactory_Terminating);
      }
    }

    /// <summary>
    /// Turns the metric store's termination into this object's Terminating, with this object as
    /// sender.
    /// </summary>
    private void m_metricFactory_Terminating(object sender, EventArgs e) {
      OnTerminating(e);
    }

    #endregion


  }

}
