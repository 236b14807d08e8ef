using System;
using System.Collections;
using System.Collections.Generic;

using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// This class allows us to wrap an EventSet with another name.
    /// </summary>
    class EventSetNameWrapper : EventSet, IEnumerable
    {
        /// <summary>
        /// The only state that is not forwarded: this name replaces the wrapped set's name, and
        /// everything else is read from m_wrapped.
        /// </summary>
        private string m_name;
        private EventSet m_wrapped;

        /// <summary>
        /// Initializes a new instance of the EventSetNameWrapper class.
        /// </summary>
        /// <param name="wrapped">The class that we wrap around.</param>
        /// <param name="name">The name to use for the class.</param>
        internal EventSetNameWrapper(EventSet wrapped, string name) : base(new DataProvider[] {wrapped })
        {
            // Both arguments are required. A null name or a null wrapped set throws
            // ArgumentNullException, and the name is checked first.
            if (name == null)
            {
                throw new ArgumentNullException("name", "Cannot create an event without a name");
            }

            if (wrapped == null)
            {
                throw new ArgumentNullException("wrapped", "Cannot create a wrapper without something to wrap");
            }

            m_wrapped = wrapped;
            m_name = name;
        }

        /// <summary>
        /// Override for the Dispose method.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // This drops the reference after base disposal. This method does not dispose the
                // wrapped set, so whoever created it still owns it.
                m_wrapped = null;
            }
        }

        /// <summary>
        /// Gets or sets the time region that this EventSet is valid over.
        /// </summary>
        public override TimeRegion TimeRegion
        {
            get { return m_wrapped.TimeRegion; }
            // The setter writes through to the wrapped set, so changing the region here changes it
            // for every other user of that set as well.
            set { m_wrapped.TimeRegion = value; }
        }

        /// <summary>
        /// Gets or sets the data that to be used in the calculation, e.g. the Experiment or Drag.
        /// </summary>
        public new DataSelection DataSelection
        {
            // This is declared with new rather than override, so a call through an EventSet
            // reference reaches the base member, not this forwarding one.
            get { return m_wrapped.DataSelection; }
            set { m_wrapped.DataSelection = value; }
        }

        /// <summary>
        /// Gets or sets the Calculation Region mode.  Some structures can be calculated by backwards or forwards
        /// extrapolation when outside the time region, for example, channel averages, or scripts.
        /// </summary>
        public override CalculationRegionMode CalculationRegion
        {
            get { return m_wrapped.CalculationRegion; }
            set { m_wrapped.CalculationRegion = value; }
        }

        /// <summary>
        /// Gets the channel dependencies of this DataProvider.  
        /// </summary>
        /// <param name="aDependencies">A List of the channel dependencies</param>
        public override void GetChannelDependencies(ref List<Channel> aDependencies)
        {
            m_wrapped.GetChannelDependencies(ref aDependencies);
        }

        /// <summary>
        /// Gets the Name of this EventSet.
        /// </summary>
        public override string Name
        {
            // Only Name is answered locally; it is what makes the wrapper show the set under
            // another name.
            get { return m_name; }
        }

        /// <summary>
        /// Gets the number of events in this EventSet.
        /// </summary>
        public override int Count
        {
            get { return m_wrapped.Count; }
        }

        /// <summary>
        /// The index goes straight to the wrapped set, which decides its valid range.
        /// </summary>
        public override Event this[int index]
        {
            get { return m_wrapped[index]; }
        }

        /// <summary>
        /// This method returns the nearest event index, given a certain time.
        /// </summary>
        /// <param name="time">The time from which to search for nearest event.</param>
        /// <param name="searchForwards">True to search forwards from the given time, false to search backwards</param>
        /// <returns>The index of the nearest event, given the sampling direction.  Will return -1 if 
        /// no event can be found in that direction.</returns>
        public override int GetNearestEvent(long time, bool searchForwards)
        {
            // The result comes from the wrapped set, including -1 when no event lies in that
            // direction.
            return m_wrapped.GetNearestEvent(time, searchForwards);
        }

        /// <summary>
        /// This method returns the nearest event index, given a certain time.
        /// </summary>
        /// <param name="time">The time from which to search for nearest event.</param>
        /// <param name="searchForwards">True to search forwards from the given time, false to search backwards</param>
        /// <param name="regionLimits">limit the resulting event to be within a region</param>
        /// <returns>The index of the nearest event, given the sampling direction.  Will return -1 if 
        /// no event can be found in that direction.</returns>
        public override int GetNearestEvent(long time, bool searchForwards, TimeRegion regionLimits)
        {
            return m_wrapped.GetNearestEvent(time, searchForwards, regionLimits);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the event set.
        /// </summary>
        /// <returns>An enumerator</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // This is an explicit implementation, so code that enumerates through IEnumerable
            // walks the wrapped set's events.
            return ((IEnumerable)m_wrapped).GetEnumerator();
        }

        /// <summary>
        /// Gets the events of the wrapped EventSet.
        /// </summary>
        public override IList<Event> Data
        {
            // This returns whatever list the wrapped set returns, without building a new one here.
            get { return m_wrapped.Data; }
        }
    }
}
