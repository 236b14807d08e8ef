/*
 * Collects the channels, event sets and metrics that a derived class declares, for
 * DataFactoryBase<TMaths> to hand to a data factory. The constructor creates three empty lists and
 * then calls the derived class's Initialize, which calls the protected Add methods. Each Add
 * method wraps what it is given in a ChannelWrapper, EventSetWrapper or MetricWrapper and appends
 * a key-and-wrapper pair to the matching list. Channels and event sets are created by invoking the
 * supplied creator at once, with names taken from an attribute on the creator method or passed
 * directly. Metrics are first described by reflection as MetricEntry records and then instantiated
 * together between MetricEntry.StartCreation and EndCreation.
 */
using System;
using System.Collections.Generic;
using DordaVio.DataAnalysis;
using System.Reflection;

namespace DordaVio.Toolbox
{
    #region DataFactory.Maths
    public abstract class DataFactoryMaths
    {
        #region Construction

        /// <summary>
        /// The lists must exist before InitializeInternal runs, because Initialize fills them.
        /// Initialize is abstract and runs inside this constructor, so when it is called a derived
        /// class's field initializers have already run but its constructor body has not.
        /// </summary>
        public DataFactoryMaths()
        {
            Channels = new List<DataFactory<QuantifiedName, Channel, IDataBlocks>.KeyValuePair>();
            Events = new List<DataFactory<string, EventSet, IList<Event>>.KeyValuePair>();
            Metrics = new List<DataFactory<QuantifiedName, Metric, Scalar>.KeyValuePair>();

            InitializeInternal();
        }

        #endregion

        #region Internal interface

        internal void InitializeInternal()
        {
            Initialize();
        }

        #region Properties

        /// <summary>
        /// Read by DataFactoryBase&lt;TMaths&gt; after construction. Only this class can replace
        /// the list, though code with internal access can change its contents.
        /// </summary>
        internal List<DataFactory<QuantifiedName, Channel, IDataBlocks>.KeyValuePair> Channels
        {
            get;
            private set;
        }

        internal List<DataFactory<string, EventSet, IList<Event>>.KeyValuePair> Events
        {
            get;
            private set;
        }

        internal List<DataFactory<QuantifiedName, Metric, Scalar>.KeyValuePair> Metrics
        {
            get;
            private set;
        }

        #endregion

        #endregion

        #region Protected interface

        /// <summary>
        /// Called from the base constructor, before the derived constructor body runs; this is
        /// where a derived class registers its items through the Add methods.
        /// </summary>
        protected abstract void Initialize();

        #region Protected methods

        /// <summary>
        /// The channel is created by calling channelCreator once, immediately. Its name comes from
        /// the ChannelInfoAttribute on the method the delegate points to, so that method must carry
        /// the attribute or ArgumentException is thrown. If several attributes are found, the first
        /// one returned is used.
        /// </summary>
        protected void AddChannel( Func<Channel> channelCreator )
        {
            var attributes = Attribute.GetCustomAttributes( channelCreator.Method, typeof( DataAnalysis.ChannelInfoAttribute ) );

            // Ensure we have some attributes
            if( attributes.Length == 0 )
            {
                throw new ArgumentException( "The channel creation function must have a ChannelInfoAttribute", "channelCreator" );
            }

            DataAnalysis.ChannelInfoAttribute channelInfo = attributes[0] as DataAnalysis.ChannelInfoAttribute;

            AddChannel( channelInfo.Name, channelCreator() );
        }

        /// <summary>
        /// No duplicate check is made, so registering a name twice adds two entries. The
        /// ChannelWrapper makes the registered item report the given name, and it rejects a null
        /// name or channel.
        /// </summary>
        protected void AddChannel( QuantifiedName name, Channel channel )
        {
            ChannelWrapper wrapper = new ChannelWrapper( channel, name );

            Channels.Add( new DataFactory<QuantifiedName, Channel, IDataBlocks>.KeyValuePair( name, wrapper ) );
        }

        /// <summary>
        /// Works like the Func&lt;Channel&gt; overload: it needs an EventSetInfoAttribute on the
        /// delegate's method, invokes the creator once, and registers the result under that name.
        /// </summary>
        protected void AddEventSet( Func<EventSet> eventSetCreator )
        {
            var attributes = Attribute.GetCustomAttributes( eventSetCreator.Method, typeof( DataAnalysis.EventSetInfoAttribute ) );

            // Ensure we have some attributes
            if( attributes.Length == 0 )
            {
                throw new ArgumentException( "The events set creation function must have an EventSetInfoAttribute", "eventSetCreator" );
            }

            DataAnalysis.EventSetInfoAttribute eventSetInfo = attributes[0] as DataAnalysis.EventSetInfoAttribute;

            AddEventSet( eventSetInfo.Name, eventSetCreator() );
        }

        /// <summary>
        /// No duplicate check is made; the wrapper makes the set report the given name.
        /// </summary>
        protected void AddEventSet( String name, EventSet eventSet )
        {
            EventSetWrapper wrapper = new EventSetWrapper( eventSet, name );

            Events.Add( new DataFactory<string, EventSet, IList<Event>>.KeyValuePair( name, wrapper ) );
        }

        /// <summary>
        /// Which members become metrics depends on the type's base class, tested in order, and only
        /// the first match applies. A Metric subclass gives one metric described by the
        /// MetricInfoAttribute on the class. A MathMetricGroup subclass gives one metric per
        /// attributed public field of type Metric or a subclass. A MetricCreators subclass gives
        /// one metric per attributed public static method returning Scalar with no parameters.
        /// Anything that does not match is skipped silently, and AddMetrics still runs on an empty
        /// list.
        /// </summary>
        protected void AddMetric( Type type )
        {
            // A list of details describing new metric instances to create
            List<MetricEntry> metricEntries = new List<MetricEntry>();

            // IsSubclassOf is false for the type itself, so passing typeof(Metric) matches none of
            // the branches.
            if( type.IsSubclassOf( typeof( Metric ) ) )
            {
                object[] attr = type.GetCustomAttributes( typeof( MetricInfoAttribute ), true ) as Attribute[];

                if( attr.Length != 0 )
                {
                    MetricInfoAttribute metricAttribute = (MetricInfoAttribute)attr[0];

                    // Add an entry in the metric list describing a new instance of the metric
                    metricEntries.Add( new MetricEntry( type, metricAttribute ) );
                }
            }
            else if( type.IsSubclassOf( typeof( MathMetricGroup ) ) )
            {
                Attribute[] groupAttributes = type.GetCustomAttributes( typeof( GroupNameAttribute ), true ) as Attribute[];

                // For each field in the group that looks like a metric, create it
                foreach( FieldInfo field in type.GetFields() )
                {
                    // The equality test is needed because IsSubclassOf excludes the type itself,
                    // so a field declared exactly as Metric would otherwise be missed. GetFields
                    // with no flags returns all public fields, static and instance alike.
                    if( field.FieldType.IsSubclassOf( typeof( Metric ) ) || field.FieldType == typeof( Metric ) )
                    {
                        // Fields must have metric info attribute data
                        groupAttributes = field.GetCustomAttributes( typeof( MetricInfoAttribute ), true ) as Attribute[];
                        if( groupAttributes.Length != 0 )
                        {
                            MetricInfoAttribute metricInfo = (MetricInfoAttribute)groupAttributes[0];

                            // Add an entry in the metric list describing a new instance of the metric
                            metricEntries.Add( new MetricEntry( type, field, metricInfo ) );
                        }
                    }
                }
            }
            else if( type.IsSubclassOf( typeof( MetricCreators ) ) )
            {
                Attribute[] groupAttributes = type.GetCustomAttributes( typeof( GroupNameAttribute ), true ) as Attribute[];

                // For each method with the MetricInfoAttribute, create an instance of it on call
                foreach( MethodInfo method in type.GetMethods( BindingFlags.Static | BindingFlags.Public ) )
                {
                    groupAttributes = method.GetCustomAttributes( typeof( MetricInfoAttribute ), true ) as Attribute[];
                    if( groupAttributes.Length != 0 )
                    {
                        MetricInfoAttribute metricInfo = (MetricInfoAttribute)groupAttributes[0];

                        // Methods that have the attribute but another return type, or any
                        // parameters, are skipped without error.
                        if( method.ReturnType == typeof( Scalar ) )
                        {
                            // Return type is a scalar - must have zero parameters
                            if( method.GetParameters().Length == 0 )
                            {
                                metricEntries.Add( new MetricEntry( method, metricInfo ) );
                            }
                        }
                    }
                }
            }

            // Add the new metrics
            AddMetrics( metricEntries );
        }

        /// <summary>
        /// Unlike AddChannel, nothing is invoked here and no exception is raised. Only the
        /// delegate's MethodInfo is handed to MetricEntry, and the call does nothing if the method
        /// lacks MetricInfoAttribute or does not declare Scalar as its return type with zero
        /// parameters.
        /// </summary>
        protected void AddMetric( Func<Scalar> metricCreator )
        {
            MethodInfo creatorMethod = metricCreator.Method;
            Attribute[] attributes = creatorMethod.GetCustomAttributes( typeof( MetricInfoAttribute ), true ) as Attribute[];

            if( attributes.Length != 0 )
            {
                MetricInfoAttribute metricInfo = (MetricInfoAttribute)attributes[0];

                // Return type is a scalar - must have zero parameters
                if( ( creatorMethod.ReturnType == typeof( Scalar ) )
                    && ( creatorMethod.GetParameters().Length == 0 ) )
                {
                    AddMetrics( new List<MetricEntry>() { new MetricEntry( creatorMethod, metricInfo ) } );
                }
            }
        }

        #endregion

        #endregion

        #region Private implementation

        #region Private methods

        /// <summary>
        /// Every entry is instantiated first, with CreateInstance(null), between the static
        /// StartCreation and EndCreation calls. Metrics receives the wrappers only afterwards, so
        /// an exception while creating one entry leaves no entry of this batch in Metrics. Each
        /// wrapper is named from the entry's MetricInfo name and quantity, and the wrapper's Name
        /// is used as its key.
        /// </summary>
        private void AddMetrics( IEnumerable<MetricEntry> metricEntries )
        {
            List<MetricWrapper> wrappedMetrics = new List<MetricWrapper>();

            // Create a new metric creator for each metric in the group
            MetricEntry.StartCreation();

            foreach( MetricEntry entry in metricEntries )
            {
                MetricWrapper metricWrapper = new MetricWrapper(
                    entry.CreateInstance( null ),
                    new QuantifiedName( entry.MetricInfo.Name, entry.MetricInfo.Quantity ) );

                wrappedMetrics.Add( metricWrapper );
            }

            // All of the metrics are complete, stop creation
            MetricEntry.EndCreation();

            foreach (var metricWrapper in wrappedMetrics)
            {
                Metrics.Add(new DataFactory<QuantifiedName, Metric, Scalar>.KeyValuePair(metricWrapper.Name, metricWrapper));
            }
        }

        #endregion
        #endregion
    }
    #endregion
}
