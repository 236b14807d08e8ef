using System;

namespace Qualefen.SoftwareLicensing.Interfaces
{
    /// <summary>
    /// Interface for session event handling
    /// </summary>
    public interface ISessionEventsProvider
    {
        /// <summary>
        /// Subscribes to session ended events
        /// </summary>
        /// <param name="handler">Event handler for session ended events</param>
        void SubscribeSessionEnded(EventHandler handler);
        
        /// <summary>
        /// Unsubscribes from session ended events
        /// </summary>
        /// <param name="handler">Event handler to remove</param>
        void UnsubscribeSessionEnded(EventHandler handler);
    }
}
