/*
 * Wraps a native data selection COM object as a managed DataSelection and keeps one wrapper per
 * native object in a static table, so repeated GetWrapper calls for the same native object return
 * the same instance. Property reads and writes go straight to the native object inside
 * PreventReentrancy scopes, and native notification callbacks are turned into the base class's
 * managed events after checking which object raised them. Channels, event sets and media channels
 * are cached per name until their last client leaves. Constants and metrics are handed out as
 * proxies whose real target is swapped when the outing, the task's ADM constants or the loaded
 * tool factories change, so callers keep one stable object. Tool factories are found by scanning
 * DLLs in a Tools folder and are reconciled against a requested type list by ReviewTools; Dispose,
 * also triggered by the native Terminating notification, unhooks everything and releases the COM
 * reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace DordaVio.Toolbox.Integration 
{
   /// <summary>
   /// Implements both native notification sinks, so a single instance receives changes to the data
   /// selection itself (caption, outing, times and so on) as well as add, remove and icon changes
   /// from the channel, events and media channel factories.
   /// </summary>
   internal sealed class TbxDataSelection : DataSelection
      , ITbxDataSelectionNotifications4
      , ITbxDataFactoryNotifications
   {
      #region Members
         #region Private Static

         /// <summary>
         /// Maps each native ITbxDataSelection4 reference to its wrapper. The constructor adds an
         /// entry and Dispose removes it, so GetWrapper finds a wrapper for as long as it has not
         /// been disposed; the static table also keeps every undisposed wrapper reachable.
         /// </summary>
         private static Hashtable s_instances = new Hashtable();
         /// <summary>
         /// Lazily built map from a tool type's full name (Type.ToString()) to the assembly that
         /// defines it. ToolLocations builds it on first use and never rebuilds it, so tools added
         /// to disk later are not seen in this process.
         /// </summary>
         private static Dictionary<string, Assembly> m_toolLocations;

         #endregion

         #region Private

         /// <summary>
         /// The same native COM object seen through four interfaces: the three factory fields come
         /// from 'as' casts in the constructor and are null when the native object lacks that
         /// interface.
         /// </summary>
         ITbxDataSelection4 m_nativeDataSelection;
         ITbxChannelFactory m_nativeChannelFactory;
         ITbxEventsFactory m_nativeEventsFactory;
         ITbxMediaChannelFactory2 m_nativeMediaChannelFactory;

         /// <summary>
         /// Connection cookies filled by NotificationHelper.SubscribeToObject and passed back by
         /// ref on unsubscribe; the data selection cookie lives as long as the wrapper, the factory
         /// cookies only while m_connections is above zero.
         /// </summary>
         int m_dataSelectionCookie;
         int m_channelFactoryCookie;
         int m_eventsFactoryCookie;
         int m_mediaChannelFactoryCookie;

         /// <summary>
         /// Created on first read of Navigator and dropped and disposed when the host reports a
         /// navigator change.
         /// </summary>
         TbxTimeRegionNavigator m_navigator;
         /// <summary>
         /// Set by ReadTimeRegions; TimeRegions reads from the native navigator only while this is
         /// false, and UpdateTimeRegions rereads regardless of it.
         /// </summary>
         bool m_timeRegionsRead;
         /// <summary>
         /// The last type list given to ReviewToolsOnCache; GetWrapper applies it to each wrapper
         /// created afterwards so new data selections load the same tools as existing ones.
         /// </summary>
         private static IEnumerable<string> s_types = null;
         /// <summary>
         /// Number of Subscribe calls not yet matched by Unsubscribe; factory notifications are
         /// connected while it is above zero.
         /// </summary>
         private int m_connections;
         private ADM m_adm;
         private Task m_task;
         private Outing m_outing;
         private LapMarkersProxy m_lapMarkers;
         private OutingProperties m_outingProperties;
         private StatusChannelDefinitionsProxy m_statusChannelDefs;

         /// <summary>
         /// Tool factories currently loaded, in the order of the type list given to ReviewTools.
         /// Metric lookups take the first factory that contains a name, so this order decides which
         /// tool wins when two provide the same metric.
         /// </summary>
         private List<IDataFactory<QuantifiedName, Metric, Scalar>> m_metricDataFactories = 
            new List<IDataFactory<QuantifiedName, Metric, Scalar>>();

         /// <summary>
         /// Maps a factory's icon to a 16x16 copy made by GetMetricIcon; both icons are disposed in
         /// Dispose, and the field is then set to null, which makes GetMetricIcon return null.
         /// </summary>
         private Dictionary<Icon, Icon> m_metricSmallIconCache =
            new Dictionary<Icon, Icon>();

         /// <summary>
         /// Becomes true on the first ChannelNames read; from then on m_channelNames is kept in
         /// step by NewObjectsAvailable and ObjectsRemoved instead of being reread.
         /// </summary>
         private bool m_channelNamesRequested;

         /// <summary>
         /// Channel names read once from the native channel factory; ChannelNames returns a
         /// read-only view over this list, so later additions and removals show through it.
         /// </summary>
         private readonly List<QuantifiedName> m_channelNames = 
            new List<QuantifiedName>();

         /// <summary>
         /// Every known metric name. A null value means the name is known but no proxy has been
         /// handed out yet; a non-null value is the proxy clients hold, which must survive tool
         /// changes.
         /// </summary>
         private Dictionary<QuantifiedName, MetricProxy> m_metricProxies =
            new Dictionary<QuantifiedName, MetricProxy>();

         /// <summary>
         /// Constant proxies by source: local ones resolve against the outing, global ones against
         /// the ADM, and general ones (from GetConstant) take the local constant when it exists and
         /// the global one otherwise. The null-value convention of m_metricProxies applies to all
         /// three.
         /// </summary>
         private Dictionary<string, ConstantProxy> m_constantProxiesLocal = 
            new Dictionary<string, ConstantProxy>();

         private Dictionary<string, ConstantProxy> m_constantProxiesGlobal =
            new Dictionary<string, ConstantProxy>();

         private Dictionary<string, ConstantProxy> m_constantProxiesGeneral =
            new Dictionary<string,ConstantProxy>();

         /// <summary>
         /// Channels handed out by GetChannel, reused for repeat requests and removed by
         /// channel_NoMoreClients when their last client leaves.
         /// </summary>
         private Dictionary<QuantifiedName, TbxChannel> m_channelCache =
            new Dictionary<QuantifiedName, TbxChannel>();

         private Dictionary<string, TbxEventSet> m_eventsCache =
            new Dictionary<string, TbxEventSet>();

         private Dictionary<string, TbxMediaChannel> m_mediaChannelCache =
            new Dictionary<string, TbxMediaChannel>();
            
         #endregion

         #region Internal

         /// <summary>
         /// Returns the wrapper for a native data selection, creating it if none exists. Throws
         /// ArgumentNullException when parent is null and ArgumentException when native lacks
         /// ITbxDataSelection4. A new wrapper applies the stored tool list right away, so it
         /// matches wrappers created earlier.
         /// </summary>
         internal static TbxDataSelection GetWrapper( Task parent, ITbxDataSelection native )
         {
            if ( parent == null )
               throw( new ArgumentNullException( "parent" ) );

            TbxDataSelection dataSelection;

            using( new PreventReentrancy() )
            {
               ITbxDataSelection4 nativeDataSelection = native as ITbxDataSelection4;
               if ( nativeDataSelection == null )
                  throw( new ArgumentException( "ITbxDataSelection4 COM interface required but not supported", "native" ) );
               // The Hashtable indexer returns null for a missing key, which is what selects the
               // create branch below.
               dataSelection = (TbxDataSelection)s_instances[ nativeDataSelection ];
               if ( dataSelection == null )
               {
                  dataSelection = new TbxDataSelection( parent, nativeDataSelection );
                  if( s_types != null )
                     dataSelection.ReviewTools( s_types );
               }
               else
               {
                  nativeDataSelection = null;

                  // The existing wrapper already holds its own reference to this native object, so
                  // the extra reference passed in for this call is released here.
                  if ( Marshal.IsComObject( native ) )
                     Marshal.ReleaseComObject( native );
               }
            }

            return( dataSelection );
         }

         /// <summary>
         /// Reconciles the tools of every live wrapper against the given type names, then stores
         /// the list so wrappers created later by GetWrapper get the same tools.
         /// </summary>
         internal static void ReviewToolsOnCache( IEnumerable<string> types )
         {
            foreach( var dataSelection in s_instances.Values )
            {
               ((TbxDataSelection)dataSelection).ReviewTools( types );
            }

            // Stored after the loop, so a wrapper created while the loop runs is not reviewed
            // twice with the same list.
            s_types = types;
         }

         /// <summary>
         /// Private: instances are made only by GetWrapper, which checks the native interface
         /// first. The order matters: the factory interfaces are taken from the same COM object,
         /// the data selection notifications are connected, the wrapper is registered in
         /// s_instances, and finally the ADM constants are hooked. Factory notifications wait for
         /// the first Subscribe.
         /// </summary>
         private TbxDataSelection( Task parent, ITbxDataSelection4 dataSelection )
         {
            m_task = parent;
            m_nativeDataSelection = dataSelection;
            
            using( new PreventReentrancy() )
            {
               m_nativeChannelFactory = dataSelection as ITbxChannelFactory;
               m_nativeEventsFactory = dataSelection as ITbxEventsFactory;
               m_nativeMediaChannelFactory = dataSelection as ITbxMediaChannelFactory2;
            }

            NotificationHelper.SubscribeToObject( m_nativeDataSelection, this, typeof( ITbxDataSelectionNotifications4 ), ref m_dataSelectionCookie );

            // Hashtable.Add throws if the key is already present; GetWrapper only gets here after
            // its lookup found no wrapper.
            s_instances.Add( m_nativeDataSelection, this );

            // Hooks the task's ADM constants and seeds the global constant table, so global
            // constants are reported before anyone asks for them.
            GetADM();
         }

         /// <summary>
         /// Tears down in dependency order: tools first, then outing hooks before the outing
         /// itself, then proxies, caches and icons. The native release at the end also runs when
         /// called from the finalizer with disposing false.
         /// </summary>
         protected override void Dispose(bool disposing)
         {
            base.Dispose(disposing);

            if ( disposing )
            {
               // Unhooks and disposes each loaded tool factory so none can call back into this
               // wrapper.
               ClearTools();

               if( m_outingProperties != null )
               {
                  m_outingProperties.Dispose();
                  m_outingProperties = null;
               }

               // Must run while m_outing still references the old outing, because it reads
               // m_outing to find the objects to unhook from.
               DropOutingEvents();

               if( m_outing != null )
               {
                  m_outing.Dispose();
                  m_outing = null;
               }

               if( m_lapMarkers != null )
               {
                  m_lapMarkers.Dispose();
                  m_lapMarkers = null;
               }

               if( m_statusChannelDefs != null )
               {
                  m_statusChannelDefs.Dispose();
                  m_statusChannelDefs = null;
               }

               m_task = null;

               if ( m_navigator != null )
               {
                  m_navigator.Dispose();
                  m_navigator = null;
               }

               // Disposing a proxy makes its DataProxy raise Terminating to the proxy's own
               // subscribers and detach from the real object; clients that still hold the proxy
               // afterwards see no data.
               foreach( var metricProxy in m_metricProxies.Values )
               {
                  if( metricProxy != null )
                     metricProxy.Dispose();
               }
               m_metricProxies.Clear();

               foreach( var constantProxy in m_constantProxiesGeneral.Values )
               {
                  if( constantProxy != null )
                     constantProxy.Dispose();
               }
               m_constantProxiesGeneral.Clear();

               foreach( var constantProxy in m_constantProxiesGlobal.Values )
               {
                  if( constantProxy != null )
                     constantProxy.Dispose();
               }
               m_constantProxiesGlobal.Clear();

               foreach( var constantProxy in m_constantProxiesLocal.Values )
               {
                  if( constantProxy != null )
                     constantProxy.Dispose();
               }
               m_constantProxiesLocal.Clear();

               // Each NoMoreClients handler is removed before the channel is disposed, so any
               // NoMoreClients raised from here cannot reach channel_NoMoreClients, which removes
               // entries from the dictionary being enumerated.
               foreach( var channel in m_channelCache.Values )
               {
                  channel.NoMoreClients -= channel_NoMoreClients;
                  channel.Dispose();
               }
               m_channelCache.Clear();

               foreach( var eventSet in m_eventsCache.Values )
               {
                  eventSet.NoMoreClients -= events_NoMoreClients;
                  eventSet.Dispose();
               }
               m_eventsCache.Clear();

               foreach( var mediaChannel in m_mediaChannelCache.Values )
               {
                  mediaChannel.NoMoreClients -= mediaChannel_NoMoreClients;
                  mediaChannel.Dispose();
               }
               m_mediaChannelCache.Clear();
               
               // Both the factory icon and its 16x16 copy are disposed.
               foreach( var pair in m_metricSmallIconCache )
               {
                  pair.Key.Dispose();
                  pair.Value.Dispose();
               }
               // Set to null rather than cleared; GetMetricIcon checks for null and returns no
               // icon from now on.
               m_metricSmallIconCache = null;
            }

            // A disposed ADM (the task disposes its own) has no constants left to unhook from.
            var admConstants = disposing && m_adm != null ? m_adm.Constants : null;
            if( admConstants != null )
            {
               admConstants.Added -= GlobalConstantsAdded;
               admConstants.IconsChanged -= ConstantsIconsChanged;
               admConstants.Removed -= GlobalConstantsRemoved;
               admConstants.StatusChanged -= ConstantsStatusChanged;
               admConstants.Terminating -= ConstantsTerminating;
            }

            // Cleared in both paths, so GetADM will not hook the ADM again because m_task is also
            // null after a disposing call.
            m_adm = null;

            // The factory fields are the same COM object as m_nativeDataSelection, so they are
            // only cleared here and the single release happens below.
            if( m_nativeChannelFactory != null )
               m_nativeChannelFactory = null;

            if( m_nativeEventsFactory != null )
               m_nativeEventsFactory = null;

            if( m_nativeMediaChannelFactory != null )
               m_nativeMediaChannelFactory = null;

            // Disconnects notifications, removes the table entry and releases the COM reference;
            // after this every property getter falls back to its default value.
            if( m_nativeDataSelection != null )
            {
               NotificationHelper.UnsubscribeFromObject( m_nativeDataSelection, ref m_dataSelectionCookie );

               // Removed before the release, so GetWrapper no longer returns this wrapper and
               // makes a new one for the native object instead.
               s_instances.Remove( m_nativeDataSelection );
               
               using( new PreventReentrancy() )
               {
                  if ( Marshal.IsComObject( m_nativeDataSelection ) )
                     Marshal.ReleaseComObject( m_nativeDataSelection );
               }

               m_nativeDataSelection = null;
            }
         }

         /// <summary>
         /// Runs the native cleanup only; the managed caches and proxies are left untouched because
         /// disposing is false.
         /// </summary>
         ~TbxDataSelection()
         {
            Dispose( false );
         }

         #endregion
         #endregion

      #region Properties
         #region Public Overrides

         /// <summary>
         /// Read from the native object on each access; false once the wrapper has been disposed.
         /// </summary>
         public override bool RealTime
         {
            get 
            {
               bool realTime = false;

               if( m_nativeDataSelection != null )
               {
                  using( new PreventReentrancy() )
                  {
                     m_nativeDataSelection.get_RealTime( out realTime );
                  }
               }

               return( realTime ); 
            }
         }

         /// <summary>
         /// Read and written on the native object; the getter returns false after disposal.
         /// </summary>
         public override bool EnableRealTimePopUpAlarms
         {
            get
            {
               bool popUpAlarms = false;

               if( m_nativeDataSelection != null )
               {
                  using( new PreventReentrancy() )
                  {
                     m_nativeDataSelection.get_EnableRealTimePopUpAlarms( out popUpAlarms );
                  }
               }

               return popUpAlarms;
            }
            set
            {
               // Checked before the null test, so after disposal RealTime is false and the setter
               // throws rather than doing nothing.
               if( !RealTime )
                  throw new NotSupportedException( "This property is only supported by real-time dataselections" );

               if( m_nativeDataSelection != null )
               {
                  using( new PreventReentrancy() )
                  {
                     m_nativeDataSelection.put_EnableRealTimePopUpAlarms( value );
                  }
               }
            }
         }

         /// <summary>
         /// Falls back to the default text below when the wrapper has been disposed.
         /// </summary>
         public override string Caption
         {
            get 
            {
               string caption = "No Data Selection";

               if( m_nativeDataSelection != null )
               {
                  using( new PreventReentrancy() )
                  {
                     m_nativeDataSelection.get_Caption( out caption );
                  }
               }

               return( caption );
            }
         }

         /// <summary>
         /// The native colour is an OLE colour value, converted with ColorTranslator.FromOle; for
         /// example 255 (0x000000FF) becomes red because OLE colours store red in the lowest byte.
         /// Black is returned when the native call fails or the wrapper is disposed.
         /// </summary>
         public override Color Color
         {
            get
            {
               Color color = Color.Black;

               if( m_nativeDataSelection != null )
               {
                  using( new PreventReentrancy() )
                  {
                     uint ceresColor;
                     if( m_nativeDataSelection.get_Colour( out ceresColor ) == HResults.OK )
                        color = ColorTranslator.FromOle( (int)ceresColor );
                  }
               }

               return( color );
            }
            // Written through Configure with the colour flag; the other Configure arguments are
            // placeholders, and ToOle turns red back into 255.
            set
            {
               if ( m_nativeDataSelection != null )
               {
                  using( new PreventReentrancy() )
                  {
                     m_nativeDataSelection.Configure( DSConfigureFlags.dsconfColour, 
                        null, null, (uint)ColorTranslator.ToOle(value), 0, 0, false );
                  }
               }
            }
         }

         /// <summary>
         /// Start of the data selection's time range in native time units; 0 when disposed.
         /// </summary>
         public override long StartTime
         {
            get 
            {
               long startTime = 0;

               if( m_nativeDataSelection != null )
               {
                  using( new PreventReentrancy() )
                  {
                     m_nativeDataSelection.get_StartTime( out startTime );
                  }
               }

               return( startTime );
            }
         }

         /// <summary>
         /// End of the time range; 0 when disposed.
         /// </summary>
         public override long EndTime
         {
            get 
            {
               long endTime = 0;

               if( m_nativeDataSelection != null )
               {
                  using( new PreventReentrancy() )
                  {
                     m_nativeDataSelection.get_EndTime( out endTime );
                  }
               }

               return( endTime );
            }
         }

         /// <summary>
         /// Native time offset; 0 when disposed.
         /// </summary>
         public override long TimeOffset
         {
            get
            {
               long timeOffset = 0;

               if( m_nativeDataSelection != null )
               {
                  using( new PreventReentrancy() )
                  {
                     m_nativeDataSelection.get_TimeOffset( out timeOffset );
                  }
               }

               return( timeOffset );
            }
         }

         public override Task Task
         {
            get { return( m_task ); }
         }

         /// <summary>
         /// The getter builds a new TimeRegion from two separate native reads on each access, so a
         /// change between the reads can mix old and new bounds.
         /// </summary>
         public override TimeRegion TimeRegion
         {
            get { return( new TimeRegion( StartTime, EndTime ) ); }
            set
            {
               if ( m_nativeDataSelection != null )
               {
                  using( new PreventReentrancy() )
                  {
                     // Configure with the times flag takes the start and end in its two long
                     // arguments; the colour argument is unused here and passed as 0.
                     m_nativeDataSelection.Configure( DSConfigureFlags.dsconfTimes, 
                        null, null, 0, value.Start, value.End, false );
                  }
               }
            }
         }

         /// <summary>
         /// Hooks the ADM on first access if the constructor could not, for example when the task
         /// had no ADM reference yet.
         /// </summary>
         public override ADM ADM
         {
            get 
            {
               GetADM();

               return( m_adm ); 
            }
         }

         /// <summary>
         /// Created once while the native object is attached; a later read after disposal returns
         /// null.
         /// </summary>
         public override OutingProperties OutingProperties
         {
            get
            {
               if( m_outingProperties == null && m_nativeDataSelection != null )
               {
                  m_outingProperties = new OutingPropertiesProxy( this );
               }

               return( m_outingProperties );
            }
         }

         /// <summary>
         /// Lazily wraps the native outing. Only an outing with ITbxOuting4 is wrapped; one that
         /// also has ITbxRealtimeOuting2 gets the real-time wrapper. When the native call fails or
         /// the interface is missing, m_outing stays null and the next read tries again.
         /// </summary>
         public override Outing Outing
         {
            get
            {
               if ( m_outing == null && m_nativeDataSelection != null )
               {
                  using( new PreventReentrancy() )
                  {
                     ITbxOuting nativeOuting = null;
                     // The HRESULT must be OK and the outing must support ITbxOuting4; otherwise
                     // no wrapper is made.
                     if ( m_nativeDataSelection.get_Outing( out nativeOuting ) == HResults.OK &&
                        nativeOuting is ITbxOuting4 )
                     {
                        if ( nativeOuting is ITbxRealtimeOuting2 )
                           m_outing = new TbxRealtimeOuting( Task, nativeOuting as ITbxOuting4 );
                        else
                           m_outing = new TbxOuting( Task, nativeOuting as ITbxOuting4 );
                        
                        // Blob and constant events are hooked only if the outing wrapper
                        // implements the matching factory interface.
                        var outingBlobs = m_outing as IDataFactory<string, Blob, Byte[]>;
                        if ( outingBlobs != null )
                        {
                           outingBlobs.Added += BlobsAdded;
                           outingBlobs.IconsChanged += BlobsIconsChanged;
                           outingBlobs.Removed += BlobsRemoved;
                           outingBlobs.StatusChanged += BlobsStatusChanged;
                           outingBlobs.Terminating += BlobsTerminating;

                           // Existing blobs are announced as added, so listeners see the new
                           // outing's blobs just as if they had just appeared.
                           OnBlobsAdded( new NamesChangedEventArgs<string>( outingBlobs.Keys ) );
                           OnBlobsChanged( EventArgs.Empty );
                        }

                        var localConstants =  m_outing as IDataFactory<string, Constant, double>;
                        if ( localConstants != null )
                        {
                           localConstants.Added += LocalConstantsAdded;
                           localConstants.IconsChanged += ConstantsIconsChanged;
                           localConstants.Removed += LocalConstantsRemoved;
                           localConstants.StatusChanged += ConstantsStatusChanged;
                           localConstants.Terminating += ConstantsTerminating;
                        }

                        // Brings the local constant proxies in line with this outing's constants,
                        // retargeting proxies already handed out.
                        UpdateLocalConstantProxiesOnOutingChange();
                     }
                  }
               }

               return( m_outing );
            }
            // Accepts only a Toolbox outing wrapper or null and hands its native outing to
            // Configure. The setter does not touch m_outing; the cached wrapper is replaced in the
            // OutingChanged notification handler.
            set
            {
               if ( value != null && !( value is TbxOutingBase ) )
                  throw( new ArgumentException( "Outing must be a Toolbox outing, or null.", "value" ) );

               if ( m_nativeDataSelection != null )
               {
                  // A null value passes a null native outing, which clears the outing on the
                  // native side.
                  ITbxOuting2 toolboxOuting = 
                     value != null ? ( value as TbxOutingBase ).NativeOuting : null;

                  using( new PreventReentrancy() )
                  {
                     m_nativeDataSelection.Configure( 
                        DSConfigureFlags.dsconfOuting, toolboxOuting, null, 0, 0, 0, false );
                  }
               }
            }
         }

         /// <summary>
         /// Uses m_outing rather than sender to unhook, then reports every remaining blob key as
         /// removed, after BlobsChanged, matching the order used by BlobsRemoved.
         /// </summary>
         void BlobsTerminating( object sender, EventArgs e )
         {
            IDataFactory<string, Blob, byte[]> outingBlobs = m_outing;
            
            outingBlobs.Added -= BlobsAdded;
            outingBlobs.IconsChanged -= BlobsIconsChanged;
            outingBlobs.Removed -= BlobsRemoved;
            outingBlobs.StatusChanged -= BlobsStatusChanged;
            outingBlobs.Terminating -= BlobsTerminating;

            OnBlobsChanged( EventArgs.Empty );
            OnBlobsRemoved( new NamesChangedEventArgs<string>( outingBlobs.Keys ) );            
         }

         /// <summary>
         /// Re-raises the outing's blob status change with this data selection as sender; the names
         /// are passed on unchanged.
         /// </summary>
         void BlobsStatusChanged( object sender, NamesChangedEventArgs<string> e )
         {
            OnBlobsStatusChanged( new NamesChangedEventArgs<string>( e.Names ) );
         }

         /// <summary>
         /// Raises the general BlobsChanged before the specific BlobsRemoved, the same order used
         /// for additions.
         /// </summary>
         void BlobsRemoved( object sender, NamesChangedEventArgs<string> e )
         {
            OnBlobsChanged( EventArgs.Empty );
            OnBlobsRemoved( new NamesChangedEventArgs<string>( e.Names ) );
         }

         void BlobsIconsChanged( object sender, NamesChangedEventArgs<string> e )
         {
            OnBlobIconsChanged( new NamesChangedEventArgs<string>( e.Names ) );
         }

         /// <summary>
         /// BlobsChanged first, then BlobsAdded with the same names.
         /// </summary>
         void BlobsAdded( object sender, NamesChangedEventArgs<string> e )
         {
            OnBlobsChanged( EventArgs.Empty );
            OnBlobsAdded( new NamesChangedEventArgs<string>( e.Names ) );
         }

         /// <summary>
         /// Created on first read; OnTerminating terminates it and Dispose disposes and clears it.
         /// </summary>
         public override LapMarkers LapMarkers
         {
            get
            {
               if( m_lapMarkers == null )
               {
                  m_lapMarkers = new LapMarkersProxy( this );
               }

               return( m_lapMarkers );
            }
         }

         /// <summary>
         /// Created on first read, and terminated and disposed like LapMarkers.
         /// </summary>
         public override StatusChannelDefinitions StatusChannelDefinitions
         {
            get
            {
               if ( m_statusChannelDefs == null )
               {
                  m_statusChannelDefs = new StatusChannelDefinitionsProxy( this );
               }

               return ( m_statusChannelDefs );
            }
         }

         /// <summary>
         /// Read and written on the native object; reads false and writes nothing after disposal.
         /// </summary>
         public override bool Hidden
         {
            get
            {
               bool hidden = false;
               if( m_nativeDataSelection != null )
               {
                  using( new PreventReentrancy() )
                  {
                     m_nativeDataSelection.get_Hidden( out hidden );
                  }
               }

               return( hidden );
            }
            set
            {
               if( m_nativeDataSelection != null )
               {
                  using( new PreventReentrancy() )
                  {
                     m_nativeDataSelection.put_Hidden( value );
                  }
               }
            }
         }

         /// <summary>
         /// Empty when disposed.
         /// </summary>
         public override string Name
         {
            get
            {
               string name = "";
               if( m_nativeDataSelection != null )
               {
                  using( new PreventReentrancy() )
                  {
                     m_nativeDataSelection.get_Name( out name );
                  }
               }

               return( name );
            }
            set
            {
               // The native side always receives a string; null is turned into an empty name.
               if( value == null )
                  value = "";

               if( m_nativeDataSelection != null )
               {
                  using( new PreventReentrancy() )
                  {
                     m_nativeDataSelection.put_Name( value );
                  }
               }
            }
         }

         /// <summary>
         /// Wrapped only when the native call succeeds and returns a navigator; otherwise null is
         /// returned and the next read tries again.
         /// </summary>
         public override TimeRegionNavigator Navigator
         {
            get
            {
               if ( m_navigator == null && m_nativeDataSelection != null )
               {
                  using( new PreventReentrancy() )
                  {
                     ITbxTimeRegionNavigator newNavigator = null;
                     if ( HResults.Succeeded( m_nativeDataSelection.get_Navigator( out newNavigator ) ) &&
                        newNavigator != null )
                        m_navigator = new TbxTimeRegionNavigator( newNavigator, this );
                  }
               }

               return( m_navigator );
            }
         }

         /// <summary>
         /// The regions (laps...) of the host's region finder, through the native navigator: read
         /// on first use and again when the host reports a change.
         /// </summary>
         public override TimeRegions TimeRegions
         {
            // The first read pulls the regions from the navigator; later reads return the stored
            // set until UpdateTimeRegions runs.
            get
            {
               if ( !m_timeRegionsRead )
                  ReadTimeRegions();

               return( base.TimeRegions );
            }
         }

         /// <summary>
         /// Stores the navigator's regions in the base class set, or an empty list when there is no
         /// navigator.
         /// </summary>
         private void ReadTimeRegions()
         {
            // Set before reading, so a selection without a navigator keeps its empty list and is
            // not asked again until UpdateTimeRegions.
            m_timeRegionsRead = true;
            TbxTimeRegionNavigator navigator = Navigator as TbxTimeRegionNavigator;
            base.TimeRegions.Set( navigator != null ? navigator.ReadRegions() : new List<TimeRegion>() );
         }

         /// <summary>
         /// Reads the regions again and raises TimeRegionsChanged.
         /// </summary>
         internal void UpdateTimeRegions()
         {
            // Reading first means TimeRegionsChanged handlers already see the new regions.
            ReadTimeRegions();
            OnTimeRegionsChanged( EventArgs.Empty );
         }

         /// <summary>
         /// Whether the native navigator moves through hidden regions; there is no setter here.
         /// </summary>
         public override bool ShowHiddenRegions
         {
            get
            {
               bool hiddenRegions = false;

               if ( m_nativeDataSelection != null )
               {
                  using( new PreventReentrancy() )
                  {
                     m_nativeDataSelection.get_NavigateHiddenRegions(   // NOTE: Display state may be different
                        out hiddenRegions );
                  }
               }

               return ( hiddenRegions );
            }
         }

         #endregion

         #region Internal

         /// <summary>
         /// Null once the wrapper has been disposed.
         /// </summary>
         internal ITbxDataSelection4 NativeDataSelection
         {
            get { return( m_nativeDataSelection ); }
         }

         #endregion
      #endregion

      #region Methods
         #region Protected Overrides

         /// <summary>
         /// Reference counted: the first call connects notifications from all three factories, and
         /// later calls only raise the count. For example, Subscribe twice then Unsubscribe once
         /// leaves the count at 1 and the connections in place.
         /// </summary>
         protected override void Subscribe()
         {
            if( m_connections == 0 )
            {
               NotificationHelper.SubscribeToObject( m_nativeChannelFactory, this, typeof( ITbxDataFactoryNotifications ), ref m_channelFactoryCookie );
               NotificationHelper.SubscribeToObject( m_nativeEventsFactory, this, typeof( ITbxDataFactoryNotifications ), ref m_eventsFactoryCookie );
               NotificationHelper.SubscribeToObject( m_nativeMediaChannelFactory, this, typeof( ITbxDataFactoryNotifications ), ref m_mediaChannelFactoryCookie );
            }

            m_connections++;
         }

         /// <summary>
         /// Disconnects the factories only when the count returns to exactly zero.
         /// </summary>
         protected override void Unsubscribe()
         {
            m_connections--;

            if( m_connections == 0 )
            {
               NotificationHelper.UnsubscribeFromObject( m_nativeChannelFactory, ref m_channelFactoryCookie );
               NotificationHelper.UnsubscribeFromObject( m_nativeEventsFactory, ref m_eventsFactoryCookie );
               NotificationHelper.UnsubscribeFromObject( m_nativeMediaChannelFactory, ref m_mediaChannelFactoryCookie );
            }
         }

         #endregion

         #region Private

         /// <summary>
         /// Runs its body once per wrapper: after m_adm is set, later calls do nothing. It hooks
         /// the ADM constant events and seeds the global table with a null entry for each existing
         /// constant, so the names are known without proxies.
         /// </summary>
         private void GetADM()
         {
            if (m_adm == null && Task != null)
            {
               m_adm = Task.ADM as ADM;
               m_adm.Constants.Added += GlobalConstantsAdded;
               m_adm.Constants.IconsChanged += ConstantsIconsChanged;
               m_adm.Constants.Removed += GlobalConstantsRemoved;
               m_adm.Constants.StatusChanged += ConstantsStatusChanged;
               m_adm.Constants.Terminating += ConstantsTerminating;

               // Dictionary.Add is safe here because the global table is only seeded this once,
               // before any other path can add to it.
               foreach( var constant in m_adm.Constants.Keys )
               {
                  m_constantProxiesGlobal.Add( constant, null );
               }
            }
         }

         /// <summary>
         /// Detaches this wrapper's handlers from the constant factory (ADM or outing) that reports
         /// it is terminating.
         /// </summary>
         void ConstantsTerminating(object sender, EventArgs e)
         {
            ( sender as IDataFactory<string, Constant, double> ).Added -= LocalConstantsAdded;
            ( sender as IDataFactory<string, Constant, double> ).IconsChanged -= ConstantsIconsChanged;
            ( sender as IDataFactory<string, Constant, double> ).Removed -= LocalConstantsRemoved;
            ( sender as IDataFactory<string, Constant, double> ).StatusChanged -= ConstantsStatusChanged;
            ( sender as IDataFactory<string, Constant, double> ).Terminating -= ConstantsTerminating;
         }

         /// <summary>
         /// Forwards the status change with this data selection as sender.
         /// </summary>
         void ConstantsStatusChanged(object sender, NamesChangedEventArgs<string> e)
         {
            OnConstantsStatusChanged( new NamesChangedEventArgs<string>( e.Names ) );
         }

         /// <summary>
         /// Applies a removal reported by the ADM to the global proxy table.
         /// </summary>
         void GlobalConstantsRemoved(object sender, NamesChangedEventArgs<string> e)
         {
            ConstantsRemoved( e.Names, m_constantProxiesGlobal );
         }

         /// <summary>
         /// For each removed name found in the given table: a proxy that was handed out is kept but
         /// loses its real object and is reported as a status change, so clients keep a valid
         /// proxy; a bare entry is dropped and reported as removed. Every name then re-resolves its
         /// general proxy. For example, removing local K while global K exists moves a general K
         /// proxy onto the global constant.
         /// </summary>
         private void ConstantsRemoved( ReadOnlyCollection<string> names, 
            Dictionary<string, ConstantProxy> constantProxies )
         {
            List<string> removedNames = new List<string>();
            List<string> changedNames = new List<string>();

            // ConstantsChanged is raised once up front, and only for a non-empty list.
            if ( names.Count > 0 )
            {
               OnConstantsChanged( EventArgs.Empty );
            }

            foreach( string name in names )
            {
               if( constantProxies.ContainsKey( name ) )
               {
                  ConstantProxy constantProxy = constantProxies[ name ];
                  // The entry is removed inside the foreach over names, not over the dictionary,
                  // so changing the table here is allowed.
                  if( constantProxy != null )
                  {
                     constantProxy.RealObject = null;
                     changedNames.Add( name );
                  }
                  else
                  {
                     removedNames.Add( name );
                     constantProxies.Remove( name );
                  }
               }

               // Called for every name, including ones this table did not know, since the general
               // proxy may depend on either source.
               UpdateGeneralConstant( name );
            }

            // Removed names are reported before status changes, matching the order in which they
            // were collected.
            if ( removedNames.Count > 0 )
            {
               string[] namesCopy = new string[ removedNames.Count ];
               removedNames.CopyTo( namesCopy );
               OnConstantsRemoved( new NamesChangedEventArgs<string>( namesCopy ) );
            }

            if ( changedNames.Count > 0 )
            {
               string[] namesCopy = new string[ changedNames.Count ];
               changedNames.CopyTo( namesCopy );
               OnConstantsStatusChanged( new NamesChangedEventArgs<string>( namesCopy ) );
            }
         }

         /// <summary>
         /// Applies a removal reported by the outing to the local proxy table.
         /// </summary>
         void LocalConstantsRemoved(object sender, NamesChangedEventArgs<string> e)
         {
            ConstantsRemoved( e.Names, m_constantProxiesLocal );
         }

         /// <summary>
         /// Forwards icon changes from either the outing or the ADM with this data selection as
         /// sender.
         /// </summary>
         void ConstantsIconsChanged(object sender, NamesChangedEventArgs<string> e)
         {
            OnConstantIconsChanged( new NamesChangedEventArgs<string>( e.Names ) );
         }

         /// <summary>
         /// Records added names in the given table (local when isLocal is true, global otherwise).
         /// A proxy is created in this table only when a general proxy for the name was handed out
         /// and this source should back it: a local constant always does, a global one only when no
         /// local proxy exists. Any proxy of the name is then pointed at the new real constant and
         /// reported as a status change.
         /// </summary>
         private void ConstantsAdded( ReadOnlyCollection<string> names, 
            Dictionary<string, ConstantProxy> constantProxies, bool isLocal )
         {
            List<string> addedNames = new List<string>();
            List<string> updatedNames = new List<string>();

            if ( names.Count > 0 )
            {
               OnConstantsChanged( EventArgs.Empty );
            }

            foreach( string name in names )
            {
               if( constantProxies.ContainsKey( name ) )
               {
                  // A null entry for an already known name that a general proxy needs must gain a
                  // real proxy, or UpdateGeneralConstant could not resolve it through this table.
                  if( constantProxies[ name ] == null 
                     && m_constantProxiesGeneral.ContainsKey( name ) )
                  {
                     // We need to add a proxy to the local/global proxy dictionary

                     if( isLocal || !m_constantProxiesLocal.ContainsKey( name ) ||
                         m_constantProxiesLocal[ name ] == null )
                     {
                        addedNames.Add( name ); // NOTE: This may result in changedNames having the same value added in the next if statement
                        constantProxies[ name ] = new ConstantProxy( name, this );
                     }
                  }

                  // Runs for proxies that existed before and for one created just above, which is
                  // why a name can be reported both as added and as changed.
                  if( constantProxies[ name ] != null )
                  {
                     // Retargets the proxy even if it already had a real object, since the source
                     // may now hold a new Constant instance.
                     constantProxies[ name ].RealObject = GetRealConstant( name, isLocal );
                     updatedNames.Add( name );
                  }
               }
               else
               {
                  // A brand-new name starts with no proxy; one is created only when a general
                  // proxy needs it or a client asks for it.
                  constantProxies.Add( name, null );
                  addedNames.Add( name );

                  // Check if there's a general constant proxy with the same name
                  if( m_constantProxiesGeneral.ContainsKey( name ) )
                  {
                     // The general constant proxy doesn't have a local/global proxy constant

                     if( isLocal || !m_constantProxiesLocal.ContainsKey( name ) ||
                        m_constantProxiesLocal[ name ] == null )
                     {
                        // The name corresponds to a local constant and we are adding a 
                        // local constant, or the name corresponds to a global constant
                        // and the constant isn't relpaced by local constant,
                        // therefore we must update our general constant object.
                        ConstantProxy generalConstant = new ConstantProxy( name, this );
                        generalConstant.RealObject = GetRealConstant( name, isLocal );
                        constantProxies[ name ] = generalConstant;
                     }
                  }
               }

               // Re-resolves the general proxy; for example, when a global K arrives while local K
               // holds a proxy, the general proxy stays on the local constant.
               UpdateGeneralConstant( name );
            }

            // Added names are raised before status changes.
            if ( addedNames.Count > 0 )
            {
               string[] namesCopy = new string[ addedNames.Count ];
               addedNames.CopyTo( namesCopy );
               OnConstantsAdded( new NamesChangedEventArgs<string>( namesCopy ) );
            }

            if ( updatedNames.Count > 0 )
            {
               string[] namesCopy = new string[ updatedNames.Count ];
               updatedNames.CopyTo( namesCopy );
               OnConstantsStatusChanged( new NamesChangedEventArgs<string>( namesCopy ) );
            }
         }

         /// <summary>
         /// Applies constants added by the outing to the local table.
         /// </summary>
         void LocalConstantsAdded(object sender, NamesChangedEventArgs<string> e)
         {
            ConstantsAdded( e.Names, m_constantProxiesLocal, true );
         }

         /// <summary>
         /// Applies constants added by the ADM to the global table; GetConstant and
         /// GetGlobalConstant also call it directly with this as sender.
         /// </summary>
         void GlobalConstantsAdded(object sender, NamesChangedEventArgs<string> e)
         {
            ConstantsAdded( e.Names, m_constantProxiesGlobal, false );
         }

         /// <summary>
         /// Lap markers and status channel definitions are terminated before the base class raises
         /// Terminating, so its handlers find them already terminated.
         /// </summary>
         protected override void OnTerminating(EventArgs e)
         {
            if ( m_lapMarkers != null )
               m_lapMarkers.Terminate();

            if ( m_statusChannelDefs != null )
               m_statusChannelDefs.Terminate();

            base.OnTerminating(e);
         }

         #endregion
         #endregion

      #region ITbxDataSelectionNotifications members
         #region Public

         /// <summary>
         /// Every data selection notification follows one pattern: raise the matching event only
         /// when caller is this wrapper's native object, so calls from another selection are
         /// ignored; release the caller reference in finally whether or not a handler throws; and
         /// return OK to the native side.
         /// </summary>
         uint ITbxDataSelectionNotifications4.CaptionChanged(ITbxDataSelection caller)
         {
            try
            {
               // A reference comparison against the interface this wrapper holds.
               if( m_nativeDataSelection == caller )
               {
                  OnCaptionChanged( EventArgs.Empty );
               }
            }
            finally
            {
               using( new PreventReentrancy() )
               {
                  if ( Marshal.IsComObject( caller ) )
                     Marshal.ReleaseComObject( caller );
               }
            }

            return( HResults.OK );
         }

         /// <summary>
         /// The new colour is not put into the event args; listeners read the Color property
         /// instead.
         /// </summary>
         uint ITbxDataSelectionNotifications4.ColourChanged(ITbxDataSelection caller, uint colour)
         {
            try
            {
               if( m_nativeDataSelection == caller )
               {
                  OnColorChanged( EventArgs.Empty );
               }
            }
            finally
            {
               using( new PreventReentrancy() )
               {
                  if ( Marshal.IsComObject( caller ) )
                     Marshal.ReleaseComObject( caller );
               }
            }

            return( HResults.OK );
         }

         /// <summary>
         /// Replaces the outing wrapper. Events from the old outing are dropped first, then reading
         /// Outing builds the wrapper for the new native outing and reconciles local constants.
         /// Time regions are reread and OutingChanged raised, and the old wrapper is disposed only
         /// after that.
         /// </summary>
         uint ITbxDataSelectionNotifications4.OutingChanged(ITbxDataSelection caller)
         {
            try
            {
               if( caller == m_nativeDataSelection )
               {
                  // Must run before m_outing is cleared, because it finds the handlers through
                  // m_outing.
                  DropOutingEvents();

                  Outing outing = m_outing;
                  // Clearing the field makes the Outing read below build a new wrapper instead of
                  // returning the old one.
                  m_outing = null;

                  // When there is a new outing the getter has already reconciled the local
                  // constants; with none, the reconciliation runs here so local proxies lose their
                  // real objects.
                  if( Outing == null )
                  {
                     UpdateLocalConstantProxiesOnOutingChange(); 
                  }

                  // Regions come through the navigator and may depend on the outing, so they are
                  // reread before listeners hear of the change.
                  UpdateTimeRegions();
                  OnOutingChanged( EventArgs.Empty );

                  // Disposed last, after listeners have been told about the new outing.
                  if( outing != null )
                  {
                     outing.Dispose();
                     outing = null;
                  }
               }
            }
            finally
            {
               using( new PreventReentrancy() )
               {
                  if ( Marshal.IsComObject( caller ) )
                     Marshal.ReleaseComObject( caller );
               }
            }
            return( HResults.OK );
         }

         /// <summary>
         /// The outing's type changed; only the event is raised and m_outing is kept.
         /// </summary>
         uint ITbxDataSelectionNotifications4.OutingTypeChanged(ITbxDataSelection caller)
         {
            try
            {
               if( caller == m_nativeDataSelection )
               {
                  OnOutingTypeChanged( EventArgs.Empty );
               }
            }
            finally
            {
               using( new PreventReentrancy() )
               {
                  if ( Marshal.IsComObject( caller ) )
                     Marshal.ReleaseComObject( caller );
               }
            }
            return( HResults.OK );
         }

         /// <summary>
         /// Raised for listeners that depend on ShowHiddenRegions.
         /// </summary>
         uint ITbxDataSelectionNotifications4.ShowHiddenRegionsChanged(ITbxDataSelection caller)
         {
            try
            {
               if( caller == m_nativeDataSelection )
               {
                  OnShowHiddenRegionsChanged( EventArgs.Empty );
               }
            }
            finally
            {
               using( new PreventReentrancy() )
               {
                  if ( Marshal.IsComObject( caller ) )
                     Marshal.ReleaseComObject( caller );
               }
            }

            return( HResults.OK );
         }

         /// <summary>
         /// Unlike the other handlers there is no try/finally: Dispose removes the wrapper from
         /// s_instances, unhooks everything and releases its own native reference, then the caller
         /// reference is released.
         /// </summary>
         uint ITbxDataSelectionNotifications4.Terminating(ITbxDataSelection caller)
         {
            if( m_nativeDataSelection == caller )
            {
               Dispose();
            }

            using( new PreventReentrancy() )
            {
               if ( Marshal.IsComObject( caller ) )
                  Marshal.ReleaseComObject( caller );
            }

            return( HResults.OK );
         }

         /// <summary>
         /// Drops the cached navigator before NavigatorChanged is raised, so handlers that read
         /// Navigator get a fresh wrapper. The old one is disposed afterwards, and the regions are
         /// then reread through the new navigator.
         /// </summary>
         uint ITbxDataSelectionNotifications4.TimeRegionNavigatorChanged(ITbxDataSelection caller)
         {
            try
            {
               if( m_nativeDataSelection == caller )
               {
                  TbxTimeRegionNavigator navigator = m_navigator;
                  m_navigator = null;

                  OnNavigatorChanged( EventArgs.Empty );

                  if ( navigator != null )
                     navigator.Dispose();

                  UpdateTimeRegions();
               }
            }
            finally
            {
               using( new PreventReentrancy() )
               {
                  if ( Marshal.IsComObject( caller ) )
                     Marshal.ReleaseComObject( caller );
               }
            }

            return( HResults.OK );
         }

         /// <summary>
         /// Times changed; StartTime, EndTime and TimeRegion read the native values on demand, so
         /// nothing is cached here.
         /// </summary>
         uint ITbxDataSelectionNotifications4.TimesChanged(ITbxDataSelection caller)
         {
            try
            {
               if( m_nativeDataSelection == caller )
               {
                  OnTimesChanged( EventArgs.Empty );
               }
            }
            finally
            {
               using( new PreventReentrancy() )
               {
                  if ( Marshal.IsComObject( caller ) )
                     Marshal.ReleaseComObject( caller );
               }
            }

            return( HResults.OK );
         }

         /// <summary>
         /// The caller arrives as ITbxDataSelection2 and is compared with this wrapper's native
         /// object.
         /// </summary>
         uint ITbxDataSelectionNotifications4.HiddenChanged(ITbxDataSelection2 caller)
         {
            try
            {
               if( m_nativeDataSelection == caller )
               {
                  OnHiddenChanged( EventArgs.Empty );
               }
            }
            finally
            {
               using( new PreventReentrancy() )
               {
                  if ( Marshal.IsComObject( caller ) )
                     Marshal.ReleaseComObject( caller );
               }
            }

            return( HResults.OK );
         }

         /// <summary>
         /// The caller arrives as ITbxDataSelection3; the comparison and release follow the same
         /// pattern.
         /// </summary>
         uint ITbxDataSelectionNotifications4.NameChanged(ITbxDataSelection3 caller)
         {
            try
            {
               if( m_nativeDataSelection == caller )
               {
                  OnNameChanged( EventArgs.Empty );
               }
            }
            finally
            {
               using( new PreventReentrancy() )
               {
                  if ( Marshal.IsComObject( caller ) )
                     Marshal.ReleaseComObject( caller );
               }
            }

            return( HResults.OK );
         }

         /// <summary>
         /// Raised whenever the native pop-up alarm setting changes.
         /// </summary>
         uint ITbxDataSelectionNotifications4.EnableRealTimePopUpAlarmsChanged( ITbxDataSelection4 caller )
         {
            try
            {
               if( m_nativeDataSelection == caller )
               {
                  OnEnableRealTimePopUpAlarmsChanged( EventArgs.Empty );
               }
            }
            finally
            {
               using( new PreventReentrancy() )
               {
                  if ( Marshal.IsComObject( caller ) )
                     Marshal.ReleaseComObject( caller );
               }
            }

            return ( HResults.OK );
         }

         #endregion
      #endregion

      #region ITbxDataFactoryNotifications members
         #region Public

         /// <summary>
         /// Raised for a data change from any connected factory, without checking which one called.
         /// </summary>
         uint ITbxDataFactoryNotifications.DataChanged(object caller)
         {
            try
            {
               OnDataChanged( EventArgs.Empty );
            }
            finally
            {
               using( new PreventReentrancy() )
               {
                  if ( Marshal.IsComObject( caller ) )
                     Marshal.ReleaseComObject( caller );
               }
            }

            return( HResults.OK );
         }

         /// <summary>
         /// The caller and the factory type together decide which event is raised: channel names
         /// become QuantifiedNames, while event and media channel names are passed on as strings.
         /// In each case the general Changed event is raised before the specific Added event.
         /// </summary>
         uint ITbxDataFactoryNotifications.NewObjectsAvailable(object caller, FactoryType type, ref string[] names)
         {
            try
            {
               if ( caller == m_nativeChannelFactory )
               {
                  if( type == FactoryType.ftChannel )
                  {
                     QuantifiedName[] qualifiedNames = 
                        ( from n in names select new QuantifiedName( n ) ).ToArray();

                     // The cached list is only extended once it has been loaded; before that, the
                     // first ChannelNames read pulls the full list from the native factory.
                     if ( m_channelNamesRequested )
                     {
                        m_channelNames.AddRange( qualifiedNames );
                     }

                     OnChannelsChanged( EventArgs.Empty );
                     OnChannelsAdded( new NamesChangedEventArgs<QuantifiedName>( qualifiedNames ) );
                  }
               }
               else if ( caller == m_nativeEventsFactory )
               {
                  if( type == FactoryType.ftEvents)
                  {
                     OnEventsChanged( EventArgs.Empty );
                     OnEventsAdded( new NamesChangedEventArgs<string>( names ) );
                  }
               }
               else if ( caller == m_nativeMediaChannelFactory )
               {
                  if ( type == FactoryType.ftMediaChannel )
                  {
                     OnMediaChannelsChanged( EventArgs.Empty );
                     OnMediaChannelsAdded( new NamesChangedEventArgs<string>( names ) );
                  }
               }
            }
            finally
            {
               using( new PreventReentrancy() )
               {
                  if ( Marshal.IsComObject( caller ) )
                     Marshal.ReleaseComObject( caller );
               }
            }

            return( HResults.OK );
         }

         /// <summary>
         /// The mirror of NewObjectsAvailable for removals, with the same routing and event order.
         /// </summary>
         uint ITbxDataFactoryNotifications.ObjectsRemoved(object caller, FactoryType type, ref string[] names)
         {
            try
            {
               if ( caller == m_nativeChannelFactory )
               {
                  if( type == FactoryType.ftChannel )
                  {
                     QuantifiedName[] qualifiedNames = 
                        ( from n in names select new QuantifiedName( n ) ).ToArray();

                     if ( m_channelNamesRequested )
                     {
                        foreach( QuantifiedName name in qualifiedNames )
                        {
                           // List.Remove takes out the first equal entry only, and does nothing if
                           // the name is absent.
                           m_channelNames.Remove( name );
                        }
                     }

                     OnChannelsChanged( EventArgs.Empty );
                     OnChannelsRemoved( new NamesChangedEventArgs<QuantifiedName>( qualifiedNames ) );
                  }
               }
               else if ( caller == m_nativeEventsFactory )
               {
                  if( type == FactoryType.ftEvents)
                  {
                     OnEventsChanged( EventArgs.Empty );
                     OnEventsRemoved( new NamesChangedEventArgs<string>( names ) );
                  }
               }
               else if ( caller == m_nativeMediaChannelFactory )
               {
                  if ( type == FactoryType.ftMediaChannel )
                  {
                     OnMediaChannelsChanged( EventArgs.Empty );
                     OnMediaChannelsRemoved( new NamesChangedEventArgs<string>( names ) );
                  }
               }
            }
            finally
            {
               using( new PreventReentrancy() )
               {
                  if ( Marshal.IsComObject( caller ) )
                     Marshal.ReleaseComObject( caller );
               }
            }
            
            return( HResults.OK );
         }

         /// <summary>
         /// Forwards icon changes for the matching factory and type; channel names are converted to
         /// QuantifiedNames one by one into an array of the same length.
         /// </summary>
         uint ITbxDataFactoryNotifications.IconChanged(object caller, FactoryType type, ref string[] names)
         {
            try
            {
               if ( caller == m_nativeChannelFactory && type == FactoryType.ftChannel )
               {
                  QuantifiedName[] qualifiedNames = new QuantifiedName[names.Length];
                  
                  int i = 0;
                  foreach( var name in names )
                  {
                     qualifiedNames[i] = new QuantifiedName( name );
                     ++i;
                  }

                  OnChannelIconsChanged( new NamesChangedEventArgs<QuantifiedName>( qualifiedNames ) );
               }
               else if ( caller == m_nativeEventsFactory && type == FactoryType.ftEvents )
               {
                  OnEventIconsChanged( new NamesChangedEventArgs<string>( names ) );
               }
               else if ( caller == m_nativeChannelFactory && type == FactoryType.ftMediaChannel )
               {
                  OnMediaChannelIconsChanged( new NamesChangedEventArgs<string>( names ) );
               }
            }
            finally
            {
               using( new PreventReentrancy() )
               {
                  if ( Marshal.IsComObject( caller ) )
                     Marshal.ReleaseComObject( caller );
               }
            }

            return( HResults.OK );
         }

         #endregion
      #endregion

      #region Helpers
         #region Private

         /// <summary>
         /// Reconciles the local proxy table with the current outing's constant names (none when
         /// there is no outing). For example, with old entries A (proxy) and B (no proxy) and a new
         /// outing holding A and C: A is retargeted and reported as changed, B is removed, and C is
         /// added as a bare entry. Each name's general proxy is re-resolved.
         /// </summary>
         private void UpdateLocalConstantProxiesOnOutingChange()
         {
            List<string> statusChangedNames = new List<string>();
            List<string> removedNames = new List<string>();
            
            List<string> addedNames = null;
            IDataFactory<string, Constant, double> localConstants = null;
            // The outing wrapper must implement the constant factory interface here; its keys
            // become the starting list of candidate additions.
            if ( m_outing != null )
            {
               localConstants = m_outing as IDataFactory<string, Constant, double>;
               addedNames = new List<string>( localConstants.Keys );
            }
            else
            {
               addedNames = new List<string>();
            }

            // The keys are copied to an array because the loop removes entries from the table.
            string[] keys = new string[ m_constantProxiesLocal.Keys.Count ];
            m_constantProxiesLocal.Keys.CopyTo( keys, 0 );
            foreach( string key in keys )
            {
               // A key the new outing does not have: a handed-out proxy only loses its real
               // object, while a bare entry is dropped.
               if( !addedNames.Contains( key ) )
               {
                  if( m_constantProxiesLocal[ key ] != null )
                  {
                     if ( m_constantProxiesLocal[ key ].RealObject != null )
                     {
                        m_constantProxiesLocal[ key ].RealObject = null;
                        statusChangedNames.Add( key );
                     }
                  }
                  else
                  {
                     removedNames.Add( key );
                     m_constantProxiesLocal.Remove( key );
                  }
               }
               else if( m_constantProxiesLocal[ key ] != null )
               {
                  // A key the outing still has: a handed-out proxy is pointed at the new outing's
                  // constant and reported as changed.
                  m_constantProxiesLocal[ key ].RealObject = localConstants.GetData( key );
                  statusChangedNames.Add( key );
               }

               // Removed for every existing key, so after the loop addedNames holds only names
               // that are new to the table.
               addedNames.Remove( key );

               UpdateGeneralConstant( key );
            }

            // New names get bare entries; proxies are created later on request.
            foreach( string newName in addedNames )
            {
               m_constantProxiesLocal.Add( newName, null );
               UpdateGeneralConstant( newName );
            }

            // Reports removals, then additions, then status changes, each as a single event with
            // an array copy of the names.
            if ( removedNames.Count > 0 )
            {
               string[] removedNamesCopy = new string[ removedNames.Count ];
               removedNames.CopyTo( removedNamesCopy );

               OnConstantsRemoved( new NamesChangedEventArgs<string>( removedNamesCopy ) );
            }

            if ( addedNames.Count > 0 )
            {
               string[] addedNamesCopy = new string[ addedNames.Count ];
               addedNames.CopyTo( addedNamesCopy );

               OnConstantsAdded( new NamesChangedEventArgs<string>( addedNamesCopy ) );
            }

            if ( statusChangedNames.Count > 0 )
            {
               string[] statusChangedNamesCopy = new string[ statusChangedNames.Count ];
               statusChangedNames.CopyTo( statusChangedNamesCopy );

               OnConstantsStatusChanged( new NamesChangedEventArgs<string>( statusChangedNamesCopy ) );
            }
         }

         /// <summary>
         /// Reverses the hooks made in the Outing getter; does nothing when no outing wrapper
         /// exists.
         /// </summary>
         private void DropOutingEvents()
         {
            if ( m_outing != null )
            {
               var outingBlobs = m_outing as IDataFactory<string, Blob, Byte[]>;
               if ( outingBlobs != null )
               {
                  outingBlobs.Added -= BlobsAdded;
                  outingBlobs.IconsChanged -= BlobsIconsChanged;
                  outingBlobs.Removed -= BlobsRemoved;
                  outingBlobs.StatusChanged -= BlobsStatusChanged;
                  outingBlobs.Terminating -= BlobsTerminating;
               }

               var localConstants =  m_outing as IDataFactory<string, Constant, double>;
               if ( localConstants != null )
               {
                  localConstants.Added -= LocalConstantsAdded;
                  localConstants.IconsChanged -= ConstantsIconsChanged;
                  localConstants.Removed -= LocalConstantsRemoved;
                  localConstants.StatusChanged -= ConstantsStatusChanged;
                  localConstants.Terminating -= ConstantsTerminating;
               }
            }
         }

         /// <summary>
         /// Builds the tool type map once. It looks for a Tools folder under the application base,
         /// and otherwise under the InstallDir value of a registry key in HKEY_LOCAL_MACHINE. The
         /// two attribute types are loaded by name, and any load failure leaves the map empty. Each
         /// DLL in the folder that loads is checked for exactly one ContainsTools attribute; its
         /// Types list is filtered to types carrying exactly one Tool attribute.
         /// </summary>
         private static IDictionary<string, Assembly> ToolLocations
         {
            get
            {
               if ( m_toolLocations == null )
               {
                  m_toolLocations = new Dictionary<string, Assembly>();

                  string location = 
                     Path.Combine( AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Tools" );
                  // The registry lookup is only a fallback; when the folder exists under the
                  // application base, the registry is never read.
                  if( !Directory.Exists( location ) )
                  {
                     // OpenSubKey returns null when the key is missing, which leaves location
                     // pointing at the missing folder and yields an empty map.
                     RegistryKey key = Registry.LocalMachine.OpenSubKey( @"SOFTWARE\DordaVio\Pi Toolbox" );
                     if( key != null )
                     {
                        string piToolboxInstallDir = key.GetValue( "InstallDir" ) as string;
                        if ( piToolboxInstallDir != null )
                        {
                           location = Path.Combine( piToolboxInstallDir, "Tools" );
                        }
                     }
                  }

                  // When neither folder exists the empty map is still cached and returned from
                  // then on.
                  if( Directory.Exists( location ) )
                  {
                     Type containsToolsType = null;
                     Type toolType = null;
                     PropertyInfo toolsProperty = null;
                     try
                     {
                        // Loaded by name with throwOnError set, so a missing assembly or type
                        // throws one of the exceptions caught below and leaves the variables null.
                        containsToolsType = Type.GetType( "DordaVio.Toolbox.Tools.ContainsToolsAttribute,DordaVio.Toolbox", true );
                        toolType = Type.GetType( "DordaVio.Toolbox.Tools.ToolAttribute,DordaVio.Toolbox", true );
                        toolsProperty = containsToolsType.GetProperty( "Types", 
                           BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty );
                     }
                     catch( BadImageFormatException )
                     {
                     }
                     catch( FileLoadException )
                     {
                     }
                     catch( FileNotFoundException )
                     {
                     }
                     catch( TypeLoadException )
                     {
                     }
                     catch( System.Reflection.TargetInvocationException )
                     {
                     }

                     // All three are needed for the scan below; if any is missing the map stays
                     // empty.
                     if( containsToolsType != null && toolType != null
                         && toolsProperty != null )
                     {
                        DirectoryInfo locationInfo = null;
                        try 
                        {
                           locationInfo = new DirectoryInfo( location );
                        }
                        catch( System.Security.SecurityException )
                        {
                        }

                        if ( locationInfo != null )
                        {
                           // GetFiles lists the DLLs in the folder; subfolders are not searched.
                           FileInfo[] dlls = locationInfo.GetFiles( "*.dll" );
                           List<Assembly> assemblies = new List<Assembly>();
                           foreach( FileInfo dll in dlls )
                           {
                              Assembly assembly = null;
                              try
                              {
                                 // A DLL that cannot be loaded (missing dependency, not a .NET
                                 // assembly, no permission) is skipped and the scan continues.
                                 assembly = Assembly.LoadFrom( dll.FullName );
                              }
                              catch( FileNotFoundException )
                              {
                              }
                              catch ( FileLoadException )
                              {
                              }
                              catch( BadImageFormatException )
                              {
                              }
                              catch( System.Security.SecurityException )
                              {
                              }
                              catch( ArgumentException )
                              {
                              }
                              if ( assembly != null )
                              {
                                 assemblies.Add( assembly );
                              }
                           }

                           foreach( Assembly assembly in assemblies )
                           {
                              object[] containsToolsAttributes = assembly.GetCustomAttributes( containsToolsType, true );
                              // An assembly is considered only when it carries exactly one
                              // ContainsTools attribute.
                              if( containsToolsAttributes.Length == 1 )
                              {
                                 IEnumerable<Type> toolTypes = toolsProperty.GetValue( containsToolsAttributes[ 0 ] ) as IEnumerable<Type>;
                                 if ( toolTypes != null )
                                 {
                                    foreach( Type type in toolTypes )
                                    {
                                       // A listed type must itself carry exactly one Tool
                                       // attribute to count as a tool.
                                       if( type.GetCustomAttributes( toolType, true ).Length == 1 )
                                       {
                                          string typeString = type.ToString();
                                          // The first assembly scanned wins when two define a type
                                          // with the same name.
                                          if ( !m_toolLocations.ContainsKey( typeString ) )
                                          {
                                             m_toolLocations.Add( typeString, assembly );
                                          }
                                       }
                                    }
                                 }
                              }
                           }
                        }
                     }
                  }
               }

               return m_toolLocations;
            }
         }

         /// <summary>
         /// Reconciles loaded tool factories with the requested type names. Current factories and
         /// metric proxies are parked as unused, then each requested type either reclaims its
         /// existing factory or is created from ToolLocations. Reclaimed names keep their proxies
         /// and are retargeted; names left unused are removed, or, if a proxy was handed out, kept
         /// with no real object. Finally one event per kind is raised, then MetricsChanged once.
         /// </summary>
         private void ReviewTools( IEnumerable<string> types )
         {
            Dictionary<string, IDataFactory<QuantifiedName, Metric, Scalar>> unusedMetricDataFactories =
               new Dictionary<string, IDataFactory<QuantifiedName, Metric, Scalar>>();

            // Existing factories are keyed by their runtime type name, the same form used in the
            // requested list and in ToolLocations.
            foreach( var metricDataFactory in m_metricDataFactories )
            {
               unusedMetricDataFactories.Add( 
                  metricDataFactory.GetType().ToString(), metricDataFactory );
            }

            m_metricDataFactories.Clear();

            // The whole table is moved aside; names are moved back into the new table as factories
            // claim them.
            Dictionary<QuantifiedName, MetricProxy> unusedMetricProxies =
               m_metricProxies;
            m_metricProxies = new Dictionary<QuantifiedName, MetricProxy>();

            List<QuantifiedName> addedNames = new List<QuantifiedName>();
            List<QuantifiedName> removedNames = new List<QuantifiedName>();
            List<QuantifiedName> changedNames = new List<QuantifiedName>();

            // Processing follows the list order, so the first type to provide a name claims it and
            // its metric becomes the proxy's target.
            foreach( string type in types )
            {
               // A factory already loaded is kept as it is: no new instance and no rehooking,
               // since its handlers are still attached.
               if( unusedMetricDataFactories.ContainsKey( type ) )
               {
                  // Just move it to the m_metricDataFactories list

                  IDataFactory<QuantifiedName, Metric, Scalar> dataFactory =
                     unusedMetricDataFactories[ type ];

                  m_metricDataFactories.Add( dataFactory );
                  unusedMetricDataFactories.Remove( type );

                  foreach( QuantifiedName name in dataFactory.Keys )
                  {
                     if( !m_metricProxies.ContainsKey( name ) )
                     {
                        MetricProxy dataProxy;
                        if ( unusedMetricProxies.TryGetValue( name, out dataProxy ) )
                        {
                           m_metricProxies.Add( name, dataProxy );
                           unusedMetricProxies.Remove( name );

                           if ( dataProxy != null )
                           {
                              Metric metric = dataFactory.GetData( name );

                              // A proxy is reported as changed only when its target actually
                              // differs, which avoids events for unchanged metrics.
                              if ( dataProxy.RealObject == null ||
                                 dataProxy.RealObject != metric )
                              {
                                 changedNames.Add( name );
                                 dataProxy.RealObject = metric;
                              }
                           }
                           else
                           {
                              changedNames.Add( name );
                           }
                        }
                     }
                  }
               }
               else
               {
                  // Types not found among the scanned tool assemblies are skipped silently.
                  if( ToolLocations.ContainsKey( type ) )// Instantiate it and add it to m_metricDataFactories
                  {
                     Type toolType = ToolLocations[ type ].GetType( type );
               
                     object dataFactoryObject = null;
                     try
                     {
                        // A type that cannot be created (no public parameterless constructor, or a
                        // constructor that throws) is skipped.
                        dataFactoryObject = Activator.CreateInstance( toolType );
                     }
                     catch( System.Reflection.TargetInvocationException )
                     {
                     }
                     catch( System.MethodAccessException )
                     {
                     }
                     catch( System.MissingMethodException )
                     {
                     }
                     catch( System.MemberAccessException )
                     {
                     }
                     catch( System.TypeLoadException )
                     {
                     }
               
                     if ( dataFactoryObject != null )
                     {
                        // Objects that are not metric factories are disposed below and not kept.
                        var dataFactory = dataFactoryObject as IDataFactory<QuantifiedName, Metric, Scalar>;
                        if ( dataFactory != null )
                        {
                           // The factory is given this data selection before its Keys are read,
                           // since the names it reports may depend on it.
                           dataFactory.DataSelection = this;
                           foreach( QuantifiedName name in dataFactory.Keys )
                           {
                              if( !m_metricProxies.ContainsKey( name ) )
                              {
                                 if( unusedMetricProxies.ContainsKey( name ) )
                                 {
                                    MetricProxy dataProxy = 
                                       unusedMetricProxies[ name ];
                                       
                                    m_metricProxies.Add( name, dataProxy );
                                    unusedMetricProxies.Remove( name );

                                    if ( dataProxy != null )
                                    {
                                       Metric metric = dataFactory.GetData( name );

                                       if ( dataProxy.RealObject == null ||
                                          dataProxy.RealObject != metric )
                                       {
                                          changedNames.Add( name );
                                          dataProxy.RealObject = metric;
                                       }
                                    }
                                    else
                                    {
                                       changedNames.Add( name );
                                    }
                                 }
                                 else // This is a new one
                                 {
                                    // A name never seen before starts with no proxy and is
                                    // reported as added.
                                    m_metricProxies.Add( name, null );
                                    addedNames.Add( name );
                                 }
                              }
                           }

                           // Hooked after the initial names have been taken, so its own later
                           // additions and removals go through MetricsAdded and MetricsRemoved.
                           dataFactory.Added += MetricsAdded;
                           dataFactory.IconsChanged += MetricIconsChanged;
                           dataFactory.Removed += MetricsRemoved;
                           dataFactory.StatusChanged += MetricsStatusChanged;
                           dataFactory.Terminating += MetricsTerminating;

                           m_metricDataFactories.Add( dataFactory );
                        }
                        else
                        {
                           // The created object is disposed when it does not implement the metric
                           // factory interface, so no instance is left behind.
                           var disposableObject = dataFactoryObject as IDisposable;
                           if ( disposableObject != null )
                              disposableObject.Dispose();
                        }
                     }
                  }
               }
            }

            // Names no requested tool provides any more: bare entries disappear, while handed-out
            // proxies stay in the table with no real object so clients keep valid objects.
            foreach( var metricProxy in unusedMetricProxies )
            {
               if( metricProxy.Value == null )
               {
                  removedNames.Add( metricProxy.Key );
               }
               else
               {
                  changedNames.Add( metricProxy.Key );
                  m_metricProxies.Add( metricProxy.Key, metricProxy.Value );
                  metricProxy.Value.RealObject = null;
               }
            }

            // Factories whose type was not requested are unhooked and disposed; unlike RemoveTool,
            // their DataSelection is not reset here.
            foreach( var dataFactory in unusedMetricDataFactories.Values )
            {
               dataFactory.Added -= MetricsAdded;
               dataFactory.Removed -= MetricsRemoved;
               dataFactory.IconsChanged -= MetricIconsChanged;
               dataFactory.StatusChanged -= MetricsStatusChanged;
               dataFactory.Terminating -= MetricsTerminating;

               IDisposable disposableObject = dataFactory as IDisposable;
               if ( disposableObject != null )
                  disposableObject.Dispose();
            }

            // One MetricsChanged at the end covers any mix of added, removed and changed names.
            bool changed = false;

            if ( addedNames.Count > 0 )
            {
               changed = true;
               OnMetricsAdded( new NamesChangedEventArgs<QuantifiedName>( addedNames.ToArray() ) );
            }

            if ( removedNames.Count > 0 )
            {
               changed = true;
               OnMetricsRemoved( new NamesChangedEventArgs<QuantifiedName>( removedNames.ToArray() ) );
            }

            // Changed names get both a status and an icon event, since the new target's icon may
            // differ too.
            if ( changedNames.Count > 0 )
            {
               changed = true;
               QuantifiedName[] namesArray = changedNames.ToArray();
               OnMetricsStatusChanged( new NamesChangedEventArgs<QuantifiedName>( namesArray ) );
               OnMetricIconsChanged( new NamesChangedEventArgs<QuantifiedName>( namesArray ) );
            }

            if ( changed )
            {
               OnMetricsChanged( EventArgs.Empty );
            }
         }

         /// <summary>
         /// Used by Dispose: removes every loaded factory and empties the list.
         /// </summary>
         private void ClearTools()
         {
            foreach( var metricDataFactory in m_metricDataFactories )
            {
               RemoveTool( metricDataFactory );
            }
            m_metricDataFactories.Clear();
         }

         /// <summary>
         /// Detaches a factory completely: clears its DataSelection, removes all five handlers and
         /// disposes it if it is disposable.
         /// </summary>
         private void RemoveTool( IDataFactory<QuantifiedName, Metric, Scalar> factory )
         {
            factory.DataSelection = null;
            factory.Added -= MetricsAdded;
            factory.IconsChanged -= MetricIconsChanged;
            factory.Removed -= MetricsRemoved;
            factory.StatusChanged -= MetricsStatusChanged;
            factory.Terminating -= MetricsTerminating;            

            IDisposable disposableObject = factory as IDisposable;
            if ( disposableObject != null )
               disposableObject.Dispose();
         }

         #endregion
      #endregion

      #region Data Access
            
         #region Blobs

         /// <summary>
         /// Reads m_outing directly, so it is empty until something has created the outing wrapper
         /// through the Outing property.
         /// </summary>
         public override ReadOnlyCollection<string> BlobNames
         {
            get 
            { 
               ReadOnlyCollection<string> blobNames = null;

               if ( m_outing != null )
               {
                  blobNames = ( m_outing as IDataFactory<string, Blob, Byte[]> ).Keys;
               }
               else
               {
                  blobNames = new ReadOnlyCollection<string>( new string[ 0 ] );
               }             

               return blobNames;
            }
         }

         /// <summary>
         /// Like BlobNames, false when the outing wrapper has not been created yet.
         /// </summary>
         protected override bool ContainsBlob( string key )
         {
            bool contains = false;

            if ( m_outing != null )
            {
               contains = ( m_outing as IDataFactory<string, Blob, Byte[]> ).Contains( key );
            }

            return contains;
         }

         public override Blob GetBlob( string name )
         {
            // Reading Outing creates the outing wrapper if needed, so m_outing is set when checked
            // below; the local itself is not used.
            Outing outing = Outing;

            Blob blob = null;

            if ( m_outing != null )
            {
               blob = ( m_outing as IDataFactory<string, Blob, Byte[]> ).GetData( name );
            }

            return blob;
         }

         protected override Icon GetBlobIcon( string key )
         {
            Outing outing = Outing;

            Icon icon = null;

            if ( m_outing != null )
            {
               icon = ( m_outing as IDataFactory<string, Blob, Byte[]> ).GetIcon( key );
            }

            return icon;
         }

         protected override DataState GetBlobState( string key )
         {
            Outing outing = Outing;

            DataState state = DataState.NoData;

            if ( m_outing != null )
            {
               state = ( m_outing as IDataFactory<string, Blob, Byte[]> ).GetState( key );
            }

            return state;
         }

         protected override DataAvailability GetBlobAvailability( string key )
         {
            Outing outing = Outing;

            DataAvailability availability = DataAvailability.NotAvailable;

            if ( m_outing != null )
            {
               availability = ( m_outing as IDataFactory<string, Blob, Byte[]> ).GetAvailability( key );
            }

            return availability;
         }

         #endregion

         #region Constants

         /// <summary>
         /// The union of local and global names; a name defined in both appears once, because the
         /// dictionary is used as a set.
         /// </summary>
         public override ReadOnlyCollection<string> ConstantNames
         {
            get 
            { 
               Dictionary<string, bool> names = new Dictionary<string, bool>();

               if ( m_outing != null )
               {
                  foreach( string name in ( m_outing as IDataFactory<string, Constant, double> ).Keys )
                  {
                     names[name] = true;
                  }
               }

               GetADM();

               if( m_adm != null )
               {
                  foreach( string name in m_adm.Constants.Keys )
                  {
                     names[name] = true;
                  }
               }

               string[] namesArray = new string[ names.Keys.Count ];
               names.Keys.CopyTo( namesArray, 0 );
               return new ReadOnlyCollection<string>( namesArray );
            }
         }

         /// <summary>
         /// Names from the outing only, empty when the outing wrapper has not been created.
         /// </summary>
         public override ReadOnlyCollection<string> LocalConstantNames
         {
            get 
            { 
               Dictionary<string, bool> names = new Dictionary<string, bool>();

               if ( m_outing != null )
               {
                  foreach( string name in ( m_outing as IDataFactory<string, Constant, double> ).Keys )
                  {
                     names[name] = true;
                  }
               }

               string[] namesArray = new string[ names.Keys.Count ];
               names.Keys.CopyTo( namesArray, 0 );
               return new ReadOnlyCollection<string>( namesArray );
            }
         }

         /// <summary>
         /// Names from the ADM only; GetADM is called first so the ADM is hooked before it is read.
         /// </summary>
         public override ReadOnlyCollection<string> GlobalConstantNames
         {
            get 
            { 
               Dictionary<string, bool> names = new Dictionary<string, bool>();

               GetADM();

               if( m_adm != null )
               {
                  foreach( string name in m_adm.Constants.Keys )
                  {
                     names[name] = true;
                  }
               }

               string[] namesArray = new string[ names.Keys.Count ];
               names.Keys.CopyTo( namesArray, 0 );
               return new ReadOnlyCollection<string>( namesArray );
            }
         }

         /// <summary>
         /// True when the outing has the name, otherwise when the ADM has it.
         /// </summary>
         protected override bool ContainsConstant( string key )
         {
            bool contains = false;

            if ( m_outing != null )
            {
               contains = ( m_outing as IDataFactory<string, Constant, double> ).Contains( key );
            }

            GetADM();

            if ( !contains && m_adm != null )
            {
               contains = m_adm.Constants.Contains( key );
            }

            return contains;
         }

         protected override Icon GetConstantIcon( string key )
         {
            Icon icon = null;

            if ( m_outing != null )
            {
               icon = ( m_outing as IDataFactory<string, Constant, double> ).GetIcon( key );
            }

            GetADM();

            // The global icon is used only when the outing gave none.
            if ( icon == null && m_adm != null )
            {
               icon = m_adm.Constants.GetIcon( key );
            }

            return icon;
         }

         protected override DataState GetConstantState( string key )
         {
            DataState state = DataState.NoData;

            if ( m_outing != null )
            {
               state = ( m_outing as IDataFactory<string, Constant, double> ).GetState( key );
            }

            GetADM();

            // The ADM is asked only when the outing reports NoData, so a local constant's state
            // takes precedence.
            if ( state == DataState.NoData && m_adm != null )
            {
               state = m_adm.Constants.GetState( key );
            }

            return state;
         }

         /// <summary>
         /// Only the outing's constants are consulted; a name found only in the ADM reports
         /// NotAvailable.
         /// </summary>
         protected override DataAvailability GetConstantAvailability( string key )
         {
            DataAvailability availability = DataAvailability.NotAvailable;

            if ( m_outing != null )
            {
               availability = ( m_outing as IDataFactory<string, Constant, double> ).GetAvailability( key );
            }

            return availability;
         }

         /// <summary>
         /// Returns the general proxy, which follows the local constant when it resolves and the
         /// global one otherwise. For a new name the proxy is created and resolved, then the name
         /// goes through GlobalConstantsAdded with this as sender, registering it in the global
         /// table and raising ConstantsAdded if that table did not know it.
         /// </summary>
         public override Constant GetConstant( string name )
         {
            GetADM();
            // Read only to make sure the outing wrapper, and with it the local constant table,
            // exists before resolving.
            Outing outing = Outing;

            ConstantProxy constantProxy = null;
            if (m_constantProxiesGeneral.ContainsKey(name))
            {
               constantProxy = m_constantProxiesGeneral[name];
               if (constantProxy == null)
               {
                  constantProxy = new ConstantProxy(name, this);
                  m_constantProxiesGeneral[name] = constantProxy;
               }

               if (constantProxy.RealObject == null)
               {
                  UpdateGeneralConstant(name);
               }
            }
            else
            {
               constantProxy = new ConstantProxy(name, this);
               m_constantProxiesGeneral.Add(name, constantProxy);
               UpdateGeneralConstant(name);
               // For example, with K only in the outing: UpdateGeneralConstant points the proxy at
               // the local K, then this call adds a bare global K and reports K as added, while
               // the general proxy stays on the local constant.
               GlobalConstantsAdded( this, 
                  new NamesChangedEventArgs<string>( new string[] { name } ) );
            }

            return constantProxy;
         }

         /// <summary>
         /// Returns the proxy from the global table, creating one for a bare entry and resolving it
         /// against the ADM when it has no real object yet.
         /// </summary>
         public override Constant GetGlobalConstant( string name )
         {
            GetADM();

            ConstantProxy constantProxy = null;
            if ( m_constantProxiesGlobal.ContainsKey( name ) )
            {
               constantProxy = m_constantProxiesGlobal[ name ];
               if( constantProxy == null )
               {
                  constantProxy = new ConstantProxy( name, this );
                  m_constantProxiesGlobal[ name ] = constantProxy;
               }

               if( constantProxy.RealObject == null )
               {
                  // Resolves against the ADM, re-resolves the general proxy of the same name and
                  // reports the status change.
                  constantProxy.RealObject = GetRealConstant( name, false );
                  UpdateGeneralConstant( name );
                  OnConstantsStatusChanged( new NamesChangedEventArgs<string>( 
                     new string[] { name } ) );
               }
            }
            else
            {
               constantProxy = new ConstantProxy( name, this );
               m_constantProxiesGlobal.Add( name, constantProxy );
               // An unknown name is announced as if the ADM had added it, and any general proxy of
               // that name is updated as part of that.
               GlobalConstantsAdded( this, 
                  new NamesChangedEventArgs<string>( new string[] { name } ) );
            }

            return constantProxy;
         }

         /// <summary>
         /// Looks the name up in the outing's constants when isLocal is true, otherwise in the
         /// ADM's; returns null when that source is absent or lacks the name.
         /// </summary>
         private Constant GetRealConstant( string name, bool isLocal )
         {
            Constant realConstant = null;
            if( isLocal )
            {
               if ( m_outing != null )
               {
                  realConstant = ( m_outing as IDataFactory<string, Constant, double> ).GetData( name );
               }
            }
            else
            {
               GetADM();
               if ( m_adm != null )
               {
                  realConstant = m_adm.Constants.GetData(name);
               }
            }

            return realConstant;
         }

         /// <summary>
         /// Does nothing unless a general proxy for the name was handed out. Missing local or
         /// global proxies are created on the way, and a status change is raised when one of them
         /// gains a real object.
         /// </summary>
         private void UpdateGeneralConstant( string name )
         {
            if( m_constantProxiesGeneral.ContainsKey( name )
               && m_constantProxiesGeneral[ name ] != null )
            {
               // First let's set this to null in case the general proxy is not
               // available (something went wrong).
               m_constantProxiesGeneral[ name ].RealObject = null;

               // The local dictionary is consulted first. When the local constant has no real
               // object, the global dictionary is consulted next.
               if( m_constantProxiesLocal.ContainsKey( name ) )
               {
                  ConstantProxy localConstant = m_constantProxiesLocal[ name ];
                  if( localConstant == null )
                  {
                     localConstant = new ConstantProxy( name, this );
                     m_constantProxiesLocal[ name ] = localConstant;
                  }
                  if ( localConstant.RealObject == null )
                  {
                     localConstant.RealObject = GetRealConstant( name, true );
                     OnConstantsStatusChanged( 
                        new NamesChangedEventArgs<string>( new string[] { name } ) );
                  }
                  // Returning here keeps the general proxy on the local constant, so the global
                  // branch below is skipped.
                  if( localConstant.RealObject != null )
                  {
                     m_constantProxiesGeneral[ name ].RealObject = localConstant.RealObject;
                     return;
                  }
               }
               if( m_constantProxiesGlobal.ContainsKey( name ) )
               {
                  ConstantProxy globalConstant = m_constantProxiesGlobal[ name ];
                  if( globalConstant == null )
                  {
                     globalConstant = new ConstantProxy( name, this );
                     m_constantProxiesGlobal[ name ] = globalConstant;
                  }
                  if ( globalConstant.RealObject == null )
                  {
                     globalConstant.RealObject = GetRealConstant( name, false );
                     OnConstantsStatusChanged( 
                        new NamesChangedEventArgs<string>( new string[] { name } ) );
                  }
                  if( globalConstant.RealObject != null )
                  {
                     m_constantProxiesGeneral[ name ].RealObject = globalConstant.RealObject;
                  }
               }
            }
         }

         /// <summary>
         /// Returns the proxy from the local table, mirroring GetGlobalConstant but resolving
         /// against the outing.
         /// </summary>
         public override Constant GetLocalConstant( string name )
         {
            Outing outing = Outing;

            ConstantProxy constantProxy = null;
            if (m_constantProxiesLocal.ContainsKey(name))
            {
               constantProxy = m_constantProxiesLocal[name];

               if( constantProxy == null )
               {
                  constantProxy = new ConstantProxy( name, this );
                  m_constantProxiesLocal[ name ] = constantProxy;
               }

               if ( constantProxy.RealObject == null )
               {
                  constantProxy.RealObject = GetRealConstant( name, true );
                  // The general proxy is re-resolved because a local constant takes precedence
                  // over the global one.
                  UpdateGeneralConstant( name );
                  OnConstantsStatusChanged( 
                     new NamesChangedEventArgs<string>( new string[] { name } ) );
               }
            }
            else
            {
               constantProxy = new ConstantProxy( name, this );
               m_constantProxiesLocal.Add( name, constantProxy );
               // An unknown name goes through the local add path, which records it and updates any
               // general proxy of that name.
               LocalConstantsAdded( this,  
                  new NamesChangedEventArgs<string>( new string[] { name } ) );
            }

            return constantProxy;
         }
         
         #endregion

         #region Channels

         /// <summary>
         /// Reads the native names once, using a 1-based index and skipping items that fail. If the
         /// native call fails, the flag is still set and the list stays empty until notifications
         /// add names. Returns null-safe, unchanging data only as long as no notification arrives.
         /// </summary>
         public override ReadOnlyCollection<QuantifiedName> ChannelNames
         {
            get 
            {
               if ( !m_channelNamesRequested && m_nativeChannelFactory != null )
               {
                  // Set before the native call, so a failed read is not retried.
                  m_channelNamesRequested = true;

                  using( new PreventReentrancy() )
                  {
                     ITbxDataNames names;
                     if ( HResults.Succeeded(
                        m_nativeChannelFactory.get_Names( out names ) ) )
                     {
                        int count;

                        names.get_Count( out count );
                        // The native name collection is indexed from 1 to count inclusive.
                        for( int i = 1; i <= count; ++i )
                        {
                           string newName;
                           if( HResults.Succeeded( names.Item( i, out newName ) ) )
                           {
                              m_channelNames.Add( new QuantifiedName( newName ) );
                           }
                        }
                     }
                  }
               }

               // ReadOnlyCollection wraps the list instead of copying it, so callers see later
               // changes from notifications.
               return ( new ReadOnlyCollection<QuantifiedName>( m_channelNames ) );
            }
         }

         /// <summary>
         /// A linear scan, which also loads the names on first use.
         /// </summary>
         protected override bool ContainsChannel( QuantifiedName key )
         {
            bool contains = false;

            foreach( QuantifiedName name in ChannelNames )
            {
               if( key == name )
               {
                  contains = true;
                  break;
               }
            }

            return contains;
         }

         /// <summary>
         /// Returns the cached channel for the name or wraps a new native channel and caches it.
         /// Returns null, caching nothing, when the native call fails or the wrapper has been
         /// disposed.
         /// </summary>
         public override Channel GetChannel( QuantifiedName name)
         {
            TbxChannel channel = null;

            if ( m_channelCache.ContainsKey( name ) )
            {
               channel = m_channelCache[ name ];
            }
            else if ( m_nativeChannelFactory != null )
            {
               using( new PreventReentrancy() )
               {
                  ITbxChannel nativeChannel;
                  if ( HResults.Succeeded(
                     m_nativeChannelFactory.GetChannel( name.ToString(), out nativeChannel ) ) )
                  {
                     channel = new TbxChannel( this, nativeChannel );
                     // The channel leaves the cache through this handler when its last client goes
                     // away.
                     channel.NoMoreClients += channel_NoMoreClients;
                     m_channelCache.Add( name, channel );
                  }
               }
            }

            return channel;
         }

         /// <summary>
         /// Gets the icon handle from the native picture and clones it into a managed Icon; null
         /// when either native call fails.
         /// </summary>
         protected override Icon GetChannelIcon( QuantifiedName key )
         {
            Icon icon = null;

            if ( m_nativeChannelFactory != null )
            {
               using( new PreventReentrancy() )
               {
                  IPicture nativeIcon;
                  IntPtr iconHandle;
                  if ( HResults.Succeeded(
                     m_nativeChannelFactory.GetIcon( key.ToString(), out nativeIcon ) ) &&
                     HResults.Succeeded( nativeIcon.get_Handle( out iconHandle ) ) )
                  {
                     // The icon is a copy, so it stays valid once the picture is released.
                     icon = (Icon)Icon.FromHandle( iconHandle ).Clone();
                  }
               }
            }

            return icon;
         }

         /// <summary>
         /// Asks the native factory for the channel each time instead of using the cache, so the
         /// state is current even for channels never handed out.
         /// </summary>
         protected override DataState GetChannelState( QuantifiedName key )
         {
            DataState state = DataState.NoData;

            if ( m_nativeChannelFactory != null )
            {
               using( new PreventReentrancy() )
               {
                  ITbxChannel nativeChannel;
                  if( HResults.Succeeded(
                     m_nativeChannelFactory.GetChannel( key.ToString(), out nativeChannel ) ) )
                  {
                     nativeChannel.get_DataState( out state );
                  }
               }
            }

            return state;
         }

         /// <summary>
         /// Reports NotAvailable unless the native channel also supports ITbxData2.
         /// </summary>
         protected override DataAvailability GetChannelAvailability( QuantifiedName key )
         {
            DataAvailability availability = DataAvailability.NotAvailable;
            
            if ( m_nativeChannelFactory != null )
            {
               using( new PreventReentrancy() )
               {
                  ITbxChannel nativeChannel;
                  if( HResults.Succeeded(
                     m_nativeChannelFactory.GetChannel( key.ToString(), out nativeChannel ) ) &&
                     nativeChannel is ITbxData2 )
                  {
                     (nativeChannel as ITbxData2).get_AvailabilityState( out availability );
                  }
               }
            }

            return availability;
         }

         /// <summary>
         /// Removes the channel by its own Name, which must equal the key used by GetChannel, then
         /// disposes it.
         /// </summary>
         private void channel_NoMoreClients(object sender, EventArgs e)
         {
            TbxChannel channel = ( sender as TbxChannel );
            channel.NoMoreClients -= channel_NoMoreClients;
            m_channelCache.Remove( channel.Name );
            channel.Dispose();
         }

         #endregion

         #region Media Channels

         /// <summary>
         /// Queried from the native factory on every call, with no cache. A failed count throws
         /// InvalidOperationException; a failed item leaves null at its position, for example count
         /// 3 with item 2 failing gives [a, null, c].
         /// </summary>
         public override ReadOnlyCollection<string> MediaChannelNames
         {
            get 
            {
               string[] names = new string[ 0 ];
               if ( m_nativeMediaChannelFactory != null )
               {
                  using( new PreventReentrancy() )
                  {
                     ITbxDataNames tbxDataNames = null;
                     if ( HResults.Succeeded(
                        m_nativeMediaChannelFactory.get_Names( out tbxDataNames ) ) )
                     {
                        int count = 0;
                        // The count is checked here because the array below is sized from it.
                        if( HResults.Failed( tbxDataNames.get_Count( out count ) ) )
                        {
                           throw new InvalidOperationException();
                        }
                        names = new string[ count ];
                        for( int i = 1; i <= count; i++ )
                        {
                           string name;
                           if ( HResults.Succeeded( tbxDataNames.Item( i, out name ) ) )
                           {
                              // Shifts the 1-based native index to the 0-based array slot.
                              names[ i - 1 ] = name;
                           }
                        }
                     }
                  }
               }

               return new ReadOnlyCollection<string>( names );
            }
         }

         /// <summary>
         /// Fetches the full name list from the native factory on each call.
         /// </summary>
         protected override bool ContainsMediaChannel( string key )
         {
            return MediaChannelNames.Contains( key );
         }

         /// <summary>
         /// Same caching rule as GetChannel, keyed by the plain string name.
         /// </summary>
         public override MediaChannel GetMediaChannel( string name )
         {
            TbxMediaChannel mediaChannel = null;
            if ( m_mediaChannelCache.ContainsKey( name ) )
            {
               mediaChannel = m_mediaChannelCache[ name ];
            }
            else if ( m_nativeMediaChannelFactory != null )
            {
               using( new PreventReentrancy() )
               {
                  ITbxMediaChannel nativeChannel;
                  if ( HResults.Succeeded(
                     m_nativeMediaChannelFactory.GetMediaChannel( name, out nativeChannel ) ) )
                  {
                     mediaChannel = new TbxMediaChannel( this, nativeChannel );
                     mediaChannel.NoMoreClients += mediaChannel_NoMoreClients;
                     m_mediaChannelCache.Add( name, mediaChannel );
                  }
               }
            }

            return mediaChannel;
         }

         /// <summary>
         /// Same clone-from-handle approach as GetChannelIcon, for media channels.
         /// </summary>
         protected override Icon GetMediaChannelIcon( string key )
         {
            Icon icon = null;

            if ( m_nativeMediaChannelFactory != null )
            {
               using( new PreventReentrancy() )
               {
                  IPicture nativeIcon;
                  IntPtr iconHandle;
                  if ( HResults.Succeeded(
                     m_nativeMediaChannelFactory.GetIcon( key, out nativeIcon ) ) &&
                     HResults.Succeeded( nativeIcon.get_Handle( out iconHandle ) ) )
                  {
                     icon = (Icon)Icon.FromHandle( iconHandle ).Clone();
                  }
               }
            }

            return icon;
         }

         /// <summary>
         /// Queries a fresh native media channel, not the cache.
         /// </summary>
         protected override DataState GetMediaChannelState( string key )
         {
            DataState state = DataState.NoData;

            if ( m_nativeMediaChannelFactory != null )
            {
               using( new PreventReentrancy() )
               {
                  ITbxMediaChannel nativeChannel;
                  if( HResults.Succeeded(
                     m_nativeMediaChannelFactory.GetMediaChannel( key, out nativeChannel ) ) )
                  {
                     nativeChannel.get_DataState( out state );
                  }
               }
            }

            return state;
         }

         /// <summary>
         /// NotAvailable unless the native media channel supports ITbxData2.
         /// </summary>
         protected override DataAvailability GetMediaChannelAvailability( string key )
         {
            DataAvailability availability = DataAvailability.NotAvailable;

            if ( m_nativeMediaChannelFactory != null )
            {
               using( new PreventReentrancy() )
               {
                  ITbxMediaChannel nativeChannel;
                  if( HResults.Succeeded(
                     m_nativeMediaChannelFactory.GetMediaChannel( key, out nativeChannel ) ) &&
                     nativeChannel is ITbxData2 )
                  {
                     ( nativeChannel as ITbxData2 ).get_AvailabilityState( out availability );
                  }
               }
            }

            return availability;
         }

         /// <summary>
         /// Same removal and disposal rule as channel_NoMoreClients, for media channels.
         /// </summary>
         private void mediaChannel_NoMoreClients(object sender, EventArgs e)
         {
            TbxMediaChannel channel = ( sender as TbxMediaChannel );
            channel.NoMoreClients -= mediaChannel_NoMoreClients;
            m_mediaChannelCache.Remove( channel.Name );
            channel.Dispose();
         }

         #endregion

         #region Events

         /// <summary>
         /// Like MediaChannelNames, but the count HRESULT is not checked, and items whose read
         /// fails stay null.
         /// </summary>
         public override ReadOnlyCollection<string> EventNames
         {
            get 
            {
               string[] names = new string[ 0 ];
               if ( m_nativeEventsFactory != null )
               {
                  using( new PreventReentrancy() )
                  {
                     ITbxDataNames tbxDataNames = null;
                     if ( HResults.Succeeded(
                        m_nativeEventsFactory.get_Names( out tbxDataNames ) ) )
                     {
                        int count = 0;
                        tbxDataNames.get_Count( out count );
                        names = new string[ count ];
                        for( int i = 1; i <= count; i++ )
                        {
                           string name;
                           if ( HResults.Succeeded( tbxDataNames.Item( i, out name ) ) )
                           {
                              names[ i - 1 ] = name;
                           }
                        }
                     }
                  }
               }

               return new ReadOnlyCollection<string>( names );
            }
         }

         /// <summary>
         /// A linear scan over a fresh name list from the native factory.
         /// </summary>
         protected override bool ContainsEvent( string key )
         {
            bool contains = false;

            foreach( var name in EventNames )
            {
               if( key == name )
               {
                  contains = true;
                  break;
               }
            }

            return contains;
         }

         /// <summary>
         /// Same clone-from-handle approach as the other icon getters, for event sets.
         /// </summary>
         protected override Icon GetEventIcon( string key )
         {
            Icon icon = null;

            if ( m_nativeEventsFactory != null )
            {
               using( new PreventReentrancy() )
               {
                  IPicture nativeIcon;
                  IntPtr iconHandle;
                  if ( HResults.Succeeded(
                     m_nativeEventsFactory.GetIcon( key, out nativeIcon ) ) &&
                     HResults.Succeeded( nativeIcon.get_Handle( out iconHandle ) ) )
                  {
                     icon = (Icon)Icon.FromHandle( iconHandle ).Clone();
                  }
               }
            }

            return icon;
         }

         /// <summary>
         /// Reads the state from a freshly fetched native event set.
         /// </summary>
         protected override DataState GetEventState( string key )
         {
            DataState state = DataState.NoData;

            if ( m_nativeEventsFactory != null )
            {
               using( new PreventReentrancy() )
               {
                  ITbxEventSet eventSet;
                  if( HResults.Succeeded(
                     m_nativeEventsFactory.GetEventSet( key, out eventSet ) ) )
                  {
                     eventSet.get_DataState( out state );
                  }
               }
            }

            return state;
         }

         /// <summary>
         /// NotAvailable unless the native event set supports ITbxData2.
         /// </summary>
         protected override DataAvailability GetEventAvailability( string key )
         {
            DataAvailability availability = DataAvailability.NotAvailable;

            if ( m_nativeEventsFactory != null )
            {
               using( new PreventReentrancy() )
               {
                  ITbxEventSet eventSet;
                  if( HResults.Succeeded(
                     m_nativeEventsFactory.GetEventSet( key, out eventSet ) ) &&
                     eventSet is ITbxData2 )
                  {
                     ( eventSet as ITbxData2 ).get_AvailabilityState( out availability );
                  }
               }
            }

            return availability;
         }

         /// <summary>
         /// Same caching rule as GetChannel, for event sets.
         /// </summary>
         public override EventSet GetEvents( string name )
         {
            TbxEventSet eventSet = null;
            if ( m_eventsCache.ContainsKey( name ) )
            {
               eventSet = m_eventsCache[ name ];
            }
            else if ( m_nativeEventsFactory != null )
            {
               using( new PreventReentrancy() )
               {
                  ITbxEventSet nativeEvents;
                  if ( HResults.Succeeded(
                     m_nativeEventsFactory.GetEventSet( name, out nativeEvents ) ) )
                  {
                     eventSet = new TbxEventSet( this, nativeEvents );
                     eventSet.NoMoreClients += events_NoMoreClients;
                     m_eventsCache.Add( name, eventSet );
                  }
               }
            }

            return eventSet;
         }

         /// <summary>
         /// Same removal and disposal rule as channel_NoMoreClients, for event sets.
         /// </summary>
         private void events_NoMoreClients(object sender, EventArgs e)
         {
            TbxEventSet eventSet = ( sender as TbxEventSet );
            eventSet.NoMoreClients -= events_NoMoreClients;
            m_eventsCache.Remove( eventSet.Name );
            eventSet.Dispose();
         }

         #endregion

         #region Metrics

         /// <summary>
         /// True for every known name, including ones for which no proxy has been handed out.
         /// </summary>
         protected override bool ContainsMetric( QuantifiedName key )
         {
            return m_metricProxies.ContainsKey( key );
         }

         /// <summary>
         /// Returns the stable proxy for a metric name. A known name without a proxy gets one
         /// targeting the first factory that contains the name. An unknown name gets a proxy with
         /// no target and goes through MetricsAdded, which, since the name is already in the table,
         /// raises only MetricsChanged, not MetricsAdded.
         /// </summary>
         public override Metric GetMetric(QuantifiedName name)
         {
            MetricProxy metricProxy = null;

            if ( m_metricProxies.ContainsKey( name ) )
            {
               metricProxy = m_metricProxies[ name ];
               if( metricProxy == null )
               {
                  metricProxy = new MetricProxy( name, this );
                  m_metricProxies[ name ] = metricProxy;

                  // We need to set the real metric object
                  foreach( var dataFactory in m_metricDataFactories )
                  {
                     // The first matching factory wins, in the order set by ReviewTools.
                     if( dataFactory.Contains( name ) )
                     {
                        metricProxy.RealObject = dataFactory.GetData( name );
                        OnMetricsStatusChanged(
                           new NamesChangedEventArgs<QuantifiedName>( new QuantifiedName[]{ name } ) );
                        break;
                     }
                  }
               }
            }
            else
            {
               // The proxy stays without a real object until a factory reports the name through
               // MetricsAdded.
               metricProxy = new MetricProxy( name, this );
               m_metricProxies.Add( name, metricProxy );
               MetricsAdded( this, new NamesChangedEventArgs<QuantifiedName>( new QuantifiedName[]{ name } ) );            
            }

            return metricProxy;
         }

         /// <summary>
         /// Returns a 16x16 version of the first providing factory's icon, cached by the source
         /// icon so repeated calls return the same object. Returns null when no factory has an
         /// icon, or after disposal when the cache is null.
         /// </summary>
         protected override Icon GetMetricIcon( QuantifiedName name )
         {
            Icon smallIcon = null;

            Icon icon = null;
            foreach( var dataFactory in m_metricDataFactories )
            {
               if ( dataFactory.Contains( name ) )
               {
                  icon = dataFactory.GetIcon( name );
                  break;
               }
            }

            if ( icon != null && m_metricSmallIconCache != null )
            {
               if ( !m_metricSmallIconCache.TryGetValue( icon, out smallIcon ) )
               {
                  // The Icon(Icon, width, height) constructor picks the closest size the source
                  // contains.
                  smallIcon = new Icon( icon, 16, 16 );
                  m_metricSmallIconCache.Add( icon, smallIcon );
               }
            }

            return smallIcon;
         }

         /// <summary>
         /// State from the first factory containing the name; NoData when none does.
         /// </summary>
         protected override DataState GetMetricState( QuantifiedName name )
         {
            DataState state = DataState.NoData;

            foreach( var dataFactory in m_metricDataFactories )
            {
               if( dataFactory.Contains( name ) )
               {
                  state = dataFactory.GetState( name );
                  break;
               }
            }

            return state;
         }

         /// <summary>
         /// Availability from the first factory containing the name; NotAvailable when none does.
         /// </summary>
         protected override DataAvailability GetMetricAvailability( QuantifiedName name )
         {
            DataAvailability availability = DataAvailability.NotAvailable;

            foreach( var dataFactory in m_metricDataFactories )
            {
               if( dataFactory.Contains( name ) )
               {
                  availability = dataFactory.GetAvailability( name );
                  break;
               }
            }

            return availability;
         }

         /// <summary>
         /// A snapshot copy of the known names, including those without proxies.
         /// </summary>
         public override ReadOnlyCollection<QuantifiedName> MetricNames
         {
            get 
            { 
               QuantifiedName[] metricNames = new QuantifiedName[ m_metricProxies.Keys.Count ];
               m_metricProxies.Keys.CopyTo( metricNames, 0 );

               return new ReadOnlyCollection<QuantifiedName>( metricNames );
            }
         }

         /// <summary>
         /// Handles names reported by a factory, or by GetMetric. A known name with a proxy is
         /// retargeted to the first factory now containing it and reported only if the target
         /// changed. A known name without a proxy is reported as changed, and an unknown one is
         /// recorded and reported as added.
         /// </summary>
         void MetricsAdded(object sender, NamesChangedEventArgs<QuantifiedName> e)
         {
            List<QuantifiedName> addedNames = new List<QuantifiedName>();
            List<QuantifiedName> changedNames = new List<QuantifiedName>();

            foreach( var name in e.Names )
            {
               if( m_metricProxies.ContainsKey( name ) )
               {
                  MetricProxy proxy = m_metricProxies[ name ];
                  if( proxy != null )
                  {
                     Metric metric = null;
                     foreach( var dataFactory in m_metricDataFactories )
                     {
                        if( dataFactory.Contains( name ) )
                        {
                           metric = dataFactory.GetData( name );
                           break;
                        }
                     }

                     // The search uses list order, so an addition by a lower-priority factory
                     // leaves a proxy on the higher-priority metric and raises nothing for it.
                     if ( metric != proxy.RealObject )
                     {
                        proxy.RealObject = metric;
                        changedNames.Add( name );
                     }
                  }
                  else
                  {
                     // The name was already known, so it is reported as a status change rather
                     // than an addition.
                     changedNames.Add( name );
                  }
               }
               else
               {
                  m_metricProxies.Add( name, null );
                  addedNames.Add( name );
               }
            }

            // MetricsChanged is raised once for any non-empty notification, even when nothing was
            // added or changed.
            if ( e.Names.Count > 0 )
            {
               OnMetricsChanged( EventArgs.Empty );
            }

            if( addedNames.Count > 0 )
            {
               OnMetricsAdded(
                  new NamesChangedEventArgs<QuantifiedName>( addedNames.ToArray() ) );
            }

            if( changedNames.Count > 0 )
            {
               OnMetricsStatusChanged(
                  new NamesChangedEventArgs<QuantifiedName>( changedNames.ToArray() ) );
            }
         }

         /// <summary>
         /// Looks for another factory that still provides each removed name. For example, if tools
         /// A and B both had x and A removes it, x's proxy moves to B's metric and is reported as
         /// changed. With no other provider, a handed-out proxy keeps its place with no target, and
         /// a bare entry is dropped and reported as removed.
         /// </summary>
         void MetricsRemoved(object sender, NamesChangedEventArgs<QuantifiedName> e)
         {
            List<QuantifiedName> removedNames = new List<QuantifiedName>();
            List<QuantifiedName> changedNames = new List<QuantifiedName>();
            foreach( var name in e.Names )
            {
               if( m_metricProxies.ContainsKey( name ) )
               {
                  MetricProxy proxy = m_metricProxies[ name ];
                  
                  Metric metric = null;
                  foreach( var dataFactory in m_metricDataFactories )
                  {
                     // The sender is skipped because it may still list the name, as when
                     // MetricsTerminating passes its full key list.
                     if( dataFactory != sender && dataFactory.Contains( name ) )
                     {
                        metric = dataFactory.GetData( name );
                        break;
                     }
                  }
                  
                  if( proxy != null )
                  {
                     if ( proxy.RealObject != metric )
                     {
                        proxy.RealObject = metric;
                        changedNames.Add( name );
                     }
                  }
                  else if( metric == null )
                  {
                     // Only bare entries disappear; names with handed-out proxies stay in the
                     // table.
                     removedNames.Add( name );
                     m_metricProxies.Remove( name );
                  }
                  else
                  {
                     changedNames.Add( name );
                  }
               }
            }

            if ( e.Names.Count > 0 )
            {
               OnMetricsChanged( EventArgs.Empty );
            }

            if( removedNames.Count > 0 )
            {
               OnMetricsRemoved(
                  new NamesChangedEventArgs<QuantifiedName>( removedNames.ToArray() ) );
            }

            if( changedNames.Count > 0 )
            {
               OnMetricsStatusChanged(
                  new NamesChangedEventArgs<QuantifiedName>( changedNames.ToArray() ) );
            }
         }

         /// <summary>
         /// Forwards an icon change only for names where the sender is the first factory in the
         /// list that provides them, since GetMetricIcon uses that factory's icon; a change from a
         /// lower-priority factory is not reported.
         /// </summary>
         private void MetricIconsChanged(object sender, NamesChangedEventArgs<QuantifiedName> e)
         {
            List<QuantifiedName> iconChangedNames = new List<QuantifiedName>();
            foreach( var name in e.Names )
            {
               // Walks in priority order: reaching the sender first means its icon is the one
               // shown, while reaching an earlier provider first means the change is hidden.
               foreach( var dataFactory in m_metricDataFactories )
               {
                  if ( dataFactory == sender )
                  {
                     iconChangedNames.Add( name );
                     break;
                  }
                  else if( dataFactory.Contains( name ) )
                  {
                     break;
                  }
               }
            }

            if( iconChangedNames.Count > 0 )
            {
               OnMetricIconsChanged(
                  new NamesChangedEventArgs<QuantifiedName>( iconChangedNames.ToArray() ) );
            }
         }

         /// <summary>
         /// Forwards status changes with the same priority rule as MetricIconsChanged, matching how
         /// GetMetricState picks its factory.
         /// </summary>
         private void MetricsStatusChanged(object sender, NamesChangedEventArgs<QuantifiedName> e)
         {
            List<QuantifiedName> changedNames = new List<QuantifiedName>();
            foreach( var name in e.Names )
            {
               foreach( var dataFactory in m_metricDataFactories )
               {
                  if( dataFactory == sender )
                  {
                     changedNames.Add( name );
                     break;
                  }
                  else if( dataFactory.Contains( name ) )
                  {
                     break;
                  }
               }
            }

            if( changedNames.Count > 0 )
            {
               OnMetricsStatusChanged(
                  new NamesChangedEventArgs<QuantifiedName>( changedNames.ToArray() ) );
            }
         }

         /// <summary>
         /// A factory that ends reports all its names as removed, so proxies move to other
         /// providers or lose their target, and it is then detached, disposed and dropped from the
         /// list.
         /// </summary>
         private void MetricsTerminating(object sender, EventArgs e)
         {
            IDataFactory<QuantifiedName, Metric, Scalar> dataFactory = 
               sender as IDataFactory<QuantifiedName, Metric, Scalar>;

            if ( dataFactory != null )
            {
               // MetricsRemoved runs while the factory is still in the list; it skips the sender
               // when searching, so the order is safe.
               if ( dataFactory.Keys.Count > 0 )
               {
                  MetricsRemoved( sender, new NamesChangedEventArgs<QuantifiedName>( dataFactory.Keys ) );
               }

               // RemoveTool also clears the factory's DataSelection and disposes it.
               RemoveTool( dataFactory );

               m_metricDataFactories.Remove( dataFactory );
            }
         }

         #endregion

      #endregion

      #region Data Proxies

         #region Constant Proxy

         /// <summary>
         /// The constant object clients hold. It forwards to a DataProxy whose real Constant can be
         /// swapped or cleared without clients having to take a new object.
         /// </summary>
         internal class ConstantProxy : Constant
         {
            private DataProxy<string, double, Constant> m_proxyImplementation;

            public ConstantProxy( string name, DataSelection dataSelection )
            {
               m_proxyImplementation = new DataProxy<string, double, Constant>( this, name, dataSelection );
            }

            protected override void Dispose(bool disposing)
            {
               base.Dispose(disposing);

               if ( disposing && m_proxyImplementation != null )
               {
                  m_proxyImplementation.Dispose();
                  m_proxyImplementation = null;
               }
            }

            #region IInternalClonable Members

            /// <summary>
            /// Proxies are tied to one data selection's tables and cannot be cloned.
            /// </summary>
            public override object Clone()
            {
               throw new NotSupportedException();
            }

            #endregion

            /// <summary>
            /// Every real constant attached through this proxy is set to cover the entire outing.
            /// </summary>
            internal Constant RealObject
            {
               get { return m_proxyImplementation.RealObject; }
               set 
               {
                  m_proxyImplementation.RealObject = value; 
                  
                  // Checked after assignment because the DataProxy ignores assigning the same
                  // object again, and null means no target.
                  if( m_proxyImplementation.RealObject != null )
                  {
                     m_proxyImplementation.RealObject.TimeRegion = TimeRegion.EntireOuting;
                  }
               }
            }

            /// <summary>
            /// NoData while no real constant is attached.
            /// </summary>
            public override DataState State 
            { 
               get { return m_proxyImplementation.State; } 
            }

            public override event EventHandler AvailabilityChanged
            {
               add { m_proxyImplementation.AvailabilityChanged += value; }
               remove { m_proxyImplementation.AvailabilityChanged -= value; }
            }

            public override event EventHandler Terminating
            {
               add { m_proxyImplementation.Terminating += value; }
               remove { m_proxyImplementation.Terminating -= value; }
            }

            public override event EventHandler<DataChangedEventArgs> DataChanged
            {
               add { m_proxyImplementation.DataChanged += value; }
               remove { m_proxyImplementation.DataChanged -= value; }
            }

            public override event EventHandler<StateChangedEventArgs> StateChanged
            {
               add { m_proxyImplementation.StateChanged += value; }
               remove { m_proxyImplementation.StateChanged -= value; }
            }

            public override event EventHandler InternalStateChanging
            {
               add { m_proxyImplementation.InternalStateChanging += value; }
               remove { m_proxyImplementation.InternalStateChanging -= value; }
            }

            /// <summary>
            /// Always the entire outing, to match what the RealObject setter imposes on the real
            /// constant.
            /// </summary>
            public override TimeRegion TimeRegion 
            {
               get
               {
                  return TimeRegion.EntireOuting;
               }
               set
               {
                  // Setting the time region has no effect, although no exception is raised.
               }
            }

            public override DataSelection DataSelection 
            { 
               get { return m_proxyImplementation.DataSelection; } 
            }
               
            /// <summary>
            /// Returns false with value unchanged when no real constant is attached.
            /// </summary>
            public override bool GetValueAtTime( long time, ref double value )
            {
               if ( !m_proxyImplementation.HasRealObject )
                  return ( false );
               
               // Delegates to the real constant through its ValueProvider base.
               return ( m_proxyImplementation.RealObject as ValueProvider ).GetValueAtTime(time, ref value);
            }

            public override string Name
            {
               get { return m_proxyImplementation.Name; }
            }

            public override double Data
            {
               get { return m_proxyImplementation.Data; }
            }
         }

         #endregion
         #region Metric Proxy

         /// <summary>
         /// The metric object clients hold. It forwards to a DataProxy, and when no real metric is
         /// attached it returns fixed defaults: empty strings, Quantity.Unspecified, 0 decimal
         /// places, NaN display values, SI units and a null conversion.
         /// </summary>
         internal class MetricProxy : Metric
         {
            private DataProxy<QuantifiedName, Scalar, Metric> m_proxyImplementation;

            public MetricProxy( QuantifiedName name, DataSelection dataSelection )
            {
               m_proxyImplementation = new DataProxy<QuantifiedName, Scalar, Metric>( this, name, dataSelection );
            }

            protected override void Dispose(bool disposing)
            {
               base.Dispose(disposing);

               if ( disposing && m_proxyImplementation != null )
               {
                  m_proxyImplementation.Dispose();
                  m_proxyImplementation = null;
               }
            }

            #region IInternalClonable Members

            public override object Clone()
            {
               throw new NotSupportedException();
            }

            #endregion

            internal Metric RealObject
            {
               get { return m_proxyImplementation.RealObject; }
               set { m_proxyImplementation.RealObject = value; }
            }

            public override QuantifiedName Name 
            { 
               get { return m_proxyImplementation.Name; } 
            }

            /// <summary>
            /// Empty while no real metric is attached.
            /// </summary>
            public override string Label
            {
               get 
               {
                  if( !m_proxyImplementation.HasRealObject )
                     return ( "" );
                  
                  return m_proxyImplementation.RealObject.Label; 
               }
            }

            public override string Description
            {
               get 
               {
                  if( !m_proxyImplementation.HasRealObject )
                     return ( "" );
                  
                  return m_proxyImplementation.RealObject.Description; 
               }
            }

            public override Quantity Quantity
            {
               get 
               {
                  if( !m_proxyImplementation.HasRealObject )
                     return ( Quantity.Unspecified );
                  
                  return m_proxyImplementation.RealObject.Quantity; 
               }
            }

            public override int DecimalPlaces
            {
               get 
               {
                  if( !m_proxyImplementation.HasRealObject )
                     return ( 0 );
                  
                  return m_proxyImplementation.RealObject.DecimalPlaces; 
               }
            }

            /// <summary>
            /// NaN while no real metric is attached, so callers can tell there is no value.
            /// </summary>
            public override double GetDisplayValue( Scalar scalar )
            {
               if( !m_proxyImplementation.HasRealObject )
                  return ( double.NaN );
               
               return m_proxyImplementation.RealObject.GetDisplayValue( scalar );
            }

            /// <summary>
            /// SI while no real metric is attached.
            /// </summary>
            public override Unit Unit
            {
               get 
               {
                  if( !m_proxyImplementation.HasRealObject )
                     return ( Unit.SI);
                  
                  return m_proxyImplementation.RealObject.Unit; 
               }
            }

            public override string UnitString
            {
               get 
               {
                  if( !m_proxyImplementation.HasRealObject )
                     return ( "" );
                  
                  return m_proxyImplementation.RealObject.UnitString; 
               }
            }

            public override string FormatString
            {
               get 
               {
                  if( !m_proxyImplementation.HasRealObject )
                     return ( "" );
                  
                  return m_proxyImplementation.RealObject.FormatString; 
               }
            }

            public override DataAvailability Availability
            {
               get { return m_proxyImplementation.Availability; }
            }

            public override DataState State
            {
               get { return m_proxyImplementation.State; }
            }

            /// <summary>
            /// Null while no real metric is attached; otherwise the real metric's conversion, which
            /// is not a proxy.
            /// </summary>
            public override Metric Convert( Unit unitTo )
            {
               if( !m_proxyImplementation.HasRealObject )
                  return ( null );
               
               return m_proxyImplementation.RealObject.Convert( unitTo );
            }

            public override event EventHandler AvailabilityChanged
            {
               add { m_proxyImplementation.AvailabilityChanged += value; }
               remove { m_proxyImplementation.AvailabilityChanged -= value; }
            }

            public override event EventHandler Terminating
            {
               add { m_proxyImplementation.Terminating += value; }
               remove { m_proxyImplementation.Terminating -= value; }
            }

            public override event EventHandler<DataChangedEventArgs> DataChanged
            {
               add { m_proxyImplementation.DataChanged += value; }
               remove { m_proxyImplementation.DataChanged -= value; }
            }

            public override event EventHandler<StateChangedEventArgs> StateChanged
            {
               add { m_proxyImplementation.StateChanged += value; }
               remove { m_proxyImplementation.StateChanged -= value; }
            }

            public override event EventHandler InternalStateChanging
            {
               add { m_proxyImplementation.InternalStateChanging += value; }
               remove { m_proxyImplementation.InternalStateChanging -= value; }
            }
               
            public override Scalar Data
            {
               get { return m_proxyImplementation.Data; }
            }

            /// <summary>
            /// The data selection this proxy was created for.
            /// </summary>
            public override DataSelection DataSelection
            {
               get { return m_proxyImplementation.DataSelection; }
               // Assignments are ignored, so a proxy always stays bound to its data selection.
               set 
               {
               }
            }
         }

         #endregion
         #region Data Proxy

         /// <summary>
         /// Shared core of both proxies. It keeps its own subscriber lists, so client subscriptions
         /// survive every swap of the real object, and re-raises the real object's events with the
         /// owning proxy as sender.
         /// </summary>
         internal class DataProxy< TKey, TData, TProxiedObject > : IData< TKey, TData >, IDisposable
               where TKey : IComparable<TKey>, IEquatable< TKey >
               where TProxiedObject : class, IData<TKey, TData>
         {
            #region Members

            private EventHandler m_availabilityChanged;
            private EventHandler m_internalStateChanging;
            private EventHandler< StateChangedEventArgs > m_stateChanged;
            private EventHandler< DataChangedEventArgs > m_dataChanged;
            private EventHandler m_terminating;
            
            /// <summary>
            /// The object currently being proxied, or null; its events are hooked exactly while it
            /// is assigned here.
            /// </summary>
            private TProxiedObject m_realObject;

            private DataSelection m_dataSelection;
            private TKey m_name;
            /// <summary>
            /// The ConstantProxy or MetricProxy that owns this core, used as sender and originator
            /// of every event raised.
            /// </summary>
            private TProxiedObject m_parent;

            /// <summary>
            /// Builds the DataChangedEventArgs that name the parent proxy as source.
            /// </summary>
            DataChangedEventArgsHelper m_dataChangedEventArgsHelper = new DataChangedEventArgsHelper();

            #endregion

            #region Construction
            
               /// <summary>
               /// Starts with no real object; the owner sets RealObject later.
               /// </summary>
               public DataProxy( TProxiedObject parent, TKey name, DataSelection dataSelection )
               {
                  m_dataSelection = dataSelection;
                  m_name = name;
                  m_parent = parent;
               }

            #endregion

            #region Data Proxy members
            
               /// <summary>
               /// Unhooks the real object's events and clears it without raising anything; the
               /// caller decides which events to raise.
               /// </summary>
               private void ClearRealObject()
               {
                  if( m_realObject != null )
                  {
                     m_realObject.InternalStateChanging -= m_realObject_InternalStateChanging;
                     m_realObject.AvailabilityChanged -= m_realObject_AvailabilityChanged;
                     m_realObject.DataChanged -= m_realObject_DataChanged;
                     m_realObject.StateChanged -= m_realObject_StateChanged;
                     m_realObject.Terminating -= m_realObject_Terminating;
                     m_realObject = default( TProxiedObject );
                  }
               }

               /// <summary>
               /// Swapping the target is the heart of the proxy: subscribers of this core stay
               /// attached while the source underneath changes.
               /// </summary>
               internal TProxiedObject RealObject
               {
                  get { return m_realObject; }
                  set
                  {
                     // Assigning the current object again does nothing, so no events are raised
                     // for a no-op retarget.
                     if( m_realObject != value )
                     {
                        ClearRealObject();

                        m_realObject = value;

                        if( m_realObject != null )
                        {
                           m_realObject.InternalStateChanging += m_realObject_InternalStateChanging;
                           m_realObject.StateChanged += m_realObject_StateChanged;
                           m_realObject.DataChanged += m_realObject_DataChanged;
                           m_realObject.AvailabilityChanged += m_realObject_AvailabilityChanged;
                           m_realObject.Terminating += m_realObject_Terminating;
                        }

                        // InternalStateChanging is raised first, then StateChanged with the parent
                        // proxy, whether the new target is an object or null.
                        OnInternalStateChanging( EventArgs.Empty );
                        OnStateChanged( new StateChangedEventArgs( m_parent ) );
                     }
                  }
               }

               /// <summary>
               /// The proxies check this before touching the real object.
               /// </summary>
               internal bool HasRealObject
               {
                  get { return ( m_realObject != null ); }
               }

               /// <summary>
               /// default(TData) while no real object is attached: 0.0 for a constant's double, the
               /// default Scalar for a metric.
               /// </summary>
               public TData Data
               {
                  get 
                  { 
                     TData data = default( TData );
                     
                     if( m_realObject != null )
                     {
                        data = m_realObject.Data;
                     }

                     return data;
                  }
               }

               public DataSelection DataSelection
               {
                  get { return m_dataSelection; }
               }

               public TKey Name
               {
                  get { return m_name; }
               }

               /// <summary>
               /// NoData while no real object is attached.
               /// </summary>
               public DataState State
               {
                  get 
                  {
                     if ( m_realObject == null )
                        return DataState.NoData;
                     
                     return m_realObject.State; 
                  }
               }

               public DataAvailability Availability
               {
                  get 
                  {
                     if ( m_realObject == null )
                        return DataAvailability.NotAvailable;
                     
                     return m_realObject.Availability; 
                  }
               }

               /// <summary>
               /// The subscriber lists are held here rather than on the real object, which is what
               /// lets them survive RealObject swaps.
               /// </summary>
               public event EventHandler<DataChangedEventArgs> DataChanged
               {
                  add
                  {
                     m_dataChanged += value;
                  }
                  remove
                  {
                     m_dataChanged -= value;
                  }
               }

               public event EventHandler AvailabilityChanged
               {
                  add
                  {
                     m_availabilityChanged += value;
                  }
                  remove
                  {
                     m_availabilityChanged -= value;
                  }
               }

               public event EventHandler InternalStateChanging
               {
                  add
                  {
                     m_internalStateChanging += value;
                  }
                  remove
                  {
                     m_internalStateChanging -= value;
                  }
               }

               public event EventHandler<StateChangedEventArgs> StateChanged
               {
                  add
                  {
                     m_stateChanged += value;
                  }
                  remove
                  {
                     m_stateChanged -= value;
                  }
               }

               public event EventHandler Terminating
               {
                  add
                  {
                     m_terminating += value;
                  }
                  remove
                  {
                     m_terminating -= value;
                  }
               }

            #endregion

            #region IDisposable Members

            /// <summary>
            /// Tells the proxy's subscribers it is terminating, then detaches from the real object;
            /// no state events are raised for the detach.
            /// </summary>
            public void Dispose()
            {
               OnTerminating( EventArgs.Empty );

               ClearRealObject();
            }

            #endregion
            
            #region Private

            /// <summary>
            /// When the real object ends, the proxy drops it through the setter, which raises the
            /// state events, while the proxy itself stays in its data selection's table.
            /// </summary>
            private void m_realObject_Terminating(object sender, EventArgs e)
            {
               RealObject = default( TProxiedObject );
            }
            
            /// <summary>
            /// Re-raised with the parent proxy as source, so subscribers never see the real object.
            /// </summary>
            private void m_realObject_StateChanged(object sender, object originator)
            {
               OnStateChanged( new StateChangedEventArgs( m_parent ) );
            }

            private void m_realObject_AvailabilityChanged(object sender, EventArgs e)
            {
               OnAvailabilityChanged( EventArgs.Empty );
            }

            /// <summary>
            /// The changed region is copied into new args naming the parent proxy as the changed
            /// object.
            /// </summary>
            private void m_realObject_DataChanged(object sender, DataChangedEventArgs e)
            {
               OnDataChanged( m_dataChangedEventArgsHelper.GetDataChangedEventArgs( 
                  m_parent, e.Region.Start, e.Region.End ) );
            }

            private void m_realObject_InternalStateChanging(object sender, EventArgs e)
            {
               OnInternalStateChanging( EventArgs.Empty );
            }            

            #endregion

            #region Event Raisers

            /// <summary>
            /// All raisers use the parent proxy as sender and do nothing when there are no
            /// subscribers.
            /// </summary>
            protected void OnAvailabilityChanged( EventArgs e )
            {
               if ( m_availabilityChanged != null )
               {
                  m_availabilityChanged( m_parent, e );
               }
            }

            protected void OnDataChanged( DataChangedEventArgs e )
            {
               if ( m_dataChanged != null )
               {
                  m_dataChanged( m_parent, e );
               }
            }

            protected void OnInternalStateChanging( EventArgs e )
            {
               if ( m_internalStateChanging != null )
               {
                  m_internalStateChanging( m_parent, e );
               }
            }

            protected void OnStateChanged( StateChangedEventArgs e )
            {
               if ( m_stateChanged != null )
               {
                  m_stateChanged( m_parent, e );
               }
            }

            protected void OnTerminating( EventArgs e )
            {
               if ( m_terminating != null )
               {
                  m_terminating( m_parent, e );
               }
            }

            #endregion
         }

         #endregion
      #endregion
   }
}
