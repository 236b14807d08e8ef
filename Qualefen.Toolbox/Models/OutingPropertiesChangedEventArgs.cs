using System;
using Microsoft.Practices.Prism.Events;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.Models
{
    /// <summary>
    /// Event args for outing changed based on OutingProperties
    /// </summary>
    public abstract class OutingPropertiesChangedEventArgsBase : EventArgs
    {
        #region Properties

        /// <summary>
        /// Outing properties changed
        /// </summary>
        public OutingProperties OutingProperties { get; private set; }

        /// <summary>
        /// Outing selected event type
        /// </summary>
        public abstract Type OutingSelectedEventType { get; protected set; }

        #endregion Properties

        #region Ctor

        /// <summary>
        /// OutingPropertiesChangedEventArgsBase
        /// </summary>
        /// <param name="outingProperties"> Outing properties </param>
        protected OutingPropertiesChangedEventArgsBase(OutingProperties outingProperties)
        {
            // The setter is private, so the properties passed here stay fixed for the life of the
            // event args; a null argument is stored as is.
            this.OutingProperties = outingProperties;
        }

        #endregion Ctor

    }

    /// <summary>
    /// OutingPropertiesChangedEventArgs
    /// </summary>
    public class OutingPropertiesChangedEventArgs<TOutingSelectedEvent> : OutingPropertiesChangedEventArgsBase
        where TOutingSelectedEvent : CompositePresentationEvent<Outing>, new()
    {
        #region Properties

        /// <summary>
        /// Outing selected event type
        /// </summary>
        public override Type OutingSelectedEventType { get; protected set; }

        #endregion Properties

        #region Ctor

        /// <summary>
        /// OutingPropertiesChangedEventArgs
        /// </summary>
        /// <param name="outingProperties"> Outing properties </param>
        public OutingPropertiesChangedEventArgs(OutingProperties outingProperties)
            :base(outingProperties)
        {
            // Records the closed generic argument so handlers holding only the base type can tell
            // which outing selected event to raise, given that the constraint guarantees it
            // derives from CompositePresentationEvent of Outing.
            OutingSelectedEventType = typeof (TOutingSelectedEvent);
        }

        #endregion Ctor

    }
}
