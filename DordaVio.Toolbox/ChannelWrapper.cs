/*
 * Presents an existing Channel under a separately supplied QuantifiedName. Every member overridden
 * here except Name, Clone and Dispose forwards straight to the wrapped channel, so data, time
 * region, selection, searches and settings all come from that one underlying object. Setting a
 * property through the wrapper therefore changes the wrapped channel for anyone else holding it.
 * Name returns the name given at construction, and Clone copies the wrapped channel and wraps the
 * copy under the same name. DataFactoryMaths uses it to register channels under the name taken
 * from an attribute or passed by the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox
{
    public class ChannelWrapper : Channel
    {
        /// <summary>
        /// Both arguments must be non-null, and each is checked with its own ArgumentNullException.
        /// The wrapped channel is passed to the base constructor and is also kept in m_wrapped,
        /// which every forwarding member reads.
        /// </summary>
        public ChannelWrapper( Channel wrapped, QuantifiedName name ) : base( wrapped )
        {
            if( name == null )
                throw new ArgumentNullException( "name", "Cannot create a channel without a name" );
            if( wrapped == null )
                throw new ArgumentNullException( "wrapped", "Cannot create a wrapper without something to wrap" );
            m_wrapped = wrapped;
            m_name = name;
        }

        #region Dispose

        /// <summary>
        /// The base class's disposal runs first. The reference to the wrapped channel is dropped
        /// only afterwards, and only on an explicit Dispose, not when disposing is false.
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

        /// <summary>
        /// The time region is stored on the wrapped channel, so assigning it here changes what the
        /// wrapped channel itself reports.
        /// </summary>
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

        /// <summary>
        /// The caller's list is passed straight on, so the dependencies are those the wrapped
        /// channel reports and the wrapper adds no entry for itself.
        /// </summary>
        public override void GetChannelDependencies( ref List<Channel> aDependencies )
        {
            m_wrapped.GetChannelDependencies( ref aDependencies );
        }

        /// <summary>
        /// Clones the underlying channel and wraps the copy. The QuantifiedName object is reused
        /// rather than copied, so the clone reports the same name as this wrapper.
        /// </summary>
        public override object Clone()
        {
            return new ChannelWrapper( (Channel)m_wrapped.Clone(), m_name );
        }

        /// <summary>
        /// The converted channel comes back from the wrapped channel as is and is not re-wrapped in
        /// a ChannelWrapper, so it is not tied to m_name.
        /// </summary>
        public override Channel Convert( Quantity quantity, Unit unitFrom, Unit unitTo )
        {
            return m_wrapped.Convert( quantity, unitFrom, unitTo );
        }

        public override Channel Convert( Unit unitFrom, Unit unitTo )
        {
            return m_wrapped.Convert( unitFrom, unitTo );
        }

        public override bool GetValueAtTime( long time, ref double value )
        {
            return m_wrapped.GetValueAtTime(time, ref value);
        }

        public override bool GetValueAtTime( long time, InterpolationMode mode, out double value, out bool exactSample )
        {
            return m_wrapped.GetValueAtTime( time, mode, out value, out exactSample );
        }

        public override bool GetTimeAtValue( double value, TimeRegion searchRegion, InterpolationMode mode, out long time, out bool exactSample )
        {
            return m_wrapped.GetTimeAtValue( value, searchRegion, mode, out time, out exactSample );
        }

        public override bool GetNextValue( ref long nTime, ref double dSampleValue )
        {
            return m_wrapped.GetNextValue( ref nTime, ref dSampleValue );
        }

        public override bool GetNextValue( ref long nTime, ref double dSampleValue, out bool bDiscontinuity )
        {
            return m_wrapped.GetNextValue( ref nTime, ref dSampleValue, out bDiscontinuity );
        }

        public override bool GetPreviousValue( ref long nTime, ref double dSampleValue )
        {
            return m_wrapped.GetPreviousValue( ref nTime, ref dSampleValue );
        }

        public override bool GetPreviousValue( ref long nTime, ref double dSampleValue, out bool bDiscontinuity )
        {
            return m_wrapped.GetPreviousValue( ref nTime, ref dSampleValue, out bDiscontinuity );
        }

        #region Internal method overrides
        public override int GetIndexOfNearestBlock( long nTime, bool bSearchForwards )
        {
            return m_wrapped.GetIndexOfNearestBlock( nTime, bSearchForwards );
        }
        #endregion

        #endregion

        #region Properties

        public override IDataBlocks Data
        {
            get
            {
                return m_wrapped.Data;
            }
        }

        /// <summary>
        /// This is the one property that is not forwarded: it returns the name passed to the
        /// constructor, whatever name the wrapped channel has.
        /// </summary>
        public override QuantifiedName Name
        {
            get
            {
                return m_name;
            }
        }

        public override bool Key
        {
            get
            {
                return m_wrapped.Key;
            }

            set
            {
                m_wrapped.Key = value;
            }
        }

        public override bool CacheResults
        {
            get
            {
                return m_wrapped.CacheResults;
            }

            set
            {
                m_wrapped.CacheResults = value;
            }
        }

        #endregion

        public override bool FindNearestValueTime( long nTime, SearchMode searchMode, long nMinTime, long nMaxTime, out int nBlock, out int nPoint )
        {
            return m_wrapped.FindNearestValueTime( nTime, searchMode, nMinTime, nMaxTime, out nBlock, out nPoint );
        }

        #region Member Variables

        /// <summary>
        /// The name reported in place of the wrapped channel's own name.
        /// </summary>
        private QuantifiedName m_name;
        /// <summary>
        /// The target of all forwarding, set to null once the wrapper is disposed.
        /// </summary>
        private Channel m_wrapped;
        #endregion
    }
}
