/*
 * Presents an existing EventSet under a separately given name. Every member except Name, Clone and
 * Dispose is forwarded to the wrapped set, including the event list, count, indexer, nearest-event
 * searches, time region and selection. Property assignments therefore change the wrapped set
 * itself. DataFactoryMaths uses this class to register event sets under a name taken from their
 * attribute or passed by the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox
{
    public class EventSetWrapper : EventSet, IEnumerable
    {
        /// <summary>
        /// Both arguments must be non-null. The wrapped set goes to the base constructor and is
        /// also kept in m_wrapped for forwarding.
        /// </summary>
        public EventSetWrapper( EventSet wrapped, String name )
            : base( wrapped )
        {
            if( name == null )
                throw new ArgumentNullException( "name", "Cannot create an event without a name" );
            if( wrapped == null )
                throw new ArgumentNullException( "wrapped", "Cannot create a wrapper without something to wrap" );
            m_wrapped = wrapped;
            m_name = name;
        }

        /// <summary>
        /// Wrapped event sets cannot be cloned; every call throws NotSupportedException.
        /// </summary>
        public override object Clone()
        {
            throw new NotSupportedException( "The method or operation is not supported." );
        }
        #region Dispose

        /// <summary>
        /// Base disposal runs first; the reference to the wrapped set is then dropped, and only on
        /// explicit disposal.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            base.Dispose( disposing );

            if( disposing )
            {
                m_wrapped = null;
            }
        }

        #endregion

        #region Properties

        public override TimeRegion TimeRegion
        {
            get
            {
                return m_wrapped.TimeRegion;
            }

            set
            {
                m_wrapped.TimeRegion = value;
            }
        }
        public override DataSelection DataSelection
        {
            get
            {
                return m_wrapped.DataSelection;
            }

            set
            {
                m_wrapped.DataSelection = value;
            }
        }
        public override CalculationRegionMode CalculationRegion
        {
            get
            {
                return m_wrapped.CalculationRegion;
            }

            set
            {
                m_wrapped.CalculationRegion = value;
            }
        }
        #endregion

        #region Method Overrides
        public override void GetChannelDependencies( ref List<Channel> aDependencies )
        {
            m_wrapped.GetChannelDependencies( ref aDependencies );
        }
        #endregion

        /// <summary>
        /// This property is not forwarded: it returns the name passed to the constructor.
        /// </summary>
        public override string Name
        {
            get { return m_name; }
        }

        public override int Count
        {
            get { return m_wrapped.Count; }
        }

        public override Event this[ int index ]
        {
            get { return m_wrapped[ index ]; }
        }

        public override int GetNearestEvent( long time, bool searchForwards )
        {
            return m_wrapped.GetNearestEvent( time, searchForwards );
        }

        public override int GetNearestEvent( long time, bool searchForwards, TimeRegion regionLimits )
        {
            return m_wrapped.GetNearestEvent( time, searchForwards, regionLimits );
        }

        /// <summary>
        /// The explicit IEnumerable implementation hands out the wrapped set's own non-generic
        /// enumerator, so enumeration yields whatever the wrapped set yields.
        /// </summary>
        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return ( ( IEnumerable )m_wrapped ).GetEnumerator();
        }

        public override IList<Event> Data
        {
            get { return m_wrapped.Data; }
        }

        #region Member Variables

        private string m_name;
        private EventSet m_wrapped;
		#endregion
	}
}
