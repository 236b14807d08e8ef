using System;
using Microsoft.Win32;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Wrappers
{
    public class SessionEventsProviderWrapper : ISessionEventsProvider
    {
        public void SubscribeSessionEnded(EventHandler handler)
        {
            // As in NetworkCheckerWrapper, the wrapping delegate compares equal for the same
            // handler, so the matching unsubscribe removes it.
            SystemEvents.SessionEnded += new SessionEndedEventHandler(handler.Invoke);
        }

        public void UnsubscribeSessionEnded(EventHandler handler)
        {
            SystemEvents.SessionEnded -= new SessionEndedEventHandler(handler.Invoke);
        }
    }
}
