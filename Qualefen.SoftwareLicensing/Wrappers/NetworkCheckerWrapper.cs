/*
 * Checks internet reachability with a HEAD request to a fixed site, and lets callers subscribe to
 * network address changes.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Wrappers
{
    public class NetworkCheckerWrapper : INetworkChecker
    {
        private const string s_website = "https://www.qualefen.com/";

        public bool IsConnectedToInternet()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(s_website);
                request.Method = "HEAD";
                request.Timeout = 5000;

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // Only a 200 answer counts as connected. A timeout after 5000 ms, an error
                    // status (which GetResponse raises as a WebException) or any other failure
                    // returns false.
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch
            {
                return false;
            }
        }

        public void SubscribeNetworkChange(EventHandler handler)
        {
            // Each call wraps handler.Invoke in a new delegate. Delegates with the same target and
            // method compare equal, so unsubscribing works when the same handler instance is
            // passed.
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(handler.Invoke);
        }

        public void UnsubscribeNetworkChange(EventHandler handler)
        {
            NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(handler.Invoke);
        }
    }
}
