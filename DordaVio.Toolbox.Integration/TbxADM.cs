/*
 * Wraps a native COM ADM object in the managed ADM base class. Its settings are exposed as
 * properties that forward to the native interface inside PreventReentrancy scopes, and managed
 * wrappers for its sub-objects are cached on first use. Public construction on an STA thread
 * creates the COM object, attaches licensing, builds command groups from the object-node tree, and
 * restores or creates storage; the internal constructors wrap an existing native object instead.
 * Changes come back through the ITbxADMNotifications8 callbacks and an IAdviseSink hook. Colours,
 * caption format and favourites are mirrored both ways in observable collections, and a metric
 * property factory shared by every instance is persisted through ICustomStorage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Diagnostics.Contracts;
using System.Threading;

using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration
{
    using Enum = System.Enum;
    using Type = System.Type;

    /// <summary>
    /// An AcquisitionDataModel which allows runtime analysis of event logs.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "The ADM requires many dependency relationships as a result of its many properties")]
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Only instantiated when interop is required")]
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "COM interfaces are used to provide access to external services")]
    public class TbxADM : ADM,
        Native.ITbxADMNotifications8, Native.IAdviseSink,
        System.ComponentModel.INotifyPropertyChanged,
        ICustomStorage
    {
        #region Private Fields

        /// <summary>
        /// The native ADM interface that all forwarding calls go through. It is null when COM
        /// activation threw inside Initialise, and again after the unmanaged half of Dispose has
        /// released it, which is why most members test it before calling.
        /// </summary>
        Native.ITbxADM10    m_nativeADM;
        /// <summary>
        /// Connection cookie filled by NotificationHelper.SubscribeToObject when the first event
        /// subscriber arrives. It is handed back to UnsubscribeFromObject when the last subscriber
        /// leaves.
        /// </summary>
        Int32               m_notificationCookie;
        /// <summary>
        /// Cookie returned by OleDAdvise in Initialise; Dispose passes it to OleDUnadvise to end
        /// the data-change connection.
        /// </summary>
        UInt32              m_dataAdviseCookie;
        /// <summary>
        /// Number of active event subscribers, as reported through Subscribe and Unsubscribe. The
        /// native notification connection exists only while this count is above zero.
        /// </summary>
        Int32               m_subscriberCount;

        /// <summary>
        /// This and the other wrapper fields for native sub-objects are built lazily on the first
        /// read of their property, cached after that, and disposed and cleared in Dispose.
        /// </summary>
        TbxConstantFactory m_constantFactory;

        TbxChannelPropertyFactory m_channelPropertyFactory;

        TbxCommonChannels m_commonChannels;

        TbxEventPropertyFactory m_eventPropertyFactory;

        /// <summary>
        /// Static, so one metric property factory is shared by every TbxADM in the process. It is
        /// created or replaced through ICustomStorage, and it is disposed only when the instance
        /// count reaches zero.
        /// </summary>
        static MetricPropertyFactory s_metricPropertyFactory;

        /// <summary>
        /// Key of the single custom storage stream. The same string names the stream in
        /// CustomStorageStreamNames and looks it up in the init, load and save methods.
        /// </summary>
        const string s_metricPropertiesStreamName = "MetricPropertyFactory";
        
        TbxGroupFactory m_groupFactory;

        /// <summary>
        /// Read-side wrapper built by the CircuitMap getter from the native map data. The setter,
        /// CircuitMapDataChanged and Dispose clear it.
        /// </summary>
        CircuitMap m_map;

        /// <summary>
        /// Write-side wrapper around a CircuitMap passed to the setter; this object is what the
        /// native ADM is handed through put_CircuitMapData.
        /// </summary>
        TbxCircuitMapWrapper m_mapWrapper;

        TbxTasks m_tasks;

        TbxPriorities m_priorities;

        TbxQuantityToColorMapping m_quantityToColorMapping;

        TbxRealTimeSettings m_realTimeSettings;

        TbxLicensing m_licensing;

        /// <summary>
        /// True by default, so instances from the public constructors dispose themselves when the
        /// native ADM reports Terminating. The internal constructors set it from their caller or to
        /// false.
        /// </summary>
        Boolean m_selfDispose = true;

        /// <summary>
        /// Holds the stream given to the Stream constructor only until Initialise hands it to
        /// Storage, after which the field is cleared.
        /// </summary>
        System.IO.Stream m_initialState;

        /// <summary>
        /// Created by Initialise, where it may restore the initial state, and used by Save. The
        /// internal constructors leave it null.
        /// </summary>
        Storage m_storage;

        /// <summary>
        /// Tree of object nodes whose Commands and SubNodes are turned into command groups; its
        /// NodesChanged event triggers a full rebuild of those groups.
        /// </summary>
        TbxObjectNode m_objectNode;

        /// <summary>
        /// Set only after Initialise created the COM object itself. Dispose uses it to decide
        /// whether to call Terminate and AsyncDll.Release, so a native ADM wrapped by the internal
        /// constructors is never terminated here.
        /// </summary>
        Boolean m_createdADM;

        /// <summary>
        /// Guards Dispose against nested calls: it is true while either half of Dispose is running
        /// and reset to false when that half ends.
        /// </summary>
        Boolean m_disposing;

        /// <summary>
        /// Lazily created mirrors of native tables; each stays null until its property is first
        /// read, and only a created list is refreshed by notifications.
        /// </summary>
        ObservableCollection<Color> m_colors;
        ObservableCollection<CaptionFormatField> m_captionFormat;
        ObservableCollection<Favorite> m_favorites;

        /// <summary>
        /// Each flag is true while a sync between a collection and its native table is running.
        /// This stops the CollectionChanged handler from pushing native-side edits straight back,
        /// and stops a native refresh from running while a push is in progress.
        /// </summary>
        Boolean m_updatingColors;
        Boolean m_updatingCaptionFormat;
        Boolean m_updatingFavorites;
        /// <summary>
        /// Per-instance record of whether this TbxADM has hooked the shared metric factory's
        /// events, so they are neither hooked twice nor unhooked when never hooked.
        /// </summary>
        Boolean m_subscribedToMetricPropertyFactory;

        /// <summary>
        /// Incremented by every constructor and decremented by every call to Dispose(Boolean).
        /// Dispose disposes the shared metric factory when it reaches zero.
        /// </summary>
        static Int32 s_instanceCount;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the TbxADM class.
        /// </summary>
        /// <param name="stream">A stream containing an ADM state to be restored into the new instance.</param>
        public TbxADM(Stream stream)
        {
            // The state stream must be stored before Initialise runs, because Initialise reads the
            // field only once, when it builds Storage, and clears it afterwards.
            ++s_instanceCount;
            this.m_disposing = false;
            this.m_initialState = stream;
            // License checking is always on for instances built from a stream. Unlike the Boolean
            // constructor, this one does not install new channel property, event property and
            // group factories on the native ADM afterwards.
            this.Initialise(true);
        }

        /// <summary>
        /// Initializes a new instance of the TbxADM class.
        /// </summary>
        public TbxADM()
            : this(true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the TbxADM class.
        /// </summary>
        public TbxADM(Boolean enableLicenseChecking)
        {
            ++s_instanceCount;
            this.m_disposing = false;
            this.Initialise(enableLicenseChecking);
            // m_nativeADM is still null here if COM activation threw inside Initialise; in that
            // case no factories are installed.
            if (this.m_nativeADM is not null)
            {
                using (new PreventReentrancy())
                {
                    // Each new managed factory hands its native interface to the ADM, and the
                    // using block disposes the managed wrapper straight after the put call, so
                    // this instance keeps no reference to it. Later reads of ChannelProperties,
                    // EventProperties and Groups build new wrappers from what the native ADM
                    // returns.
                    using (TbxChannelPropertyFactory channelProperties = new TbxChannelPropertyFactory())
                    {
                        this.m_nativeADM.put_ChannelPropertyFactory(channelProperties.NativeChannelPropertyFactory);
                    }
                    using (TbxEventPropertyFactory eventProperties = new TbxEventPropertyFactory())
                    {
                        this.m_nativeADM.put_EventPropertyFactory(eventProperties.NativeEventPropertyFactory);
                    }
                    using (TbxGroupFactory groups = new TbxGroupFactory())
                    {
                        this.m_nativeADM.put_GroupFactory(groups.NativeGroupFactory);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the native ADM's licensing interface and forwards each licensing change to this
        /// ADM's own notifications. It must run after m_nativeADM is assigned, because it casts
        /// that field to ITbxLicensing2; a COM object without that interface makes the hard cast
        /// throw InvalidCastException.
        /// </summary>
        void InitialiseLicensing(Boolean enableLicenseChecking)
        {
            using(new PreventReentrancy())
            {
                this.m_licensing = new TbxLicensing((Native.ITbxLicensing2)m_nativeADM);
            }
            // Only the Boolean public constructor can pass false here; every other construction
            // path passes true.
            if(!enableLicenseChecking)
            {
                this.m_licensing.DisableLicenseChecking();
            }
            // These six handlers are removed one for one in Dispose before the licensing object is
            // disposed.
            this.m_licensing.LicensedFeaturesChanged += new EventHandler(m_licensing_LicensedFeaturesChanged);
            this.m_licensing.ProductNameChanged += new EventHandler(m_licensing_ProductNameChanged);
            this.m_licensing.ProductKeyChanged += new EventHandler(m_licensing_ProductKeyChanged);
            this.m_licensing.RealtimeChanged += new EventHandler(m_licensing_RealtimeChanged);
            this.m_licensing.StateChanged += new EventHandler(m_licensing_StateChanged);
            this.m_licensing.StatusMessageChanged += new EventHandler(m_licensing_StatusMessageChanged);
        }

        /// <summary>
        /// common initialisation for all constructors
        /// </summary>
        void Initialise(Boolean enableLicenseChecking)
        {
            // Creates the COM object and attaches its parts in a fixed order: licensing, then the
            // object node and its commands, then storage, then the data advise. A COMException
            // raised during these steps is caught, so construction continues with whatever had
            // been assigned before it, and m_createdADM stays false.
            try
            {
                // The COM objects created here need a single-threaded apartment. Because
                // InvalidOperationException is not a COMException, it escapes the catch below and
                // fails the constructor before anything is created or reference-counted.
                if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
                {
                    throw new System.InvalidOperationException("ADM must be created on a STA thread");
                }

                // These are balanced in Dispose: UnwrapFilter runs on every managed dispose, while
                // AsyncDll.Release runs only when m_createdADM is set.
                OleMessageFilter.WrapExistingFilter();
                AsyncDll.AddRef();

                // Reads the class id from the GuidAttribute declared on Native.ADMClass and
                // resolves the registered COM type for it. If the attribute were absent, the [0]
                // index would throw.
                Type ADMProgType = Type.GetTypeFromCLSID(new Guid(((GuidAttribute)typeof(Native.ADMClass).GetCustomAttributes(typeof(GuidAttribute), false)[0]).Value));

                using (new PreventReentrancy())
                {
                    // Activating a class that is unregistered or fails to start raises
                    // COMException, which the catch at the end of this method handles.
                    Object comobj = Activator.CreateInstance(ADMProgType);
                    // The hard cast requires the newest ADM interface. The older interface views
                    // used elsewhere, such as ITbxADM9, ITbxLicensing2 and IOleDataObject, are all
                    // taken from this same object.
                    this.m_nativeADM = (Native.ITbxADM10)comobj;

                    this.InitialiseLicensing(enableLicenseChecking);

                    // The object node must exist before UpdateCommands, which reads the command
                    // groups from its Commands and SubNodes.
                    this.m_objectNode = new TbxObjectNode((Native.ITbxADM9)this.m_nativeADM);
                    this.m_objectNode.NodesChanged += new EventHandler(m_objectNode_NodesChanged);
                    
                    // Fills the base class's command groups for the first time; RefreshCommands
                    // later empties and repeats this.
                    this.UpdateCommands();

                    // Only the Stream constructor sets m_initialState, so the other public
                    // constructors take the branch that builds Storage without an initial state.
                    if (this.m_initialState is not null)
                    {
                        this.m_storage = new Storage(this.m_nativeADM, this.m_initialState);
                        // Clearing the field drops this instance's reference to the caller's
                        // stream once Storage has received it.
                        this.m_initialState = null;
                    }
                    else
                    {
                        this.m_storage = new Storage(this.m_nativeADM);
                    }

                    {
                        // The advise is optional: a native object without IOleDataObject simply
                        // gets no data-change hook, and Dispose makes the same test before
                        // unadvising.
                        Native.IOleDataObject dataObject = this.m_nativeADM as Native.IOleDataObject;

                        if (dataObject is not null)
                        {
                            // Requests text-format content notifications with TYMED_NULL and
                            // ADVF_NODATA, so OnDataChange arrives as a bare signal with no data
                            // medium. Under the OLE FORMATETC rules, an lindex of -1 means all of
                            // the content.
                            Native.FORMATETC fmt;
                            fmt.cfFormat = Native.HResults.CF_TEXT;
                            fmt.ptd = IntPtr.Zero;
                            fmt.dwAspect = (uint)DVASPECT.DVASPECT_CONTENT;
                            fmt.lindex = -1;
                            fmt.tymed = (uint)TYMED.TYMED_NULL;
                            // Registers this object as the IAdviseSink and stores the connection
                            // cookie that Dispose later passes to OleDUnadvise.
                            dataObject.OleDAdvise(ref fmt, (uint)ADVF.ADVF_NODATA, this, ref this.m_dataAdviseCookie);
                        }
                    }
                }

                // Reached only when every step above completed without a COMException.
                this.m_createdADM = true;
            }
            catch (System.Runtime.InteropServices.COMException e)   //Raised by CoCreateInstance of type
            {
                Int32 nativeResult = e.ErrorCode;
            }

            // Registration happens even when COM creation failed and was caught; the managed half
            // of Dispose unregisters.
            TbxADMSharedState.State.Register(this);
        }


        void UpdateCommands()
        {
            // Walks the commands in order, closing the current group and opening a new one
            // whenever a command's category differs from the previous command's. Adjacent equal
            // categories share a group, but equal categories separated by another category are not
            // merged: categories 1, 1, 2, 1 give three groups, [1, 1], [2] and [1].
            Int32 lastCategory = Int32.MinValue;
            CommandGroup group = null;

            foreach (TbxObjectNodeCommand toolboxCommand in this.m_objectNode.Commands)
            {
                if (toolboxCommand.Category != lastCategory)
                {
                    if (group is not null)
                    {
                        base.AddCommandGroup(group.Proxy);
                    }

                    lastCategory = toolboxCommand.Category;
                    group = new CommandGroup();
                }

                // The command runs the node command's own Execute method; icon and description are
                // copied once, so later changes on the node appear only after RefreshCommands.
                Command cmd = new Command(toolboxCommand.Name, new ExecuteCommandHandler(toolboxCommand.Execute));
                cmd.Icon = toolboxCommand.Icon;
                cmd.Description = toolboxCommand.Description;

                TbxObjectNodeCommand.CommandState state = toolboxCommand.State;
                // State is a flag set. Checked is true when its Checked bit is set, and Enabled is
                // true unless its Disabled bit is set, so a state with neither bit gives an
                // unchecked, enabled command.
                cmd.Checked = (state & TbxObjectNodeCommand.CommandState.Checked) == TbxObjectNodeCommand.CommandState.Checked;
                cmd.Enabled = !((state & TbxObjectNodeCommand.CommandState.Disabled) == TbxObjectNodeCommand.CommandState.Disabled);

                group.AddCommand(cmd.Proxy);
            }

            // Adds the last open group, which the loop only adds when a later category starts;
            // group is null when the node had no commands.
            if (group is not null)
            {
                base.AddCommandGroup(group.Proxy);
            }

            // All sub-nodes go into one extra top-level group, each as its own SubCommands entry,
            // built recursively.
            if (this.m_objectNode.SubNodes.Count > 0)
            {
                CommandGroup subGroup = new CommandGroup();
                foreach (TbxObjectNode node in this.m_objectNode.SubNodes)
                {
                    PopulateSubCommands(subGroup, node);
                }
                base.AddCommandGroup(subGroup.Proxy);
            }
        }

        /// <summary>
        /// Builds one SubCommands entry named after the node, groups its commands by adjacent
        /// category exactly as UpdateCommands does, and adds the entry to the given group. The
        /// node's own sub-nodes become a further group inside the entry, so the menu nesting
        /// follows the node tree to its full depth.
        /// </summary>
        static void PopulateSubCommands(CommandGroup subGroup, TbxObjectNode node)
        {
            SubCommands subCommands = new SubCommands(node.Name);

            Int32 lastCategory = Int32.MinValue;
            CommandGroup group = null;

            foreach (TbxObjectNodeCommand toolboxCommand in node.Commands)
            {
                if (toolboxCommand.Category != lastCategory)
                {
                    if (group is not null)
                    {
                        subCommands.AddGroup(group.Proxy);
                    }

                    lastCategory = toolboxCommand.Category;
                    group = new CommandGroup();
                }

                Command cmd = new Command(toolboxCommand.Name, new ExecuteCommandHandler(toolboxCommand.Execute));
                cmd.Icon = toolboxCommand.Icon;
                cmd.Description = toolboxCommand.Description;

                TbxObjectNodeCommand.CommandState state = toolboxCommand.State;
                cmd.Checked = (state & TbxObjectNodeCommand.CommandState.Checked) == TbxObjectNodeCommand.CommandState.Checked;
                cmd.Enabled = !((state & TbxObjectNodeCommand.CommandState.Disabled) == TbxObjectNodeCommand.CommandState.Disabled);

                group.AddCommand(cmd.Proxy);
            }

            if (group is not null)
            {
                subCommands.AddGroup(group.Proxy);
            }

            if (node.SubNodes.Count > 0)
            {
                CommandGroup subGroup2 = new CommandGroup();
                foreach (TbxObjectNode node2 in node.SubNodes)
                {
                    PopulateSubCommands(subGroup2, node2);
                }
                subCommands.AddGroup(subGroup2.Proxy);
            }

            subGroup.AddSubCommands(subCommands.Proxy);
        }

        /// <summary>
        /// The object-node tree changed, so the whole command set is rebuilt from it.
        /// </summary>
        void m_objectNode_NodesChanged(Object sender, EventArgs e)
        {
            this.RefreshCommands();
        }

        /// <summary>
        /// Creates the factory from the named assembly in the current domain only when none exists
        /// yet, so every TbxADM shares the first one built. The listed load failures are swallowed
        /// and leave the field null. A created object that is not a MetricPropertyFactory also
        /// leaves it null, because the as-cast yields null, and MetricProperties then returns null.
        /// </summary>
        void CreateMetricPropertyFactory()
        {
            if (s_metricPropertyFactory is null)
            {
                try
                {
                    // DordaVio.Toolbox.dll
                    s_metricPropertyFactory = System.AppDomain.CurrentDomain.CreateInstanceAndUnwrap("DordaVio.Toolbox", "DordaVio.Toolbox.MetricPropertyFactory") as MetricPropertyFactory;
                }
                catch (System.BadImageFormatException)
                {
                }
                catch (System.IO.FileLoadException)
                {
                }
                catch (System.IO.FileNotFoundException)
                {
                }
                catch (System.MethodAccessException)
                {
                }
                catch (System.MissingMethodException)
                {
                }
                catch (System.TypeLoadException)
                {
                }
            }

            // Runs even when the factory already existed, so each TbxADM that reaches this point
            // hooks the shared factory's events for itself.
            SubscribeMetricPropertyFactory();
        }

        void SubscribeMetricPropertyFactory()
        {
            // Does nothing without a factory, or when this instance has already subscribed, so
            // repeated calls are harmless.
            if(null != s_metricPropertyFactory && !m_subscribedToMetricPropertyFactory)
            {
                s_metricPropertyFactory.Changed += new System.EventHandler<PropertyFactoryItemChangedEventArgs<QuantifiedName>>(s_metricPropertyFactory_Changed);
                // PropertyChanged is optional on the factory and is hooked only when the factory
                // implements INotifyPropertyChanged.
                System.ComponentModel.INotifyPropertyChanged npc = s_metricPropertyFactory as System.ComponentModel.INotifyPropertyChanged;
                if(null != npc)
                {
                    npc.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(m_metricPropertyFactory_PropertyChanged);
                }
                m_subscribedToMetricPropertyFactory = true;
            }
        }

        /// <summary>
        /// Removes the handlers SubscribeMetricPropertyFactory added. A new delegate for the same
        /// target and method compares equal to the one added, so the removal matches it.
        /// </summary>
        void UnsubscribeMetricPropertyFactory()
        {
            if(m_subscribedToMetricPropertyFactory)
            {
                s_metricPropertyFactory.Changed -= new System.EventHandler<PropertyFactoryItemChangedEventArgs<QuantifiedName>>(s_metricPropertyFactory_Changed);
                System.ComponentModel.INotifyPropertyChanged npc = s_metricPropertyFactory as System.ComponentModel.INotifyPropertyChanged;
                if(null != npc)
                {
                    npc.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(m_metricPropertyFactory_PropertyChanged);
                }
                m_subscribedToMetricPropertyFactory = false;
            }
        }

        /// <summary>
        /// A change to an item in the factory alters persisted state outside the ADM interface, so
        /// it is reported as a custom storage change.
        /// </summary>
        void s_metricPropertyFactory_Changed(object sender, PropertyFactoryItemChangedEventArgs<QuantifiedName> e)
        {
            this.OnCustomStorageChanged();
        }

        /// <summary>
        /// Factory property changes are re-raised on this ADM with the same event arguments, so
        /// listeners see the factory's own property name.
        /// </summary>
        void m_metricPropertyFactory_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged(e);
        }

        /// <summary>
        /// Saves an ADM state to a Stream.  To reinstantiate the state, or a derivative, 
        /// construct an ADM or a derivative with the Stream.
        /// </summary>
        /// <param name="stream">A readable and seekable Stream to write the state to.</param>
        /// <returns>true on success, false on failure</returns>
        public Boolean Save(Stream stream)
        {
            // Delegates to the Storage built in Initialise over the native ADM.
            return this.m_storage.Save(stream);
        }


        /// <summary>
        /// Initializes a new instance of the TbxADM class wrapping an existing ITbxADM COM interface 
        /// </summary>
        /// <param name="nativeADM">The instance of an underlying ITbxADM COM interface</param>
        internal TbxADM(Native.ITbxADM nativeADM)
        {
            // Wraps a native ADM created elsewhere. Initialise is not run, so no COM object,
            // command groups, Storage or data advise are set up. m_createdADM stays false, which
            // keeps Dispose from terminating the native object or releasing AsyncDll.
            ++s_instanceCount;
            using (new PreventReentrancy())
            {
                this.m_nativeADM = (Native.ITbxADM10)nativeADM;
            }
            InitialiseLicensing(true);
            // An instance built this way does not dispose itself when the native ADM reports
            // Terminating.
            m_selfDispose = false;
            TbxADMSharedState.State.Register(this);
        }

        /// <summary>
        /// Same as the constructor above, except that the caller chooses self-disposal and the
        /// instance is not registered with TbxADMSharedState.
        /// </summary>
        internal TbxADM(Native.ITbxADM nativeADM, Boolean selfDispose)
        {
            ++s_instanceCount;
            using (new PreventReentrancy())
            {
                this.m_nativeADM = (Native.ITbxADM10)nativeADM;
            }
            InitialiseLicensing(true);
            m_selfDispose = selfDispose;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the native COM resources associated with this ITbxADM
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            // Dispose runs in two halves. The first, which disposes managed wrappers and removes
            // subscriptions, runs only when disposing is true. The second releases the native
            // references and also runs from the finalizer.
            base.Dispose(disposing);

            // Decremented on every call, including from the finalizer, before the shared-factory
            // test below reads it.
            --s_instanceCount;

            // A nested call made while this block runs finds m_disposing set and skips both
            // halves; the flag is set for the block and cleared at its end.
            if (disposing && !m_disposing)
            {
                m_disposing = true;
                TbxADMSharedState.State.UnRegister(this);                                                
                // Only an ADM created by Initialise is told to terminate; a wrapped ADM is left to
                // whoever created it.
                if (this.m_createdADM && this.m_nativeADM is not null)
                {
                    this.m_nativeADM.Terminate();
                }

                OleMessageFilter.UnwrapFilter();

                if (this.m_constantFactory is not null)
                {
                    this.m_constantFactory.Dispose();
                    this.m_constantFactory = null;
                }

                if (this.m_channelPropertyFactory is not null)
                {
                    this.m_channelPropertyFactory.Dispose();
                    this.m_channelPropertyFactory = null;
                }

                if (this.m_eventPropertyFactory is not null)
                {
                    this.m_eventPropertyFactory.Dispose();
                    this.m_eventPropertyFactory = null;
                }

                // Every instance unhooks from the shared factory, but only when the count reaches
                // zero is the factory disposed and the static field cleared. Instances created
                // later then get a new factory through InitCustomStorage or LoadCustomStorage.
                if (s_metricPropertyFactory is not null)
                {
                    UnsubscribeMetricPropertyFactory();

                    if (s_instanceCount == 0)
                    {
                        s_metricPropertyFactory.Dispose();
                        s_metricPropertyFactory = null;
                    }
                }

                if (this.m_groupFactory is not null)
                {
                    this.m_groupFactory.Dispose();
                    this.m_groupFactory = null;
                }

                if (this.m_map is not null)
                {
                    this.m_map.Dispose();
                    this.m_map = null;
                }
                // The native ADM is told to drop the map data it was given before that wrapper is
                // disposed, so the native side is not left holding a disposed wrapper.
                if (this.m_mapWrapper is not null)
                {
                    if (this.m_nativeADM is not null)
                    {
                        using (new PreventReentrancy())
                        {
                            this.m_nativeADM.put_CircuitMapData(null);
                        }
                    }
                    this.m_mapWrapper.Dispose();
                    this.m_mapWrapper = null;
                }

                if (this.m_tasks is not null)
                {
                    this.m_tasks.Dispose();
                    this.m_tasks = null;
                }

                if (this.m_priorities is not null)
                {
                    this.m_priorities.Dispose();
                    this.m_priorities = null;
                }

                if (this.m_commonChannels is not null)
                {
                    this.m_commonChannels.Dispose();
                    this.m_commonChannels = null;
                }

                // The handlers are removed before disposal so the licensing object keeps no
                // delegates pointing back at this instance.
                if (this.m_licensing is not null)
                {
                    this.m_licensing.LicensedFeaturesChanged -= new EventHandler(m_licensing_LicensedFeaturesChanged);
                    this.m_licensing.ProductNameChanged -= new EventHandler(m_licensing_ProductNameChanged);
                    this.m_licensing.ProductKeyChanged -= new EventHandler(m_licensing_ProductKeyChanged);
                    this.m_licensing.RealtimeChanged -= new EventHandler(m_licensing_RealtimeChanged);
                    this.m_licensing.StateChanged -= new EventHandler(m_licensing_StateChanged);
                    this.m_licensing.StatusMessageChanged -= new EventHandler(m_licensing_StatusMessageChanged);
                    this.m_licensing.Dispose();
                    this.m_licensing = null;
                }

                if (this.m_quantityToColorMapping is not null)
                {
                    this.m_quantityToColorMapping.Dispose();
                    this.m_quantityToColorMapping = null;
                }

                if (this.m_realTimeSettings is not null)
                {
                    this.m_realTimeSettings.Dispose();
                    this.m_realTimeSettings = null;
                }

                if (this.m_objectNode is not null)
                {
                    this.m_objectNode.Dispose();
                    this.m_objectNode = null;
                }

                m_disposing = false;
            }

            // Skipped while the managed half is running. When reached from the finalizer, this
            // half is all that runs: it ends the data advise, releases the COM wrapper and
            // releases AsyncDll.
            if (!m_disposing)
            {
                m_disposing = true;
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        Native.IOleDataObject dataObject = this.m_nativeADM as Native.IOleDataObject;
                        if (dataObject is not null)
                        {
                            // Ends the data-change connection that Initialise opened, using its
                            // stored cookie.
                            dataObject.OleDUnadvise(this.m_dataAdviseCookie);
                        }

                        // ReleaseComObject applies only to runtime-callable wrappers, so a managed
                        // implementation of the interface is left alone. The field is cleared
                        // either way, so later property reads see no native ADM and fall back to
                        // their defaults.
                        if (Marshal.IsComObject(this.m_nativeADM))
                        {
                            Marshal.ReleaseComObject(this.m_nativeADM);
                        }
                        this.m_nativeADM = null;
                    }
                }

                // Pairs with AsyncDll.AddRef in Initialise and runs only when m_createdADM is set.
                if (this.m_createdADM)
                {
                    AsyncDll.Release();
                }
                m_disposing = false;
            }
        }

        /// <summary>
        /// Finalizes an instance of ToolboxADM.
        /// </summary>
        ~TbxADM()
        {
            // Passing false limits the finalizer to the native-release half of Dispose.
            this.Dispose(false);
        }

        #endregion

        #region IDataObject Members

        /// <summary>
        /// Gets a value indicating whether the native ADM has unsaved changes
        /// </summary>
        public Boolean IsDirty
        {
            get 
            {
                // Without IPersistStorage, or with no native ADM, the result is false, meaning no
                // unsaved changes.
                Boolean bIsDirty = false;

                using (new PreventReentrancy())
                {
                    Native.IPersistStorage persistStorage = this.m_nativeADM as Native.IPersistStorage;
                    if (persistStorage is not null)
                    {
                        // IPersistStorage.IsDirty returns S_OK when the object changed since it
                        // was last saved and S_FALSE otherwise, so only S_OK counts as dirty.
                        bIsDirty = persistStorage.IsDirty() == Native.HResults.S_OK;
                    }
                }

                return bIsDirty;
            }
        }

        /// <summary>
        /// Gets the state of the license checking subsystem
        /// </summary>
        public override DordaVio.DataAnalysis.LicensingState LicensingState 
        {
            get
            {
                // Each licensing getter returns a fixed fallback (the default state, null or
                // false) once Dispose has cleared m_licensing, rather than reaching the disposed
                // object.
                LicensingState state = default(LicensingState);
                if (null != this.m_licensing)
                {
                    state = m_licensing.State;
                }
                return state;
            }
        }

        /// <summary>
        /// Gets the collection of license features supported by this product
        /// </summary>
        public override IEnumerable<LicensedFeature> LicensedFeatures
        {
            get 
            { 
                IEnumerable<LicensedFeature> features = null;
                if(null != m_licensing)
                {
                    features = m_licensing.LicensedFeatures;
                }
                return features;
            }
        }

        /// <summary>
        /// Gets the name of this product
        /// </summary>
        public override string ProductName
        {
            get 
            {
                string productName = null;
                if (null != this.m_licensing)
                {
                    productName = this.m_licensing.ProductName;
                }
                return productName;
            }
        }

        /// <summary>
        /// Gets the generated product key of this product instance
        /// </summary>
        public override string ProductKey
        {
            get
            {
                string productKey = null;
                if (null != this.m_licensing)
                {
                    productKey = this.m_licensing.ProductKey;
                }
                return productKey;
            }
        }

        /// <summary>
        /// Gets a message describing the Status of the license checking subsystem
        /// </summary>
        public override string StatusMessage
        {
            get 
            {
                string statusMessage = null;
                if (null != this.m_licensing)
                {
                    statusMessage = this.m_licensing.StatusMessage;
                }
                return statusMessage;
            }
        }


        /// <summary>
        /// Gets whether live data is licensed for this instance of this product
        /// </summary>
        public override Boolean IsRealTimeDataLicensed 
        { 
            get
            {
                Boolean realtimeLicensed = false;
                if (null != this.m_licensing)
                {
                    realtimeLicensed = this.m_licensing.Realtime;
                }
                return realtimeLicensed;
            }
        }

        /// <summary>
        /// Each licensing event is re-raised through the matching ADM notification with empty
        /// arguments, dropping the original sender.
        /// </summary>
        void m_licensing_LicensedFeaturesChanged(object sender, EventArgs e)
        {
            this.OnLicensedFeaturesChanged(System.EventArgs.Empty);
        }

        void m_licensing_ProductKeyChanged(object sender, EventArgs e)
        {
            this.OnProductKeyChanged(System.EventArgs.Empty);
        }

        void m_licensing_ProductNameChanged(object sender, EventArgs e)
        {
            this.OnProductNameChanged(System.EventArgs.Empty);
        }

        void m_licensing_RealtimeChanged(object sender, EventArgs e)
        {
            this.OnIsRealTimeDataLicensedChanged(System.EventArgs.Empty);
        }

        void m_licensing_StateChanged(object sender, EventArgs e)
        {
            this.OnLicensingStateChanged(System.EventArgs.Empty);
        }

        void m_licensing_StatusMessageChanged(object sender, EventArgs e)
        {
            this.OnStatusMessageChanged(System.EventArgs.Empty);
        }


        #endregion

        #region ADM Data Object Members

        /// <summary>
        /// Gets an object for control of the processing tasks for this ADM
        /// </summary>
        public override Tasks Tasks 
        { 
            get
            {
                // Built on the first read that finds a native ADM returning S_OK, then cached
                // until Dispose. Any other result leaves the property null, and the next read
                // tries again.
                if (this.m_tasks is null && this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        Native.ITbxTasks nativeTasks = null;
                        if (this.m_nativeADM.get_Tasks(out nativeTasks) == Native.HResults.S_OK)
                        {
                            this.m_tasks = new TbxTasks(nativeTasks);
                        }
                    }
                }
                return this.m_tasks;
            }
        }

        /// <summary>
        /// Gets event priority information
        /// </summary>
        public override Priorities Priorities
        {
            get
            {
                // Same lazy, HRESULT-checked pattern as Tasks.
                if (this.m_priorities is null && this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        Native.ITbxPriorities nativePriorities = null;
                        if (this.m_nativeADM.get_Priorities(out nativePriorities) == Native.HResults.S_OK)
                        {
                            this.m_priorities = new TbxPriorities(nativePriorities);
                        }
                    }
                }
                return this.m_priorities;
            }
        }

        /// <summary>
        /// Gets or sets data for your ADM to use as a circuit map
        /// </summary>
        public override CircuitMap CircuitMap
        {
            get
            {
                //Returning an instance of TbxCircuitMap that wraps this.m_nativeADM.CircuitMapData in the setter
                if(this.m_map is null && this.m_nativeADM is not null)
                {
                    using(new PreventReentrancy())
                    {
                        Native.ITbxCircuitMapData nativeMapData = null;
                        if(this.m_nativeADM.get_CircuitMapData(out nativeMapData) == Native.HResults.S_OK)
                        {
                            // Only native map data that also implements ITbxCircuitMapData4 is
                            // wrapped; older map data leaves the property null.
                            if(nativeMapData is Native.ITbxCircuitMapData4)
                            {
                                this.m_map = new TbxCircuitMap((Native.ITbxCircuitMapData4)nativeMapData);
                            }
                        }
                    }
                }
                // The cache is cleared by the setter and by CircuitMapDataChanged, so the next
                // read wraps whatever map data the native ADM currently holds.
                return this.m_map;
            }
            set
            {
                // Disposes both the cached read wrapper and the previous write wrapper first. A
                // later get therefore builds a new TbxCircuitMap from the native data instead of
                // returning the assigned object.
                if (this.m_map is not null)
                {
                    this.m_map.Dispose();
                    this.m_map = null;
                }
                if (this.m_mapWrapper is not null)
                {
                    this.m_mapWrapper.Dispose();
                    this.m_mapWrapper = null;
                }

                if (this.m_nativeADM is not null)
                {
                    // A null value leaves m_mapWrapper null after the disposal above, so null is
                    // what put_CircuitMapData receives.
                    if (value is not null)
                    {
                        this.m_mapWrapper = new TbxCircuitMapWrapper(value);
                    }

                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.put_CircuitMapData(this.m_mapWrapper);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets how outings are presented in Acluma
        /// </summary>
        public override SortOrder OutingSortOrder
        {
            get
            {
                // As with the other scalar settings below, the getter returns its initial value
                // when there is no native ADM. The native call's HRESULT is not checked, so the
                // out value is returned as received.
                SortOrder sortOrder = default(SortOrder);

                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.get_OutingSortOrder(out sortOrder);
                    }
                }

                return sortOrder;
            }
            set
            {
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.put_OutingSortOrder(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the property used to sort outings in Acluma
        /// </summary>
        public override OutingSortField OutingSortField
        {
            get
            {
                // Starts at VehicleOutingSequence, which is the value returned when there is no
                // native ADM.
                OutingSortField sortField = OutingSortField.VehicleOutingSequence;

                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.get_OutingSortField(out sortField);
                    }
                }

                return sortField;
            }
            set
            {
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.put_OutingSortField(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets real-time control parameters for your ADM
        /// </summary>
        public override RealTimeSettings RealTimeSettings  
        { 
            get
            {
                // Unlike Tasks, this ignores the HRESULT, so a wrapper is built and cached around
                // whatever the out parameter holds.
                if (this.m_realTimeSettings is null && this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        Native.ITbxRealTimeSettings nativeRealTime = null;
                        this.m_nativeADM.get_RealTimeSettings(out nativeRealTime);
                        this.m_realTimeSettings = new TbxRealTimeSettings(nativeRealTime);
                    }
                }
                return this.m_realTimeSettings;
            }
        }

        /// <summary>
        /// Gets a mapping from time/distance intervals to a color
        /// </summary>
        public override QuantityToColorMapping QuantityToColorMapping  
        { 
            get
            {
                // Same unchecked pattern as RealTimeSettings: the wrapper is created and cached
                // whatever get_QuantityToColorMapping returns.
                if (this.m_quantityToColorMapping is null && this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        Native.ITbxQuantityToColorMapping nativeMapping = null;
                        this.m_nativeADM.get_QuantityToColorMapping(out nativeMapping);
                        this.m_quantityToColorMapping = new TbxQuantityToColorMapping(nativeMapping);
                    }
                }
                return this.m_quantityToColorMapping;
            }
        }

        /// <summary>
        /// Sets the format to write new caption strings in
        /// </summary>
        public override IList<CaptionFormatField> CaptionFormat
        {
            get 
            {
                // The list is created and hooked, then filled from the native caption format
                // string. m_updatingCaptionFormat, set inside SynchronizeCaptionFormat, keeps this
                // first fill from being written back.
                if(this.m_captionFormat is null)
                {
                    this.m_captionFormat = new ObservableCollection<CaptionFormatField>();
                    this.m_captionFormat.CollectionChanged += new NotifyCollectionChangedEventHandler(m_captionFormat_CollectionChanged);
                    this.SynchronizeCaptionFormat();
                }
                return this.m_captionFormat;
            }
        }

        

        /// <summary>
        /// Get colour table (the collection of colours used in acluma)
        /// Creates one if there currently isn't one.
        /// </summary>
        public override IList<Color> Colors
        {
            get 
            {
                if(this.m_colors is null)
                {
                    // Filled from the native colour table after the handler is attached;
                    // m_updatingColors suppresses the write-back for this fill.
                    this.m_colors = new ObservableCollection<Color>();
                    this.m_colors.CollectionChanged += new NotifyCollectionChangedEventHandler(m_colors_CollectionChanged);
                    this.SynchronizeColors();
                }
                return this.m_colors;
            }
        }
        

        /// <summary>
        /// Gets the collection of favourites for Acluma, which are shown in its memory menu (and also Toolbox)
        /// </summary>
        public override IList<Favorite> Favorites
        {
            get 
            {
                if(this.m_favorites is null)
                {
                    // FavoritesCollection also raises PropertyChanged("Item") when a favourite it
                    // contains changes. Both edits to the list and edits to an item therefore push
                    // the whole list to the native table.
                    this.m_favorites = new FavoritesCollection();
                    this.m_favorites.CollectionChanged += new NotifyCollectionChangedEventHandler(m_favorites_CollectionChanged);
                    ((System.ComponentModel.INotifyPropertyChanged)this.m_favorites).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(m_favorites_PropertyChanged);

                    // Runs after both handlers are attached; m_updatingFavorites keeps the fill's
                    // own edits from being pushed back.
                    this.SynchronizeFavoritesFromNative();
                }
                return this.m_favorites;
            }
        }
        

        /// <summary>
        /// A value that controls the output flags passed to Event.GetPerformance/Lap.GetPerformance.
        /// Controls whether calculated splits or partial interpolated splits are shown.
        /// </summary>
        public override PerformanceFormat PerformanceFormat
        {
            get
            {
                PerformanceFormat format = default(PerformanceFormat);
                if(this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.get_PerformanceFormat(out format);
                    }
                }
                return format;
            }
            set
            {
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.put_PerformanceFormat(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets precision value for speeds displayed by Acluma
        /// </summary>
        public override short SpeedPrecision
        {
            get 
            {
                short unit = 0;
                if(this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.get_SpeedPrecision(out unit);
                    }
                }
                return unit;
            }
            set
            {
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.put_SpeedPrecision(value);
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets the speed unit used in acluma (m.p.h or km.p.h)
        /// </summary>
        public override Unit SpeedUnit
        {
            get 
            {
                // Casting -1 to Unit gives the value returned when there is no native ADM.
                Unit unit = (Unit)(-1);
                if(this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.get_SpeedUnit(out unit);
                    }
                }
                return unit;
            }
            set
            {
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.put_SpeedUnit(value);
                    }
                }
            }
        }


        /// <summary>
        /// Gets or sets the time format in acluma.
        /// </summary>
        public override TimeFormat TimeFormat
        {
            get 
            {
                TimeFormat format = default(TimeFormat);
                
                if(this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.get_TimeFormat(out format);
                    }
                }

                return format;
            }
            set
            {
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.put_TimeFormat(value);
                    }
                }
            }
        }

        /// <summary>
        /// gets Acluma's current setting for precision used when displaying time
        /// </summary>
        public override short TimePrecision
        {
            get 
            {
                short precision = 0;
                if(this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.get_TimePrecision(out precision);
                    }
                }
                return precision;
            }
            set
            {
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.put_TimePrecision(value);
                    }
                }
            }
        }


        /// <summary>
        /// gets an object for management of global constants
        /// </summary>
        public override ConstantFactory Constants
        {
            get 
            {
                if(this.m_constantFactory is null && this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        Native.ITbxConstantFactory nativeConstants = null;

                        if (this.m_nativeADM.get_GlobalConstants(out nativeConstants) == Native.HResults.S_OK)
                        {
                            this.m_constantFactory = new TbxConstantFactory(nativeConstants, true);
                        }
                    }
                }
                return this.m_constantFactory;
            }
        }

        /// <summary>
        /// Gets the ADM's channel property factory
        /// </summary>
        public override ChannelPropertyFactory ChannelProperties 
        {
            get
            {
                if(this.m_channelPropertyFactory is null && this.m_nativeADM is not null)
                {
                    using(new PreventReentrancy())
                    {
                        Native.ITbxChannelPropertyFactory nativeChannelPropertyFactory;
                        if (this.m_nativeADM.get_ChannelPropertyFactory(out nativeChannelPropertyFactory) == Native.HResults.S_OK)
                        {
                            // The out value is hard-cast to ITbxChannelPropertyFactory4, so a
                            // native factory without that interface throws InvalidCastException.
                            // CommonChannels and Groups instead test with is and return null.
                            this.m_channelPropertyFactory = new TbxChannelPropertyFactory((Native.ITbxChannelPropertyFactory4)nativeChannelPropertyFactory); 
                        }
                    }
                }
                return this.m_channelPropertyFactory;
            }
        }

        /// <summary>
        /// Gets an object that provides access to the common channel identifiers
        /// </summary>
        public override CommonChannels CommonChannels 
        { 
            get
            {
                if(m_commonChannels is null && m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        Native.ITbxCommonChannels nativeCommonChannels = null;

                        if (this.m_nativeADM.get_CommonChannels(out nativeCommonChannels) == Native.HResults.S_OK)
                        {
                            // A native object without ITbxCommonChannels4 leaves the property
                            // null, and later reads query again.
                            if (nativeCommonChannels is Native.ITbxCommonChannels4)
                            {
                                this.m_commonChannels = new TbxCommonChannels((Native.ITbxCommonChannels4)nativeCommonChannels);
                            }
                        }
                    }
                }
                return m_commonChannels;
            }
        }

        /// <summary>
        /// Gets the ADM's event property factory
        /// </summary>
        public override EventPropertyFactory EventProperties  
        { 
            get
            {
                if(this.m_eventPropertyFactory is null && this.m_nativeADM is not null)
                {
                    using(new PreventReentrancy())
                    {
                        Native.ITbxEventPropertyFactory nativeEventPropertyFactory;
                        if (this.m_nativeADM.get_EventPropertyFactory(out nativeEventPropertyFactory) == Native.HResults.S_OK)
                        {
                            this.m_eventPropertyFactory = new TbxEventPropertyFactory(nativeEventPropertyFactory);
                        }
                    }
                }
                return this.m_eventPropertyFactory;
            }
        }

        /// <summary>
        /// Gets the ADM's group factory
        /// </summary>
        public override GroupFactory Groups
        {
            get
            {
                if(this.m_groupFactory is null && this.m_nativeADM is not null)
                {
                    using(new PreventReentrancy())
                    {
                        Native.ITbxGroupFactory nativeGroupFactory;
                        if (this.m_nativeADM.get_GroupFactory(out nativeGroupFactory) == Native.HResults.S_OK)
                        {
                            // A native group factory without ITbxGroupFactory3 leaves the property
                            // null, and later reads query again.
                            if (nativeGroupFactory is Native.ITbxGroupFactory3)
                            {
                                this.m_groupFactory = new TbxGroupFactory((Native.ITbxGroupFactory3)nativeGroupFactory);
                            }
                        }
                    }
                }
                return this.m_groupFactory;
            }
        }

        /// <summary>
        /// Gets the metric property factory
        /// </summary>
        public override MetricPropertyFactory MetricProperties
        {
            // Returns the shared static factory, which stays null until InitCustomStorage or
            // LoadCustomStorage supplies one, and again after the last instance is disposed.
            get { return s_metricPropertyFactory; }
        }

        /// <summary>
        /// Gets the value indicating whether or not to use the name of the Data record in file window captions
        /// </summary>
        public override Boolean UseDataSelectionNameInCaption
        {
            get 
            {
                Boolean caption = false;
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.get_UseDataSelectionNameInCaption(out caption);
                    }
                }
                return caption;
            }
            set
            {
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.put_UseDataSelectionNameInCaption(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets an indicator which tells acluma how to generate the name for the first DataSelection in a Data 
        /// which is read in
        /// </summary>
        public override DataSelectionNameInitialization DataSelectionNameInitialization
        {
            get 
            {
                DataSelectionNameInitialization nameInit = DataSelectionNameInitialization.Filename;
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.get_DataSelectionNameInitialization(out nameInit);
                    }
                }
                return nameInit;
            }
            set
            {
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.put_DataSelectionNameInitialization(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the slow lap option active flag, used to activate/deactivate slow lap filtering
        /// </summary>
        public override Boolean SlowLapFilterEnabled
        {
            get 
            {
                Boolean slowLap = false;
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.get_SlowLapFilterEnabled(out slowLap);
                    }
                }
                return slowLap;
            }
            set
            {
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.put_SlowLapFilterEnabled(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the mode of slow lap filtering (off/on manual/on automatic)
        /// </summary>
        public override SlowLapMode SlowLapMode
        {
            get
            {
                SlowLapMode slowLap = SlowLapMode.Disabled;
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.get_SlowLapMode(out slowLap);
                    }
                }
                return slowLap;
            }
            set
            {
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.put_SlowLapMode(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum time laps must take if they are to be included in a file's fastest
        /// lap.
        /// Used only if SlowLapFilterMode is set to SlowLapFilterMode.Manual
        /// </summary>
        public override long SlowLapMaximumTime
        {
            get 
            {
                // The literal initial values in the slow lap getters are what those getters return
                // when there is no native ADM.
                Int64 slowLap = 1000000000;
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.get_SlowLapMaximumTime(out slowLap);
                    }
                }
                return slowLap;
            }
            set
            {
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.put_SlowLapMaximumTime(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the percentage of the fastest lap the lap must take if it is to be included in a file's 
        /// fastest lap.
        /// Used only if SlowLapFilterMode is set to SlowLapFilterMode.Manual
        /// </summary>
        public override double SlowLapTimeProportion
        {
            get 
            {
                Double slowLap = 120.0;
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.get_SlowLapTimeProportion(out slowLap);
                    }
                }
                return slowLap;
            }
            set
            {
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.put_SlowLapTimeProportion(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum speed a lap must complete with if it is to be included in a file's 
        /// fastest lap.
        /// Used only if SlowLapFilterMode is set to SlowLapFilterMode.Manual
        /// </summary>
        public override double SlowLapAverageSpeed
        {
            get 
            {
                Double slowLap = 100.0;
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.get_SlowLapAverageSpeed(out slowLap);
                    }
                }
                return slowLap;
            }
            set
            {
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.put_SlowLapAverageSpeed(value);
                    }
                }
            }
        }


        /// <summary>
        /// Gets or sets the percentage of the fastest lap's mean speed the lap must complete with if it is to be included in a file's 
        /// fastest lap.
        /// Used only if SlowLapFilterMode is set to SlowLapFilterMode.Manual
        /// </summary>
        public override double SlowLapSpeedProportion
        {
            get 
            {
                Double slowLap = 80.0;
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.get_SlowLapSpeedProportion(out slowLap);
                    }
                }
                return slowLap;
            }
            set
            {
                if (this.m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeADM.put_SlowLapSpeedProportion(value);
                    }
                }
            }
        }


        #endregion


        /// <summary>
        /// Gets a value indicating whether the native processing library is busy
        /// </summary>
        public static Boolean Busy
        {
            // Static, so it reports the state of the native processing library for the whole
            // process, not for one instance.
            get
            {
                return AsyncDll.IsBusy;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the ToolboxADM is available on this platform
        /// </summary>
        public static Boolean Available 
        { 
            get 
            { 
                return AsyncDll.IsAvailable; 
            } 
        }


        /// <summary>
        /// Gets the current dongle state.
        /// </summary>
        [Obsolete("LicensingState should be used")]
        public DongleState DongleState
        {
            // Each Dongle property throws NotSupportedException on every read, and the message
            // names the member to use instead.
            get { throw new System.NotSupportedException("LicensingState should be used"); }
        }

        /// <summary>
        /// Gets dongle expiry day count.
        /// </summary>
        [Obsolete("LicensedFeatures should be used")]
        public Int32 DongleExpiryDays
        {
            get { throw new System.NotSupportedException("LicensedFeatures should be used"); }
        }

        /// <summary>
        /// Gets dongle caption.
        /// </summary>
        [Obsolete("ProductName should be used")]
        public String DongleCaption
        {
            get { throw new System.NotSupportedException("ProductName should be used"); }
        }

        /// <summary>
        /// Gets dongle expiry message.
        /// </summary>
        [Obsolete("LicensedFeatures should be used")]
        public String DongleExpiryMessage
        {
            get { throw new System.NotSupportedException("LicensedFeatures should be used"); }
        }

        /// <summary>
        /// Gets dongle warning message.
        /// </summary>
        [Obsolete("StatusMessage should be used")]
        public String DongleWarningMessage
        {
            get { throw new System.NotSupportedException("StatusMessage should be used"); }
        }

        /// <summary>
        /// Gets a global constant
        /// </summary>
        /// <param name="constantName">The name of the constant to get</param>
        /// <returns>An instance of Constant containing the required value</returns>
        public override Constant GetGlobalConstant(String constantName)
        {
            // Goes through the Constants property, so the first call also creates the constant
            // factory wrapper.
            return this.Constants.GetData(constantName);
        }

        /// <summary>
        /// Removes and re-creates the commands collection based on changes made to the nodes 
        /// of the ADM object model.
        /// </summary>
        public void RefreshCommands()
        {
            // Removes groups from the last index down, so each removal leaves the indices still to
            // be removed valid. It then rebuilds the groups from the current node tree.
            for (var i = CommandGroups.Count - 1; i >= 0; --i)
            {
                base.RemoveCommandGroup(i);
            }
            this.UpdateCommands();
        }
 
        /// <summary>
        /// Sets the extra time that the Toolbox ADM will allow Acluma to run for after the license (key) has expired.
        /// </summary>
        /// <param name="tolerance">A TimeSpan containing the amount of time allowed after expiry</param>
        /// <returns>True if the tolerance could be updated</returns>
        /// <remarks>
        /// This method only usually works if the ADM instance has not been initialized - if called afterwards, it
        /// may return false
        /// </remarks>
        public override Boolean UpdateLicenseCheckTolerance(TimeSpan tolerance)
        {
            // Forwards to the licensing object created in InitialiseLicensing, which every
            // constructor runs.
            return this.m_licensing.SetLicenseTolerance(tolerance);
        }

        /// <summary>
        /// Sets the extra time that the Toolbox ADM will allow Acluma to run for after the license (key) has expired
        /// back to its default value
        /// </summary>
        /// <remarks>
        /// This method only usually works if the ADM instance has not been initialized
        /// </remarks>
        public override void ResetLicenseCheckTolerance()
        {
            this.m_licensing.ResetLicenseTolerance();
        }
        #region ICustomStorage implementation

        /// <summary>
        /// Gets the names of streams that Acluma requires your ADM to save its state in.
        /// </summary>
        /// <remarks>
        /// Implementers of this method should return the names of any streams that they will use in the event that
        /// the InitCustomStorage() is called.
        /// </remarks>
        IEnumerable<string> ICustomStorage.CustomStorageStreamNames
        {
            get 
            {
                // Requests a single stream: the one all three storage methods below read or write.
                return new string[] {s_metricPropertiesStreamName}; 
            }
        }

        /// <summary>
        /// Event raised when the persistant state of the ADM changes outside of the ADM interface
        /// </summary>
        event EventHandler ICustomStorage.CustomStorageChanged
        {
            // The explicit interface event forwards to a private event so that
            // OnCustomStorageChanged can raise it from inside the class.
            add
            {
                this.m_customStorageChanged += value;
            }
            remove
            {
                this.m_customStorageChanged -= value;
            }
        }

        event EventHandler m_customStorageChanged;

        /// <summary>
        /// Called when the persistent state of the ADM changes outside its public interface, notifying listeners
        /// such as acluma and therefore saving the state.
        /// </summary>
        protected void OnCustomStorageChanged()
        {
            // Raised when an item in the shared metric factory changes; any handler attached
            // through ICustomStorage receives this instance as the sender.
            if(null != m_customStorageChanged) {m_customStorageChanged(this, System.EventArgs.Empty);}
        }

        /// <summary>
        /// Called when Acluma requires your ADM to save its state in a specific set of streams
        /// </summary>
        /// <param name="streams">A Dictionary containing the requested streams</param>
        /// <returns><b>true</b> on success</returns>
        /// <remarks>
        /// Implementers of this method should expect to recieve some or all of the streams required in their implementation,
        /// depending on what Acluma and other ADM's loaded at the time require.  Implementers should use this method to 
        /// set up their persistent state for first time usage.
        /// </remarks>
        Boolean ICustomStorage.InitCustomStorage(Dictionary<string, System.IO.Stream> streams)
        {
            bool success = false;

            // Builds or reuses the shared factory and subscribes this instance before the factory
            // is written.
            CreateMetricPropertyFactory();

            if (null != s_metricPropertyFactory)
            {
                System.IO.Stream serialisedState;
                if (streams.TryGetValue(s_metricPropertiesStreamName, out serialisedState))
                {
                    // Writes the current factory into the provided stream, so the host has a
                    // stored state from the first use. A missing factory, a missing stream or a
                    // SerializationException returns false.
                    var state = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                    try
                    {
                        state.Serialize(serialisedState, s_metricPropertyFactory);
                        success = true;
                    }
                    catch (System.Runtime.Serialization.SerializationException)
                    { }
                }
            }

            return success;
        }

        /// <summary>
        /// Called when Acluma requires your ADM to load its user data from a stream
        /// </summary>
        /// <param name="streams">A Dictionary containing the requested streams, keyed by their names</param>
        /// <param name="newStreams">A Dictionary containing any new substreams that may have been created</param>
        /// <returns><b>true</b> on success</returns>
        /// <remarks>
        /// Implementers of this method will receive requests to regenerate their persistent state at any time, and are promised
        /// to have the complete set of desired keys in the streams Dictionary.  Additional entries may be created in newStreams 
        /// as new substreams are created.  Those who do not create new entries should expect the InitCustomStorage() method 
        /// to be called at some point in the future with the new stream present.
        /// There are two main cases in which this method is called, the user restoring an earlier state by hand, and the
        /// ADM being instantiated with a state they previously saved.
        /// ADMs being instantiated should not make assumptions about when data change created pages are initialized based
        /// on this method being called.
        /// </remarks>
        Boolean ICustomStorage.LoadCustomStorage(Dictionary<string, System.IO.Stream> streams, Dictionary<string, System.IO.Stream> newStreams)
        {
            // Replaces the factory shared by every TbxADM with the one read from the stream. A
            // SerializationException skips the assignment and leaves the previous factory in the
            // field.
            bool success = false;

            var state = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // The binder limits which types the formatter may construct from the stream.
            state.Binder = new MetricPropertiesBinder();

            System.IO.Stream serialisedState;
            if (streams.TryGetValue(s_metricPropertiesStreamName, out serialisedState))
            {
                try
                {
                    // On success the static field is overwritten, so MetricProperties on every
                    // instance returns the loaded factory.
                    s_metricPropertyFactory = (MetricPropertyFactory)state.Deserialize(serialisedState);
                }
                catch (System.Runtime.Serialization.SerializationException)
                { }

                if (null != s_metricPropertyFactory)
                {
                    SubscribeMetricPropertyFactory();
                    // success means a factory is present afterwards. This also holds when
                    // deserialization failed but an earlier factory remained in the field.
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Called when the persistant state of the ADM has changed and Acluma needs to update the persistent state.
        /// </summary>
        /// <param name="streams">A Dictionary containing the requested streams, keyed by their names</param>
        /// <returns><b>true</b> on success</returns>
        /// <remarks>
        /// Implementers of this method will receive requests to regenerate their persistent state at any time, and are promised
        /// to have the complete set of desired keys in the streams Dictionary.
        /// </remarks>
        Boolean ICustomStorage.SaveCustomStorage(Dictionary<string, System.IO.Stream> streams)
        {
            // Returns false when no factory exists, when the stream is absent, or when
            // serialization throws SerializationException.
            bool success = false;

            System.IO.Stream state;
            if ((null != s_metricPropertyFactory) && streams.TryGetValue(s_metricPropertiesStreamName, out state))
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter 
                    = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                try
                {
                    formatter.Serialize(state, s_metricPropertyFactory);
                    success = true;
                }
                catch (System.Runtime.Serialization.SerializationException)
                { }
            }

            return success;
        }

        /// <summary>
        /// Lets a load build only the types that SaveCustomStorage writes: the factory, its property sets, their keys and
        /// the values the metric properties hold. Any other type fails the load with a SerializationException.
        /// </summary>
        sealed class MetricPropertiesBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Allowed types, each written as "full type name, simple assembly name". The last four
            /// are built with typeof, so they follow whichever assembly actually defines those
            /// types.
            /// </summary>
            static readonly string[] s_savedTypes =
            {
                "DordaVio.Toolbox.MetricPropertyFactory, DordaVio.Toolbox",
                "DordaVio.Toolbox.MetricPropertySet, DordaVio.Toolbox",
                typeof(QuantifiedName).FullName + ", " + typeof(QuantifiedName).Assembly.GetName().Name,
                typeof(Quantity).FullName + ", " + typeof(Quantity).Assembly.GetName().Name,
                typeof(Unit).FullName + ", " + typeof(Unit).Assembly.GetName().Name,
                typeof(Color).FullName + ", " + typeof(Color).Assembly.GetName().Name,
            };

            /// <summary>
            /// Builds the same key from the requested names, reducing a full assembly name to its
            /// simple name. For example, type "DordaVio.Toolbox.MetricPropertySet" from assembly
            /// "DordaVio.Toolbox, Culture=neutral" gives "DordaVio.Toolbox.MetricPropertySet,
            /// DordaVio.Toolbox", which is listed. Any unlisted key throws and stops the load.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (Array.IndexOf(s_savedTypes, typeName + ", " + new System.Reflection.AssemblyName(assemblyName).Name) < 0)
                {
                    throw new System.Runtime.Serialization.SerializationException("The metric properties hold an unexpected type: " + typeName);
                }

                // null leaves the formatter to load the allowed type as it always has.
                return null;
            }
        }

        #endregion ICustomStorage Members

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Event raised when any properties on this ADM are changed
        /// </summary>
        /// <remarks>
        /// The Object.Subscribe() method is called when the first listener subscribes to this event, and Unsubscribe()
        /// is called when all listeners have left.
        /// </remarks>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Raises a PropertyChanged event
        /// </summary>
        /// <param name="e">A System.ComponentModel.PropertyChangedEventArgs describing the item that has changed</param>
        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Raised for metric factory property changes and, with an empty property name, for OLE
            // data-change signals.
            if(null != this.PropertyChanged) {this.PropertyChanged(this, e);}
        }
        #endregion INotifyPropertyChanged Members

        #region Notifications Members

        /// <summary>
        /// Gets the native object that provides sink functionality
        /// </summary>
        internal Native.ITbxADM10 NativeADM
        {
            get
            {
                return this.m_nativeADM;
            }
        }

        /// <summary>
        /// Subscribes to the native ADM's notifications when the first subscriber is added
        /// </summary>
        protected override void Subscribe()
        {
            // Reference counted: only the first subscriber opens the native notification
            // connection, and later ones only raise the count. Two Subscribe calls followed by one
            // Unsubscribe leave the connection open; the second Unsubscribe closes it.
            if (this.m_subscriberCount == 0)
            {
                NotificationHelper.SubscribeToObject(this.m_nativeADM, this, 
                    typeof(Native.ITbxADMNotifications8), ref this.m_notificationCookie);
            }

            ++this.m_subscriberCount;
        }

        /// <summary>
        /// Called when a subscriber is removed from the list of objects interested in this objects events.
        /// </summary>
        protected override void Unsubscribe()
        {
            // Decrements before testing, so the connection closes on the call that takes the count
            // from 1 to 0.
            --this.m_subscriberCount;

            if(this.m_subscriberCount == 0)
            {
                NotificationHelper.UnsubscribeFromObject(this.m_nativeADM, ref this.m_notificationCookie);
            }
        }

        #endregion Notifications Members

        #region Collection Synchronization

        /// <summary>
        /// Pulls the native colour table into m_colors in place. Slots are overwritten only when
        /// their colour differs, extra native colours are appended and surplus list entries
        /// removed, so only changed slots raise collection events.
        /// </summary>
        private void SynchronizeColors()
        {
            // set colours
            if (!m_updatingColors && m_nativeADM is not null)
            {
                using (new PreventReentrancy())
                {
                    Native.ITbxColourTable tbxColours = null;
                    // Native colour indices run from 1 to Count while m_colors is zero-based,
                    // hence the index - 1 below.
                    if (Native.HResults.Succeeded(m_nativeADM.get_ColourTable(out tbxColours)))
                    {
                        // Set before the list is edited so that m_colors_CollectionChanged ignores
                        // these edits and does not write them back.
                        m_updatingColors = true;
                        int numColours = 0;
                        if (Native.HResults.Succeeded(tbxColours.get_Count(out numColours)))
                        {
                            int index;
                            for (index = 1; index <= numColours; ++index)
                            {
                                // Starting value only: an item whose read fails is skipped,
                                // leaving that list slot unchanged or not appended.
                                uint colour = 0xFFFFFFFF;
                                if (Native.HResults.Succeeded(tbxColours.get_Item(index, out colour)))
                                {
                                    // Native colours are OLE colour values, converted with
                                    // ColorTranslator.FromOle; the reverse push uses ToOle.
                                    Color color = System.Drawing.ColorTranslator.FromOle((int)colour);
                                    if (index <= m_colors.Count)
                                    {
                                        if (m_colors[index - 1] != color)
                                        {
                                            m_colors[index - 1] = color;
                                        }
                                    }
                                    else
                                    {
                                        m_colors.Add(color);
                                    }
                                }
                            }
                            // remove any extra entries in the colour collection
                            while (index <= m_colors.Count)
                            {
                                // After the loop, index is the native count plus one. For example,
                                // 3 native colours and 5 list entries leave index at 4, and
                                // removing position 3 twice trims the list to 3 entries.
                                m_colors.RemoveAt(index - 1);
                            }
                        }
                        m_updatingColors = false;
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the whole managed colour list to the native table after any edit. Only slots
        /// whose colour changed are modified, extra colours are appended, and surplus native
        /// entries are removed.
        /// </summary>
        private void m_colors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!m_updatingColors)
            {
                // Works from a copied array, so collection changes raised while the native table
                // is written cannot disturb the loop.
                Color[] colors = new Color[m_colors.Count];
                m_colors.CopyTo(colors, 0);
                if (m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        Native.ITbxColourTable tbxColours = null;
                        if (Native.HResults.Succeeded(m_nativeADM.get_ColourTable(out tbxColours)))
                        {
                            m_updatingColors = true;
                            int numColours = 0;
                            if (Native.HResults.Succeeded(tbxColours.get_Count(out numColours)))
                            {
                                int index = 1;
                                foreach (Color color in colors)
                                {
                                    uint oleColor = (uint)ColorTranslator.ToOle(color);
                                    uint existingColour = 0xFFFFFFFF;
                                    // Existing native slots are compared and modified only when
                                    // different. index advances only through existing slots, so
                                    // after appends it stays at the native count plus one.
                                    if (index <= numColours)
                                    {
                                        if (Native.HResults.Succeeded(tbxColours.get_Item(index, out existingColour)) &&
                                            oleColor != existingColour)
                                        {
                                            // The Boolean from HResults.Failed is not acted on, so
                                            // a failed Modify or Add does not stop the loop.
                                            Native.HResults.Failed(tbxColours.Modify(index, oleColor));
                                        }
                                        ++index;
                                    }
                                    else
                                    {
                                        Native.HResults.Failed(tbxColours.Add(oleColor));
                                    }
                                }
                                // remove any extra entries in the colour collection
                                for (; index <= numColours; --numColours)
                                {
                                    // Removing at the same index works because each removal shifts
                                    // later native entries down, while numColours falls by one per
                                    // pass. For example, 5 native and 3 managed colours leave
                                    // index at 4, so removing position 4 twice drops the last two.
                                    // A failed removal ends the loop.
                                    if (!Native.HResults.Succeeded(tbxColours.Remove(index)))
                                    {
                                        break;
                                    }
                                }
                            }
                            m_updatingColors = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses the native caption format, a string of %name% tokens, into CaptionFormatField
        /// values and updates m_captionFormat in place.
        /// </summary>
        private void SynchronizeCaptionFormat()
        {
            // set caption format
            if (!m_updatingCaptionFormat && m_nativeADM is not null)
            {

                string captionFormatString;
                uint rc;
                using (new PreventReentrancy())
                {
                    rc = m_nativeADM.get_CaptionFormat(out captionFormatString);
                }
                if (Native.HResults.Succeeded(rc))
                {
                    m_updatingCaptionFormat = true;

                    // Splitting on '%' yields the token names, the separators between tokens, and
                    // empty strings where percent signs meet or bound the string. For "%car%,
                    // %driver%" the pieces are "", "car", ", ", "driver" and "", giving
                    // VehicleName and Driver.
                    string[] captionFields = captionFormatString.Split(new char[] { '%' });
                    // element 0 is set to either Default of Unspecified
                    int index = 0;
                    foreach (string captionField in captionFields)
                    {
                        // caption fields are delimited by empty strings
                        if (captionField.Length > 0)
                        {
                            // Unknown token names stay Unspecified and still take a slot in the
                            // list.
                            CaptionFormatField field = DordaVio.DataAnalysis.CaptionFormatField.Unspecified;

                            switch (captionField)
                            {
                                case "default":
                                    field = DordaVio.DataAnalysis.CaptionFormatField.Default;
                                    break;
                                case "car":
                                    field = DordaVio.DataAnalysis.CaptionFormatField.VehicleName;
                                    break;
                                case "date":
                                    field = DordaVio.DataAnalysis.CaptionFormatField.Date;
                                    break;
                                case "driver":
                                    field = DordaVio.DataAnalysis.CaptionFormatField.Driver;
                                    break;
                                case "fastlap":
                                    field = DordaVio.DataAnalysis.CaptionFormatField.FastestLap;
                                    break;
                                case "fasttime":
                                    field = DordaVio.DataAnalysis.CaptionFormatField.FastestLapTime;
                                    break;
                                case "filename":
                                    field = DordaVio.DataAnalysis.CaptionFormatField.FileName;
                                    break;
                                case "firstlap":
                                    field = DordaVio.DataAnalysis.CaptionFormatField.FirstLap;
                                    break;
                                case "outing":
                                    field = DordaVio.DataAnalysis.CaptionFormatField.Outing;
                                    break;
                                case "session":
                                    field = DordaVio.DataAnalysis.CaptionFormatField.Session;
                                    break;
                                case "track":
                                    field = DordaVio.DataAnalysis.CaptionFormatField.Track;
                                    break;
                                case "enginetest":
                                    field = DordaVio.DataAnalysis.CaptionFormatField.EngineTest;
                                    break;
                                // This continue applies to the foreach, so the ", " separator
                                // takes no slot and does not advance index.
                                case ", ":
                                    continue;
                            }
                            // set caption field
                            if (index < m_captionFormat.Count)
                            {
                                if (m_captionFormat[index] != field)
                                {
                                    m_captionFormat[index] = field;
                                }
                            }
                            else
                            {
                                m_captionFormat.Add(field);
                            }
                            // index counts only field slots, so it always points at the slot for
                            // the next parsed field.
                            ++index;
                        }
                    }
                    // remove any extra entries in the list
                    while (index < m_captionFormat.Count - 1)
                    {
                        m_captionFormat.RemoveAt(index);
                    }
                    // A list left empty gets a single Unspecified entry, so a successful sync
                    // never leaves the list empty.
                    if (m_captionFormat.Count == 0)
                    {
                        m_captionFormat.Add(DordaVio.DataAnalysis.CaptionFormatField.Unspecified);
                    }
                    m_updatingCaptionFormat = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds the native format string from the whole list after any edit, writing each field
        /// as its %name% token and joining the fields with ", ".
        /// </summary>
        private void m_captionFormat_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!m_updatingCaptionFormat)
            {
                StringBuilder captionFormat = new StringBuilder();
                bool first = true;
                foreach (DordaVio.DataAnalysis.CaptionFormatField field in m_captionFormat)
                {
                    if (!first)
                    {
                        captionFormat.Append(", ");
                    }
                    // Unspecified has no case, so it writes no token, but the separator before it
                    // is still written. For example, [Driver, Unspecified, Track] becomes
                    // "%driver%, , %track%".
                    switch (field)
                    {
                        case DordaVio.DataAnalysis.CaptionFormatField.Default:
                            captionFormat.Append("%default%");
                            break;
                        case DordaVio.DataAnalysis.CaptionFormatField.VehicleName:
                            captionFormat.Append("%car%");
                            break;
                        case DordaVio.DataAnalysis.CaptionFormatField.Driver:
                            captionFormat.Append("%driver%");
                            break;
                        case DordaVio.DataAnalysis.CaptionFormatField.Outing:
                            captionFormat.Append("%outing%");
                            break;
                        case DordaVio.DataAnalysis.CaptionFormatField.Session:
                            captionFormat.Append("%session%");
                            break;
                        case DordaVio.DataAnalysis.CaptionFormatField.FastestLap:
                            captionFormat.Append("%fastlap%");
                            break;
                        case DordaVio.DataAnalysis.CaptionFormatField.FastestLapTime:
                            captionFormat.Append("%fasttime%");
                            break;
                        case DordaVio.DataAnalysis.CaptionFormatField.Date:
                            captionFormat.Append("%date%");
                            break;
                        case DordaVio.DataAnalysis.CaptionFormatField.FirstLap:
                            captionFormat.Append("%firstlap%");
                            break;
                        case DordaVio.DataAnalysis.CaptionFormatField.Track:
                            captionFormat.Append("%track%");
                            break;
                        case DordaVio.DataAnalysis.CaptionFormatField.FileName:
                            captionFormat.Append("%filename%");
                            break;
                        case DordaVio.DataAnalysis.CaptionFormatField.EngineTest:
                            captionFormat.Append("%enginetest%");
                            break;
                    }
                    first = false;
                }
                if (m_nativeADM is not null)
                {
                    // An empty string is never sent to the native ADM; the list is given an
                    // Unspecified entry instead.
                    if (captionFormat.Length > 0)
                    {
                        // Set across the native write, so any SynchronizeCaptionFormat or
                        // CollectionChanged call made in the meantime does nothing.
                        m_updatingCaptionFormat = true;
                        using (new PreventReentrancy())
                        {
                            Native.HResults.Failed(m_nativeADM.put_CaptionFormat(captionFormat.ToString()));
                        }
                        m_updatingCaptionFormat = false;
                    }
                    else
                    {
                        // reinstate a default caption format so that 
                        // no externally created, read-only strings are presented to the user.
                        m_captionFormat.Add(DordaVio.DataAnalysis.CaptionFormatField.Unspecified);
                    }
                }
            }
        }

        /// <summary>
        /// Edits to a favourite and edits to the list both push the complete list to the native
        /// table.
        /// </summary>
        private void m_favorites_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.SynchronizeFavoritesToNative();
        }

        private void m_favorites_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.SynchronizeFavoritesToNative();
        }

        /// <summary>
        /// Pulls the native favourites into m_favorites. The name and URL of existing Favorite
        /// objects are updated in place, new ones are appended and surplus entries trimmed.
        /// </summary>
        private void SynchronizeFavoritesFromNative()
        {
            // set favourites
            if (!m_updatingFavorites && m_nativeADM is not null)
            {
                using (new PreventReentrancy())
                {
                    Native.ITbxFavorites tbxFavorites = null;
                    if (Native.HResults.Succeeded(m_nativeADM.get_Favourites(out tbxFavorites)))
                    {
                        // Set so that the edits below, including any item property changes they
                        // cause, do not trigger SynchronizeFavoritesToNative.
                        this.m_updatingFavorites = true;
                        int numFavorites = 0;
                        if (Native.HResults.Succeeded(tbxFavorites.get_Count(out numFavorites)))
                        {
                            int index;
                            // NOTE: collection of favourites is one-based
                            for (index = 1; index <= numFavorites; ++index)
                            {
                                Native.TbxFavorite tbxFav;
                                if (Native.HResults.Succeeded(tbxFavorites.get_Item(index, out tbxFav)))
                                {
                                    if (index <= m_favorites.Count)
                                    {
                                        m_favorites[index - 1].Name = tbxFav.strName;
                                        // The Uri constructor throws when the native URL string is
                                        // not a valid absolute URI.
                                        m_favorites[index - 1].Url = new Uri(tbxFav.strURL);
                                    }
                                    else
                                    {
                                        m_favorites.Add(new Favorite(tbxFav.strName, new Uri(tbxFav.strURL)));
                                    }
                                }
                            }
                            // remove any extra entries in the favourites collection
                            while (index <= m_favorites.Count)
                            {
                                // Same trimming as the colour sync: after the loop, index is the
                                // native count plus one, and the entry at index - 1 is removed
                                // until the list is that long.
                                m_favorites.RemoveAt(index - 1);
                            }
                        }
                        m_updatingFavorites = false;
                    }
                }
            }
        }

        /// <summary>
        /// Pushes m_favorites to the native favourites table slot by slot. Changed slots are
        /// modified, new favourites appended and surplus native entries removed; invalid or
        /// duplicate favourites throw ArgumentException.
        /// </summary>
        private void SynchronizeFavoritesToNative()
        {
            // set favourites
            if (!m_updatingFavorites)
            {
                // The copy holds new Favorite objects with the same name and URL, so later edits
                // to the collection or its items cannot change the list the loop runs over.
                List<Favorite> favorites = new List<Favorite>();
                foreach (Favorite fav in this.m_favorites)
                {
                    favorites.Add(new Favorite(fav.Name, fav.Url));
                }

                if (m_nativeADM is not null)
                {
                    using (new PreventReentrancy())
                    {
                        Native.ITbxFavorites tbxFavorites = null;
                        if (Native.HResults.Succeeded(m_nativeADM.get_Favourites(out tbxFavorites)))
                        {
                            this.m_updatingFavorites = true;
                            int numFavorites = 0;
                            if (Native.HResults.Succeeded(tbxFavorites.get_Count(out numFavorites)))
                            {
                                // NOTE: collection of favourites is one-based
                                int index = 1;
                                foreach (Favorite favorite in favorites)
                                {
                                    Native.TbxFavorite newFav;
                                    newFav.strName = favorite.Name;
                                    // Every favourite needs a non-null Url, because ToString is
                                    // called on it here.
                                    newFav.strURL = favorite.Url.ToString();
                                    if (index <= numFavorites)
                                    {
                                        Native.TbxFavorite tbxFav;
                                        if (Native.HResults.Succeeded(tbxFavorites.get_Item(index, out tbxFav)))
                                        {
                                            // Only a slot whose name or URL differs is modified;
                                            // an unchanged slot costs only the read.
                                            if (tbxFav.strName != newFav.strName || tbxFav.strURL != newFav.strURL)
                                            {
                                                uint rc = tbxFavorites.Modify(index, newFav);
                                                // DISP_E_BADINDEX is treated like success, and the
                                                // slot is left as it was.
                                                if (rc != Native.HResults.S_OK && rc != Native.HResults.DISP_E_BADINDEX)
                                                {
                                                    if (rc == Native.HResults.E_INVALIDARG)
                                                    {
                                                        throw new ArgumentException("favorite");
                                                    }
                                                    // Any failure other than E_INVALIDARG is handled as
                                                    // a clash with a later entry. If the snapshot itself
                                                    // holds the URL more than once, it throws; otherwise
                                                    // every native entry from this slot on is removed
                                                    // and the favourite appended. Example: with native
                                                    // [A, B, C] and list [B, A, C], a clash at slot 1
                                                    // clears slots 1 to 3, appends B and drops
                                                    // numFavorites to 0. A and C are then appended,
                                                    // giving [B, A, C].
                                                    if (favorites.FindAll(
                                                        delegate(Favorite other) { return other.Url == favorite.Url; }
                                                        ).Count > 1)
                                                    {
                                                        throw new ArgumentException("duplicate favorites detected", "favorite");
                                                    }
                                                    // favourite already exists somewhere (probably after another, otherwise
                                                    // above test would be true), and so toolbox needs to re-order the collection
                                                    while (index <= numFavorites)
                                                    {
                                                        if (!Native.HResults.Succeeded(tbxFavorites.Remove(index)))
                                                        {
                                                            break;
                                                        }
                                                        --numFavorites;
                                                    }
                                                    Native.HResults.Failed(tbxFavorites.Add(newFav));
                                                }
                                            }
                                        }
                                        ++index;
                                    }
                                    else
                                    {
                                        // Beyond the native count every favourite is appended.
                                        // E_INVALIDARG becomes ArgumentException, and any other
                                        // failure is reported as the favourite already existing.
                                        uint rc = tbxFavorites.Add(newFav);
                                        if (Native.HResults.Failed(rc))
                                        {
                                            if (rc == Native.HResults.E_INVALIDARG)
                                            {
                                                throw new ArgumentException("favorite");
                                            }
                                            throw new ArgumentException("favorite already exists", "favorite");
                                        }
                                    }
                                }
                                // remove any extra entries in the favourites collection
                                while (index <= numFavorites)
                                {
                                    // Same trimming as for colours: the entry at index is removed
                                    // repeatedly until numFavorites falls below index or a removal
                                    // fails.
                                    if (!Native.HResults.Succeeded(tbxFavorites.Remove(index)))
                                    {
                                        break;
                                    }
                                    --numFavorites;
                                }
                            }
                            this.m_updatingFavorites = false;
                        }
                    }
                }
            }
        }

        internal void ReviewTools(IEnumerable<String> types)
        {
        }

        #endregion

        #region ITbxADMNotifications8 Members
        /// <summary>
        /// Each notification method below follows one pattern. It acts only when the caller is this
        /// instance's native ADM, tested by reference equality of the wrappers. It then releases,
        /// in finally, the COM wrappers it was handed, even if the handler threw, and returns S_OK
        /// once the handler has completed.
        /// </summary>
        uint Native.ITbxADMNotifications8.ChannelPropertyFactoryChanged(Native.ITbxADM caller, Native.ITbxChannelPropertyFactory channelPropertyFactory)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnChannelPropertyFactoryChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                    if (Marshal.IsComObject(channelPropertyFactory))
                    {
                        Marshal.ReleaseComObject(channelPropertyFactory);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.CircuitMapDataChanged(Native.ITbxADM caller, Native.ITbxCircuitMapData mapData)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    // The cached map wraps the old native data, so it is disposed and the next
                    // CircuitMap read wraps the new data.
                    if (this.m_map is not null)
                    {
                        this.m_map.Dispose();
                        this.m_map = null;
                    }
                    this.OnCircuitMapChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                    // mapData is tested for null before its release, unlike the interface
                    // parameters of the other callbacks.
                    if (mapData is not null && Marshal.IsComObject(mapData))
                    {
                        Marshal.ReleaseComObject(mapData);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.CommonChannelsChanged(Native.ITbxADM caller)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnCommonChannelsChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.GroupFactoryChanged(Native.ITbxADM caller, Native.ITbxGroupFactory groupFactory)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnGroupFactoryChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if(Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                    if(Marshal.IsComObject(groupFactory))
                    {
                        Marshal.ReleaseComObject(groupFactory);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.RealTimeSettingsChanged(Native.ITbxADM caller)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnRealTimeSettingsChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.TasksChanged(Native.ITbxADM caller)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnTasksChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }


        uint Native.ITbxADMNotifications8.Terminating(Native.ITbxADM caller)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    // Only instances with self-disposal, the default for the public constructors,
                    // dispose themselves here. Dispose then clears m_nativeADM, so later callbacks
                    // no longer match and only release their arguments.
                    if (this.m_selfDispose)
                    {
                        this.Dispose();
                    }
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    //Release our hold on the native object - required because VB.NET doesn't do it for us
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.CaptionFormatChanged(Native.ITbxADM2 caller)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnCaptionFormatChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.PrioritiesChanged(Native.ITbxADM3 caller) 
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnPrioritiesChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        /// <summary>
        /// The new value parameter is not forwarded; listeners read it back through the TimeFormat
        /// property.
        /// </summary>
        uint Native.ITbxADMNotifications8.TimeFormatChanged(Native.ITbxADM2 caller, TimeFormat newTimeFormat)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnTimeFormatChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.OutingSortOrderChanged(Native.ITbxADM3 caller)
        {
            try
            {
                if (this.m_nativeADM == caller)
                {
                    this.OnOutingSortOrderChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.OutingSortFieldChanged(Native.ITbxADM3 caller)
        {
            try
            {
                if (this.m_nativeADM == caller)
                {
                    this.OnOutingSortFieldChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.EventPropertyFactoryChanged(Native.ITbxADM3 caller, Native.ITbxEventPropertyFactory propertyFactory)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnEventPropertyFactoryChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                    if (Marshal.IsComObject(propertyFactory))
                    {
                        Marshal.ReleaseComObject(propertyFactory);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.TimePrecisionChanged(Native.ITbxADM3 caller) 
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnTimePrecisionChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.PerformanceFormatChanged(Native.ITbxADM4 caller, PerformanceFormat performanceFormat)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnPerformanceFormatChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.SpeedUnitChanged(Native.ITbxADM4 caller, Unit unit)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnSpeedUnitChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.SpeedPrecisionChanged(Native.ITbxADM4 caller, Int16 precision)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnSpeedPrecisionChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.FavoritesChanged(Native.ITbxADM5 caller)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnFavoritesChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.ColourTableChanged(Native.ITbxADM6 caller)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    // The colour list is refreshed only if it has been created; otherwise the
                    // first read of Colors loads it from the native table.
                    if (this.m_colors is not null)
                    {
                        this.SynchronizeColors();
                    }
                    this.OnColorsChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.UseDataSelectionNameInCaptionsChanged(Native.ITbxADM7 caller)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnUseDataSelectionNameInCaptionChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.DataSelectionNameInitializationChanged(Native.ITbxADM7 caller, DataSelectionNameInitialization newSetting)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnDataSelectionNameInitializationChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using(new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }

            return Native.HResults.S_OK;
        }


        uint Native.ITbxADMNotifications8.SlowLapFilterEnabledChanged(Native.ITbxADM9 caller, Boolean slowLapEnabled)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnSlowLapFilterEnabledChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }


        uint Native.ITbxADMNotifications8.SlowLapModeChanged(Native.ITbxADM9 caller, SlowLapMode slowLapMode)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnSlowLapModeChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.SlowLapMaximumTimeChanged(Native.ITbxADM9 caller, Int64 time)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnSlowLapMaximumTimeChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.SlowLapTimeProportionChanged(Native.ITbxADM9 caller, Double proportion)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnSlowLapTimeProportionChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.SlowLapAverageSpeedChanged(Native.ITbxADM9 caller, Double speed)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnSlowLapAverageSpeedChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }

        uint Native.ITbxADMNotifications8.SlowLapSpeedProportionChanged(Native.ITbxADM9 caller, Double proportion)
        {
            try
            {
                if (caller == this.m_nativeADM)
                {
                    this.OnSlowLapSpeedProportionChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return Native.HResults.S_OK;
        }



        #endregion

        #region IAdviseSink Members

        /// <summary>
        /// The advise asked for no data, so this is a bare signal. Raising PropertyChanged with an
        /// empty name tells listeners that any property may have changed.
        /// </summary>
        uint Native.IAdviseSink.OnDataChange(ref Native.FORMATETC pFormatetc, ref Native.STGMEDIUM pStgmed)
        {
            if (null != this.PropertyChanged) {this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(String.Empty));}
            return Native.HResults.S_OK;
        }

        /// <summary>
        /// The remaining sink callbacks have no work to do and just return S_OK.
        /// </summary>
        uint Native.IAdviseSink.OnViewChange(UInt32 dwAspect, UInt32 lindex)
        {
            return Native.HResults.S_OK;
        }
        uint Native.IAdviseSink.OnRename(IMoniker pmk)
        {
            return Native.HResults.S_OK;
        }
        uint Native.IAdviseSink.OnSave()
        {
            return Native.HResults.S_OK;
        }
        uint Native.IAdviseSink.OnClose()
        {
            return Native.HResults.S_OK;
        }
        #endregion

        #region Favorites collection

        /// <summary>
        /// Hooks PropertyChanged on each favourite as it enters the collection and unhooks it as it
        /// leaves. Any item change becomes PropertyChanged("Item") on the collection, which TbxADM
        /// listens to. Move and Reset actions skip the hooking and go straight to the base class.
        /// </summary>
        private class FavoritesCollection : ObservableCollection<Favorite>
        {
            protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                        {
                            if (e.NewItems is not null)
                            {
                                foreach (object item in e.NewItems)
                                {
                                    System.ComponentModel.INotifyPropertyChanged npc = item as System.ComponentModel.INotifyPropertyChanged;
                                    if (npc is not null)
                                    {
                                        npc.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(propertyChanged_PropertyChanged);
                                    }
                                }
                            }
                            if (e.OldItems is not null)
                            {
                                foreach (object item in e.OldItems)
                                {
                                    System.ComponentModel.INotifyPropertyChanged npc = item as System.ComponentModel.INotifyPropertyChanged;
                                    if (npc is not null)
                                    {
                                        npc.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(propertyChanged_PropertyChanged);
                                    }
                                }
                            }
                            // The base call raises CollectionChanged after the items are hooked,
                            // so a handler reacting to an add already finds the new item hooked.
                            base.OnCollectionChanged(e);
                            break;
                        }
                    default:
                        {
                            base.OnCollectionChanged(e);
                            break;
                        }
                }
            }

            private void propertyChanged_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // One cached event-args instance is reused for every item change, and the name
                // "Item" is reported whichever property of whichever favourite changed.
                this.OnPropertyChanged(m_itemChangedEventArgs);
            }

            static readonly System.ComponentModel.PropertyChangedEventArgs m_itemChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("Item");
        }
        #endregion
    }
} // namespace DordaVio.Toolbox.Integration
