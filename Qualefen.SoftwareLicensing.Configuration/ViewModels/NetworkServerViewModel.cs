using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Qualefen.SoftwareLicensing.Configuration.Properties;
using DordaVio.Diagnostics;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
    /// <summary>
    /// View model for one network licence server entry; its "Server" error is set by Validate and
    /// then rechecked by ValidateResolved against the other entries in the owning collection.
    /// </summary>
    internal class NetworkServerViewModel : ErrorNotificationObject
    {
        public NetworkServerViewModel(NetworkServersViewModel servers, NetworkServer server, bool validateSelf = false)
        {
            // Set the settings
            m_servers = servers;
            // When false, editing Server clears the resolved state but does not revalidate, so the
            // owner must call Validate and ValidateResolved itself.
            m_validateSelf = validateSelf;

            // Remember the assigned server
            NetworkServer = server;

            // Initialise the collection view
            ListCollectionView collectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(m_licenses);
            // Sorting on HasExpired ascending lists licences that have not expired before those
            // that have; Id then orders entries within each group.
            collectionView.SortDescriptions.Add(new SortDescription("HasExpired", ListSortDirection.Ascending));
            collectionView.SortDescriptions.Add(new SortDescription("Id", ListSortDirection.Ascending));

            // Validate the entries
            Validate();
            // ValidateResolved must run after Validate, since it starts from the error Validate
            // wrote and can only add a duplicate error on top of it.
            ValidateResolved();
        }

        // The underlying network server
        public NetworkServer NetworkServer
        {
            get;
            private set;
        }

        // The server address
        public string Server
        {
            get { return NetworkServer.Server; }
            set
            {
                if (value != Server)
                {
                    // The wait cursor covers the blocking DNS lookup and licence query that
                    // revalidation may start; it is reset only when this block runs through
                    // without throwing.
                    Mouse.OverrideCursor = Cursors.Wait;
                    // Licences, resolved name and addresses are cleared before the new value is
                    // stored, so the lookup in Validate runs again for the new address.
                    Licenses = null;
                    ResolvedServer = null;
                    AddressList = null;
                    NetworkServer.Server = value;
                    OnPropertyChanged("Server");
                    if (m_validateSelf)
                    {
                        Validate();
                        ValidateResolved();
                    }
                    Mouse.OverrideCursor = null;
                }
            }
        }

        // The resolved server address
        public string ResolvedServer
        {
            get;
            private set;
        }

        // The address list
        private IEnumerable<System.Net.IPAddress> AddressList
        {
            get;
            set;
        }

        // Indicates if the ip address is valid
        public bool ServerValid => !HasErrors;

        // Indicates if the object is read only
        public bool IsReadOnly => NetworkServer.IsLocalhost;

        public string Description
        {
            get { return NetworkServer.Description; }
            set
            {
                if (value != Description)
                {
                    NetworkServer.Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        // The license information for the server
        public IEnumerable<LicenseContainer> Licenses
        {
            get { return m_licenses; }
            protected set
            {
                m_licenses.Clear();
                if (value != null)
                {
                    // Containers holding no products are left out of the list.
                    foreach (LicenseContainer productLicense in value.Where(l => l.Products.Any()))
                    {
                        m_licenses.Add(productLicense);
                    }
                }
            }
        }

        // Indicates if a license refresh is pending
        public bool LicenseRefreshPending
        {
            get { return m_licenseRefreshPending; }
            internal set
            {
                if (m_licenseRefreshPending != value)
                {
                    m_licenseRefreshPending = value;
                    OnPropertyChanged("LicenseRefreshPending");
                }
            }
        }
        bool m_licenseRefreshPending;

        // Provides any error from querying the license information
        public string LicenseQueryError
        {
            get { return m_licenseQueryError; }
            private set
            {
                if (m_licenseQueryError != value)
                {
                    m_licenseQueryError = value;
                    OnPropertyChanged("LicenseQueryError");
                    // FailedToGetLicenses is derived from this value, so bindings to it must be
                    // told when it changes.
                    OnPropertyChanged("FailedToGetLicenses"); // May have changed
                }
            }
        }
        string m_licenseQueryError;

        // Determines of the license query was successful
        public bool FailedToGetLicenses
        {
            get { return !string.IsNullOrEmpty(LicenseQueryError); }
        }

        // Used to validate the network server object (server only)
        public void Validate()
        {
            // Validate the server address
            string result = string.Empty;
            // These checks are exclusive, so only the first failure found is reported; a blank
            // entry is never compared against the other servers.
            if (string.IsNullOrEmpty(Server))
            {
                result = Resources.Error_NoServerSet;
            }
            else if (Server.Equals(s_localhostIp, StringComparison.OrdinalIgnoreCase))
            {
                result = Resources.Error_LocalHostSet;
            }
            else if (m_servers.Servers.Where(s => !ReferenceEquals(s, this)).Any(s => s.Server == Server))
            {
                result = Resources.Error_DuplicateServer;
            }

            // If the address is set check it's in the correct format
            if (!string.IsNullOrEmpty(Server) && string.IsNullOrEmpty(result))
            {
                // Check that it's not the local host name
                if (string.Equals(Server, s_hostName, StringComparison.OrdinalIgnoreCase))
                {
                    result = Resources.Error_LocalHostSet;
                }
                else
                {
                    UriHostNameType uriHostNameType = Uri.CheckHostName(Server);
                    switch (uriHostNameType)
                    {
                        case UriHostNameType.Unknown:
                            result = Resources.Error_InvalidHostNameOrIpAddress;
                            break;
                        case UriHostNameType.Dns:
                            // A DNS entry ending in '.' shouldn't be allowed according to the documentation.
                            // Unfortunately, it doesn't seem to catch entries ending with '.' although the check
                            // in GetHostEntry does, which does allow us to determine the server is invalid.
                            // Therefore, we'll manually check for the '.' and report the error.
                            // However, in addition, a DNS entry ending with '.' doesn't get reported as IPv4, despite
                            // it being formatted as such, so it's only really catching entries such as 20.1.1000,
                            // which are mistakes that we should report to the user anyway.
                            if (Server.EndsWith(".", StringComparison.Ordinal))
                            {
                                result = Resources.Error_InvalidHostNameOrIpAddress;
                            }
                            else if (Regex.Match(Server, s_ipv4FormatPattern).Success)
                            {
                                System.Net.IPAddress t;
                                if (!System.Net.IPAddress.TryParse(Server, out t))
                                {
                                    result = Resources.Error_InvalidHostNameOrIpAddress;
                                }
                            }
                            else if (Regex.Match(Server, s_invalidIpv4FormatPattern).Success)
                            {
                                result = Resources.Error_InvalidHostNameOrIpAddress;
                            }
                            break;
                        // Basic, IPv4 or IPv6: Let GetHostEntry determine the result
                        case UriHostNameType.Basic:
                        case UriHostNameType.IPv4:
                        case UriHostNameType.IPv6:
                            break;
                        default:
                            throw new InvalidEnumArgumentException(nameof(uriHostNameType), (int)uriHostNameType, typeof(UriHostNameType));
                    }

                    // Try to resolve the IP address. This may result in an exception or the query timing out
                    if (ResolvedServer == null && string.IsNullOrEmpty(result))
                    {
                        // Query the host entry and attempt to access license information
                        ResolvedServer = string.Empty;
                        try
                        {
                            // Query the host, but override the wait as it will always take a while for GetHostEntry to bail out and in the GetEntitlements
                            var handler = new GetHostEntryHandler(System.Net.Dns.GetHostEntry);
                            // GetHostEntry is run through an asynchronous delegate so it can be
                            // abandoned after s_dnsLookupTimeoutMs; on a timeout no error is
                            // written here, and ValidateResolved then reports the server as
                            // unresolved.
                            IAsyncResult asyncResult = handler.BeginInvoke(Server, null, null);
                            if (asyncResult.AsyncWaitHandle.WaitOne(s_dnsLookupTimeoutMs, false))
                            {
                                // Okay, check the name. Use this object for localhost, as it's already set up to talk to the local software server
                                System.Net.IPHostEntry hostEntry = handler.EndInvoke(asyncResult);
                                // For the built-in localhost entry the typed name is kept as
                                // entered, because the local host name check just below would
                                // otherwise reject it.
                                if (ReferenceEquals(NetworkServer, NetworkServer.LocalhostServer))
                                {
                                    ResolvedServer = Server;
                                    AddressList = hostEntry.AddressList;
                                    RefreshLicenses();
                                }
                                else if (string.Equals(hostEntry.HostName, s_hostName, StringComparison.OrdinalIgnoreCase))
                                {
                                    result = Resources.Error_LocalHostSet;
                                }
                                else
                                {
                                    ResolvedServer = hostEntry.HostName;
                                    AddressList = hostEntry.AddressList;
                                    RefreshLicenses();
                                }
                            }
                        }
                        catch (System.Net.Sockets.SocketException)
                        {
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            result = Resources.Error_HostNameTooLong;
                        }
                        catch (ArgumentException)
                        {
                            result = Resources.Error_InvalidHostNameOrIpAddress;
                        }
                    }
                }
            }

            // Write the result
            if (string.IsNullOrEmpty(result))
            {
                ClearError("Server");
            }
            else
            {
                AddError("Server", result);
            }
        }

        // Used to validate the resolved server address
        public void ValidateResolved()
        {
            // Retain the initial error message
            string result = this["Server"];

            // Look for duplicate servers
            bool isResolved = !string.IsNullOrEmpty(ResolvedServer);
            // Two entries spelled differently but resolving to the same host name are treated as
            // duplicates.
            if (isResolved && m_servers.Servers.Where(s => !ReferenceEquals(s, this)).Any(s => s.ResolvedServer == ResolvedServer))
            {
                result = Resources.Error_DuplicateServer;
            }
            else if (AddressList != null && m_servers.Servers.Where(s => !ReferenceEquals(s, this) && s.AddressList != null).Any(s => s.AddressList.Any(ip => AddressList.Contains(ip))))
            {
                result = Resources.Error_DuplicateServer;
            }

            // Write the result
            if (string.IsNullOrEmpty(result))
            {
                ClearError("Server");
                // Without a resolved name no licence query can have run, so its error area shows
                // why: "not resolved", or the validation error.
                if (!isResolved)
                {
                    LicenseQueryError = Resources.Error_ServerNotResolved;
                }
            }
            else
            {
                AddError("Server", result);
                if (!isResolved)
                {
                    LicenseQueryError = result;
                }
            }
        }

        // Refreshes the server info
        // Note, this can be relatively slow as it's blocking, we don't want to do it on app initialisation as the
        // server may be down and it will take a while to abort so it's worrying to do it during a save.
        internal void RefreshLicenses(bool retryOnFailure = false)
        {
            // Both values are required, because the query uses the typed Server while the check
            // uses ResolvedServer; empty means the lookup failed or timed out.
            if (!string.IsNullOrEmpty(ResolvedServer) && !string.IsNullOrWhiteSpace(Server))
            {
                string result;
                // This call blocks the calling thread until the entitlement query returns or
                // fails.
                Licenses = ServerEntitlements.GetEntitlements(Server, retryOnFailure, out result);
                LicenseQueryError = result;
            }
            else
            {
                Licenses = null;
                LicenseQueryError = Resources.Error_ServerNotResolved;
            }
        }

        // Clears the server info
        internal void ClearServerInfo()
        {
            Licenses = null;
            ResolvedServer = null;
            AddressList = null;
        }

        // Constants
        private static readonly string s_localhostIp = "127.0.0.1";
        private static readonly string s_ipv4FormatPattern = @"^([0-9]{1,3}\.){0,3}[0-9]{1,3}$";
        /// <summary>
        /// Matches two or more dot-separated groups; it is only tested when the pattern above has
        /// failed, so in practice it matches five or more groups.
        /// </summary>
        private static readonly string s_invalidIpv4FormatPattern = @"^([0-9]{1,3}\.)+[0-9]{1,3}$";
        /// <summary>
        /// Read once per process, so a change to the machine's name takes effect only after a
        /// restart.
        /// </summary>
        private static readonly string s_hostName = System.Net.Dns.GetHostName();
        private const int s_dnsLookupTimeoutMs = 2000;

        // Helper to perform call to get host entry
        private delegate System.Net.IPHostEntry GetHostEntryHandler(string ip);

        // Member variables
        private readonly NetworkServersViewModel m_servers;
        private readonly bool m_validateSelf;
        private readonly ObservableCollection<LicenseContainer> m_licenses = new ObservableCollection<LicenseContainer>();
    }
}
