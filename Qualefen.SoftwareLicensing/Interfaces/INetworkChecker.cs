using System;

namespace Qualefen.SoftwareLicensing.Interfaces
{
    /// <summary>
    /// Interface for network connectivity operations
    /// </summary>
    public interface INetworkChecker
    {
        /// <summary>
        /// Checks if the computer is connected to the internet
        /// </summary>
        /// <returns>True if connected to the internet, false otherwise</returns>
        bool IsConnectedToInternet();
        
        /// <summary>
        /// Subscribes to network availability changes
        /// </summary>
        /// <param name="handler">Event handler for network changes</param>
        void SubscribeNetworkChange(EventHandler handler);
        
        /// <summary>
        /// Unsubscribes from network availability changes
        /// </summary>
        /// <param name="handler">Event handler to remove</param>
        void UnsubscribeNetworkChange(EventHandler handler);
    }
}
