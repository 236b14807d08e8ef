/*
 * Keeps the list of licence servers and a network-licensing switch in static state, loaded once
 * from the current user's registry by the static constructor and written back only when Save is
 * called. The list is an observable collection, so views can follow additions and removals, while
 * edits to a single server raise that server's own events. UpdateIntegratedManagerConfig does not
 * call Save: it pushes the in-memory list to the local licence manager, so a caller that wants
 * both must call both.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security;
using System.Text;
using Microsoft.Win32;
using SafeNet.Sentinel;

namespace Qualefen.SoftwareLicensing
{
    /// <summary>
    /// The licence servers searched for network licences, kept per user in the registry. The
    /// licence manager of this computer is always the first entry.
    /// </summary>
    public static class NetworkServers
    {
        private const string s_softwareLicensingSettingsKey = @"SOFTWARE\Qualefen Electronics Ltd\Software Licensing\Settings";
        private const string s_networkLicensingEnabledValueName = "NetworkLicensingEnabled";
        private const string s_serversValueName = "NetworkServers";
        private const string s_descriptionsValueName = "NetworkServerDescriptions";
        private const string s_localhostIp = "127.0.0.1";
        private static readonly RegistryKey s_rootKey = Registry.CurrentUser;

        private static bool s_networkLicensingEnabled;

        static NetworkServers()
        {
            // The local server is added before anything is read, so it keeps index 0 whatever the
            // registry holds.
            Servers = new ObservableCollection<NetworkServer> { NetworkServer.LocalhostServer };
            s_networkLicensingEnabled = s_rootKey.ReadBool(s_softwareLicensingSettingsKey, s_networkLicensingEnabledValueName);

            using (var key = s_rootKey.OpenSubKey(s_softwareLicensingSettingsKey))
            {
                // A missing key, or a value of another kind, gives an empty array, so the list
                // then holds the local server alone.
                var servers = key?.GetValue(s_serversValueName) as string[] ?? new string[0];
                var descriptions = key?.GetValue(s_descriptionsValueName) as string[] ?? new string[0];

                for (int i = 0; i < servers.Length; i++)
                {
                    // Descriptions are matched to servers by index, and extra descriptions are
                    // ignored; for example, three servers and two descriptions give the third
                    // server an empty description.
                    Servers.Add(new NetworkServer(servers[i], i < descriptions.Length ? descriptions[i] : string.Empty, true));
                }
            }
        }

        public static ObservableCollection<NetworkServer> Servers { get; private set; }

        public static bool NetworkLicensingEnabled
        {
            get { return s_networkLicensingEnabled; }
            set
            {
                if (s_networkLicensingEnabled != value)
                {
                    s_networkLicensingEnabled = value;
                    NetworkLicensingEnabledChanged?.Invoke(null, EventArgs.Empty);
                }
            }
        }

        public static event EventHandler NetworkLicensingEnabledChanged;

        /// <summary>
        /// Stores the switch and the remote servers with their descriptions.
        /// </summary>
        public static void Save()
        {
            // The local server is left out because the constructor adds it on every load; storing
            // it would make it appear twice.
            var remoteServers = Servers.Where(server => !server.IsLocalhost).ToList();

            s_rootKey.SaveBool(s_softwareLicensingSettingsKey, s_networkLicensingEnabledValueName, NetworkLicensingEnabled);

            using (var key = s_rootKey.CreateSubKey(s_softwareLicensingSettingsKey, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                // Null names and descriptions are written as empty strings, so both arrays keep
                // the same length and order, which the index matching on load relies on.
                key.SetValue(s_serversValueName, remoteServers.Select(server => server.Server ?? string.Empty).ToArray(), RegistryValueKind.MultiString);
                key.SetValue(s_descriptionsValueName, remoteServers.Select(server => server.Description ?? string.Empty).ToArray(), RegistryValueKind.MultiString);
            }
        }

        /// <summary>
        /// Hands the remote servers to the licence manager of this computer, so it searches them
        /// while network licensing is switched on. Nothing is written when it cannot be reached.
        /// </summary>
        public static void UpdateIntegratedManagerConfig()
        {
            var adminApi = new AdminApi(s_localhostIp);

            if (adminApi.connect() == AdminStatus.HASP_STATUS_OK)
            {
                var config = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><config>");

                if (NetworkLicensingEnabled)
                {
                    // Blank addresses are skipped here, although Save still stores them. With the
                    // switch off, no address is appended, so the configuration that is written
                    // lists no servers.
                    foreach (var server in Servers.Where(server => !server.IsLocalhost && !string.IsNullOrWhiteSpace(server.Server)))
                    {
                        config.AppendFormat("<serveraddr>{0}</serveraddr>", SecurityElement.Escape(server.Server));
                    }
                }

                config.Append("<writeconfig /></config>");

                string result = null;
                adminApi.adminSet(config.ToString(), ref result);
            }
        }
    }
}
