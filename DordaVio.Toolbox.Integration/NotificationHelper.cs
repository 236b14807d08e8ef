using System;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    /// A helper class for subscribing to and unsubscribing from event notifications.
    /// </summary>
    class NotificationHelper
    {

        /// <summary>
        /// Subscribes to event notifications from the specified source object.
        /// Returns a cookie which can be later used to unsubscribe from notifications
        /// if the source is still valid.
        /// </summary>
        /// <param name="objSource">An <see cref="System.Object"/> which should support the
        /// <see cref="ITbxNotifications"/> interface.</param>
        /// <param name="objSink">An <see cref="System.Object"/> which should be the object which 
        /// handles the event notifications</param>
        /// <param name="iface">A <see cref="System.Type"/> representing the interface over which
        /// the notifications should be sent.</param>
        /// <param name="nCookie">An <see cref="System.Int32"/> object reference to be used to store
        /// the cookie value.</param>
        internal static void SubscribeToObject(object objSource, object objSink, Type iface, ref int nCookie)
        {
            // With a null source or sink, nothing is subscribed and the cookie is left unchanged.
            if (objSource != null && objSink != null)
            {
                using (new PreventReentrancy()) // BUG16109 - can't return last error info because notifications use external callbacks (even though they are on the same thread)
                {
                    // The source must implement ITbxNotifications and the sink must implement
                    // iface. Otherwise this silently does nothing and the cookie is unchanged. The
                    // interface GUID is passed in braced "B" form.
                    if (objSource is ITbxNotifications && iface.IsInstanceOfType(objSink))
                    {
                        ((ITbxNotifications)objSource).Advise(iface.GUID.ToString("B"), objSink, out nCookie);
                    }
                }
            }
        }

        /// <summary>
        /// Stops subscribing to event notifications from the specified source object
        /// using the cookie. Sets the cookie to 0.
        /// </summary>
        /// <param name="objSource">An <see cref="System.Object"/> which should support the
        /// <see cref="ITbxNotifications"/> interface.</param>
        /// <param name="nCookie">An <see cref="System.Int32"/> object reference to the cookie
        /// value.</param>
        internal static void UnsubscribeFromObject(object objSource, ref int nCookie)
        {
            if (objSource != null)
            {
                using (new PreventReentrancy()) // BUG16109 - can't return last error info because notifications use external callbacks (even though they are on the same thread)
                {
                    // A source without ITbxNotifications leaves the cookie unchanged.
                    if (objSource is ITbxNotifications)
                    {
                        ((ITbxNotifications)objSource).UnAdvise(nCookie);
                        // Resetting the cookie to zero marks the subscription as ended.
                        nCookie = 0;
                    }
                }
            }
        }
    }
}
