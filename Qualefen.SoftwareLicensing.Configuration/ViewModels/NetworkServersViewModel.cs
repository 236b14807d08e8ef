/*
 * Keeps the ordered list of network license servers for the configuration UI by mirroring the
 * static NetworkServers.Servers collection into NetworkServerViewModel wrappers. Commands never
 * edit Servers directly. They change NetworkServers.Servers, and its CollectionChanged handler
 * then inserts, removes or moves the matching wrapper, revalidates, registers new servers with the
 * local admin service through AdminApi, and saves. The current item of the collection view decides
 * which commands are enabled, while a separate hide-expired-licenses flag is stored in the current
 * user's registry. Dispose detaches the handlers from the static NetworkServers events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;
using Qualefen.SoftwareLicensing.Configuration.Views;
using Qualefen.SoftwareLicensing.Interfaces;
using Microsoft.Win32;
using SafeNet.Sentinel;

namespace Qualefen.SoftwareLicensing.Configuration.ViewModels
{
    internal class NetworkServersViewModel : NotificationObject, IDisposable
    {
        /// <summary>
        /// Query format passed to adminGet, asking the admin service for the serveraddr entries of
        /// its configuration, which are read as the servers already in the search table.
        /// </summary>
        private const string s_haspGetKnownServersFormat = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><admin>  <config>    <element name=\"serveraddr\" />  </config></admin>";
        /// <summary>
        /// Scope passed with that query; the haspscope element is empty and holds no filter
        /// elements.
        /// </summary>
        private const string s_haspGlobalScope = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n<haspscope/>";
        /// <summary>
        /// Both admin calls connect to the service on this machine, not to any listed server.
        /// </summary>
        private const string s_localhostIp = "127.0.0.1";
        /// <summary>
        /// Source name attached to every log entry written here.
        /// </summary>
        private const string s_source = "NetworkServersViewModel";
        private static readonly RegistryKey s_rootKey = Registry.CurrentUser;
        /// <summary>
        /// Opened under HKEY_CURRENT_USER through s_rootKey, so the setting is per user.
        /// </summary>
        private static readonly string s_softwareLicensingSettingsKey = @"SOFTWARE\Qualefen Electronics Ltd\Software Licensing\Settings";
        private static readonly string s_hideExpiredLicensesValueName = "HideExpiredLicenses";
        private readonly ILicenseUpdateLogger m_logger;
        /// <summary>
        /// Set by Load in the constructor and written back by Save on every change; stays false
        /// when the key or value is absent.
        /// </summary>
        private bool m_hideExpiredLicenses;
        /// <summary>
        /// The default view of Servers is shared with any control bound to that collection, so its
        /// current item and position are the selection the commands act on.
        /// </summary>
        private readonly ListCollectionView m_serversView;

        public NetworkServersViewModel(ILicenseUpdateLogger logger)
        {
            m_logger = logger;
            this.AddServer = new ParameterlessCommand(this.OnAddServer);
            this.RemoveServer = new ParameterlessCommand(this.OnRemoveServer);
            this.MoveServerUp = new ParameterlessCommand(this.OnMoveServerUp);
            this.MoveServerDown = new ParameterlessCommand(this.OnMoveServerDown);
            this.RefreshServers = new ParameterlessCommand(this.OnRefreshServers);
            this.Servers = new ObservableCollection<NetworkServerViewModel>();
            // Wrappers for the existing servers are created here, before the CollectionChanged
            // handler is attached, so they are not added a second time by that handler.
            this.HookupServers(0, NetworkServers.Servers);
            m_serversView = (ListCollectionView)CollectionViewSource.GetDefaultView(this.Servers);
            m_serversView.CurrentChanged += this.m_serversView_CurrentChanged;
            NetworkServers.NetworkLicensingEnabledChanged += this.NetworkServers_NetworkLicensingEnabledChanged;
            // These handlers sit on static members and keep this object reachable until Dispose
            // removes them.
            NetworkServers.Servers.CollectionChanged += this.NetworkServers_Servers_CollectionChanged;

            // Load writes the field directly, bypassing the setter, so reading the stored value
            // neither logs nor saves it again.
            this.Load();
            m_logger.LogInformation(s_source, this.NetworkLicensingEnabled ? "Remote servers enabled" : "Remote servers disabled");
            m_logger.LogInformation(s_source, this.HideExpiredLicenses ? "Expired licenses hidden" : "Expired licenses shown");
            this.LogServers();
            this.UpdateCommands();
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_serversView.CurrentChanged -= this.m_serversView_CurrentChanged;
                NetworkServers.NetworkLicensingEnabledChanged -= this.NetworkServers_NetworkLicensingEnabledChanged;
                NetworkServers.Servers.CollectionChanged -= this.NetworkServers_Servers_CollectionChanged;
                // Detaches the per-server handlers and empties Servers, dropping the wrappers.
                this.UnhookServers();
            }
        }

        #region Public properties

        public bool NetworkLicensingEnabled
        {
            get
            {
                return NetworkServers.NetworkLicensingEnabled;
            }
            set
            {
                // Equal values are skipped to avoid a redundant log entry and notification; if
                // NetworkServers raises NetworkLicensingEnabledChanged for this, the handler below
                // saves NetworkServers.
                if (value != this.NetworkLicensingEnabled)
                {
                    NetworkServers.NetworkLicensingEnabled = value;
                    m_logger.LogInformation(s_source, value ? "Remote servers enabled" : "Remote servers disabled");
                    this.OnPropertyChanged("NetworkLicensingEnabled");
                }
            }
        }

        public bool HideExpiredLicenses
        {
            get
            {
                return m_hideExpiredLicenses;
            }
            set
            {
                // Each real change is persisted to the registry at once through Save.
                if (m_hideExpiredLicenses != value)
                {
                    m_hideExpiredLicenses = value;
                    m_logger.LogInformation(s_source, value ? "Expired licenses hidden" : "Expired licenses shown");
                    this.Save();
                    this.OnPropertyChanged("HideExpiredLicenses");
                }
            }
        }

        public ObservableCollection<NetworkServerViewModel> Servers { get; private set; }

        #endregion // Public properties

        #region Commands

        public ParameterlessCommand AddServer { get; private set; }

        public ParameterlessCommand RemoveServer { get; private set; }

        public ParameterlessCommand MoveServerUp { get; private set; }

        public ParameterlessCommand MoveServerDown { get; private set; }

        public ParameterlessCommand RefreshServers { get; private set; }

        #endregion // Commands

        #region Persistence

        private void Load()
        {
            RegistryKey settingsKey = null;
            try
            {
                // OpenSubKey returns null when the key has never been written, leaving the field
                // false.
                settingsKey = s_rootKey.OpenSubKey(s_softwareLicensingSettingsKey);
                if (settingsKey != null)
                {
                    // A missing value defaults to 0, read as false; any nonzero DWORD means hide.
                    m_hideExpiredLicenses = (int)settingsKey.GetValue(s_hideExpiredLicensesValueName, 0) != 0;
                }
            }
            finally
            {
                if (settingsKey != null)
                {
                    settingsKey.Close();
                    settingsKey.Dispose();
                }
            }
        }

        private void Save()
        {
            RegistryKey settingsKey = null;
            try
            {
                // CreateSubKey opens the key or creates it on first save, so Save works before any
                // value exists.
                settingsKey = s_rootKey.CreateSubKey(s_softwareLicensingSettingsKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                settingsKey.SetValue(s_hideExpiredLicensesValueName, this.HideExpiredLicenses ? 1 : 0, RegistryValueKind.DWord);
            }
            finally
            {
                if (settingsKey != null)
                {
                    settingsKey.Close();
                    settingsKey.Dispose();
                }
            }
        }

        #endregion // Persistence

        #region Helper methods

        /// <summary>
        /// Wraps each server in turn, subscribes to its change events and inserts the wrapper at
        /// consecutive positions, so Servers keeps the order of NetworkServers.Servers. Example:
        /// one server added at NewStartingIndex 3 gets its wrapper at Servers[3].
        /// </summary>
        private void HookupServers(int index, IEnumerable<NetworkServer> servers)
        {
            foreach (var server in servers)
            {
                server.ServerChanged += this.server_ServerChanged;
                server.DescriptionChanged += this.server_DescriptionChanged;
                this.Servers.Insert(index, new NetworkServerViewModel(this, server, false));
                index++;
            }
        }

        /// <summary>
        /// Reverse of HookupServers for the whole list, reaching each NetworkServer through its
        /// wrapper.
        /// </summary>
        private void UnhookServers()
        {
            foreach (var serverVM in this.Servers)
            {
                serverVM.NetworkServer.ServerChanged -= this.server_ServerChanged;
                serverVM.NetworkServer.DescriptionChanged -= this.server_DescriptionChanged;
            }
            this.Servers.Clear();
        }

        /// <summary>
        /// The dialog edits a fresh blank server through a self-validating wrapper; only an
        /// accepted, non-blank result is added to NetworkServers.Servers, and the wrapper kept in
        /// Servers is then created by the collection-changed handler, not here.
        /// </summary>
        private void OnAddServer()
        {
            m_logger.LogInformation(s_source, "Showing add server dialog");
            NetworkServer server = new NetworkServer(string.Empty, string.Empty, true);
            var addServerDialog = new AddServerDialog(new NetworkServerViewModel(this, server, validateSelf: true));
            addServerDialog.Owner = Application.Current.MainWindow;
            bool? accepted = addServerDialog.ShowDialog();
            if (accepted == true && !string.IsNullOrWhiteSpace(server.Server))
            {
                m_logger.LogInformation(s_source, $"Adding server \"{server.Server}\"");
                NetworkServers.Servers.Add(server);
                // Adding a server also turns network licensing on when it was off.
                if (!this.NetworkLicensingEnabled)
                {
                    m_logger.LogInformation(s_source, "Enabling remote servers");
                    this.NetworkLicensingEnabled = true;
                }
            }
            else
            {
                m_logger.LogInformation(s_source, "No server added");
            }
        }

        /// <summary>
        /// Relies on UpdateCommands having disabled this command when nothing is selected or
        /// position 0 is selected.
        /// </summary>
        private void OnRemoveServer()
        {
            NetworkServerViewModel server = (NetworkServerViewModel)m_serversView.CurrentItem;
            m_logger.LogInformation(s_source, $"Removing server \"{server.NetworkServer.Server}\"");
            NetworkServers.Servers.Remove(server.NetworkServer);
            // A count of 1 means only the first, non-removable entry remains; a non-null dialog
            // result becomes the new NetworkLicensingEnabled value, and a null result leaves it
            // unchanged.
            if (NetworkServers.Servers.Count == 1 && this.NetworkLicensingEnabled)
            {
                m_logger.LogInformation(s_source, "Prompting to disable remote servers");
                var disableRemoteServersDialog = new DisableRemoteServersDialog(m_logger) { Owner = Application.Current.MainWindow };
                bool? enableRemoteServers = disableRemoteServersDialog.ShowDialog();
                if (enableRemoteServers.HasValue)
                {
                    m_logger.LogInformation(s_source, "Disabling remote servers");
                    this.NetworkLicensingEnabled = enableRemoteServers.Value;
                }
                else
                {
                    m_logger.LogInformation(s_source, "User chose not to enable remote servers");
                }
            }
        }

        /// <summary>
        /// Moves within NetworkServers.Servers, and the Move notification then moves the wrapper.
        /// UpdateCommands enables this only from position 2 on, so the target index is at least 1
        /// and nothing moves into position 0.
        /// </summary>
        private void OnMoveServerUp()
        {
            m_logger.LogInformation(s_source, "Moving server up");
            int index = m_serversView.CurrentPosition;
            NetworkServers.Servers.Move(index, index - 1);
        }

        /// <summary>
        /// Enabled only between the first and last positions, so index + 1 stays in range; with
        /// four servers, position 2 moves to 3.
        /// </summary>
        private void OnMoveServerDown()
        {
            m_logger.LogInformation(s_source, "Moving server down");
            int index = m_serversView.CurrentPosition;
            NetworkServers.Servers.Move(index, index + 1);
        }

        private void LogServers()
        {
            m_logger.LogInformation(s_source, $"Servers:\r\n{string.Join("\r\n", NetworkServers.Servers.Select(s => s.Server))}");
        }

        /// <summary>
        /// Clears each wrapper's cached server info and revalidates them all under a wait cursor,
        /// which is reset afterwards.
        /// </summary>
        private void OnRefreshServers()
        {
            m_logger.LogInformation(s_source, "Refreshing servers");
            Mouse.OverrideCursor = Cursors.Wait;
            foreach (var viewModel in this.Servers)
            {
                viewModel.ClearServerInfo();
            }
            this.Validate();
            m_logger.LogInformation(s_source, "Refreshed servers");
            this.LogServers();
            Mouse.OverrideCursor = null;
        }

        private void NetworkServers_NetworkLicensingEnabledChanged(object sender, EventArgs e)
        {
            NetworkServers.Save();
        }

        /// <summary>
        /// Keeps Servers in step with NetworkServers.Servers, then revalidates, registers new
        /// servers with the local admin service, saves and logs after the change.
        /// </summary>
        private void NetworkServers_Servers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    this.HookupServers(e.NewStartingIndex, e.NewItems.Cast<NetworkServer>());
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // Removed items are contiguous from OldStartingIndex, so removing at that same
                    // index each time takes out the next one as the rest shift down.
                    foreach (NetworkServer server in e.OldItems)
                    {
                        this.Servers.RemoveAt(e.OldStartingIndex);
                        server.ServerChanged -= this.server_ServerChanged;
                        server.DescriptionChanged -= this.server_DescriptionChanged;
                    }
                    break;

                case NotifyCollectionChangedAction.Move:
                    this.Servers.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
            }
            this.Validate();
            // Not awaited, so the admin work continues after this handler returns while Save and
            // logging run straight away.
            AddServersToServiceSearchTableAndRefreshAsync();
            NetworkServers.Save();
            this.LogServers();
        }

        private void server_ServerChanged(object sender, EventArgs e)
        {
            m_logger.LogInformation(s_source, "Server changed");
            this.Validate();
            AddServersToServiceSearchTableAndRefreshAsync();
            NetworkServers.Save();
            this.LogServers();
        }

        /// <summary>
        /// The second loop starts only after every wrapper has run Validate, so each
        /// ValidateResolved call sees all servers already validated; command states are then
        /// recomputed since Servers may have changed size.
        /// </summary>
        private void Validate()
        {
            foreach (var serverVM in this.Servers)
            {
                serverVM.Validate();
            }
            foreach (var serverVM in this.Servers)
            {
                serverVM.ValidateResolved();
            }
            this.UpdateCommands();
        }

        private void server_DescriptionChanged(object sender, EventArgs e)
        {
            NetworkServers.Save();
        }

        private void m_serversView_CurrentChanged(object sender, EventArgs e)
        {
            this.UpdateCommands();
        }

        /// <summary>
        /// Position 0 is fixed: it can't be removed or moved down, and Move up is disabled at
        /// position 1 so nothing moves into it. Example with three servers: at position 1, Remove
        /// and Move down are enabled and Move up is disabled; at position 2, Move down is disabled
        /// because 2 equals Count - 1.
        /// </summary>
        private void UpdateCommands()
        {
            bool first = m_serversView.CurrentPosition == 0;
            this.RemoveServer.IsExecuteDisabled = (m_serversView.CurrentItem == null) | first;
            this.MoveServerUp.IsExecuteDisabled = m_serversView.CurrentPosition <= 1;
            this.MoveServerDown.IsExecuteDisabled = (m_serversView.CurrentPosition == (this.Servers.Count - 1)) | first;
        }

        /// <summary>
        /// Refreshes every wrapper's licenses passing false, unlike the true passed for newly
        /// registered servers below.
        /// </summary>
        internal void RefreshLicenses()
        {
            m_logger.LogInformation(s_source, "Refreshing licenses");
            foreach (NetworkServerViewModel server in this.Servers)
            {
                server.RefreshLicenses(false);
            }
            m_logger.LogInformation(s_source, "Refreshed licenses");
        }

        /// <summary>
        /// Marks the servers missing from the search table as pending and registers them on a
        /// thread pool thread. After the await it resumes on the captured context, refreshes the
        /// licenses of the servers the registration returns, and clears pending on the whole list.
        /// </summary>
        private async void AddServersToServiceSearchTableAndRefreshAsync()
        {
            NetworkServers.UpdateIntegratedManagerConfig();
            // The query over Servers is run once here, so every loop below sees the same servers.
            IEnumerable<NetworkServerViewModel> serversNotInSearchTable = this.GetServersNotInServiceSearchTable()?.ToList();
            // A null result means the admin service couldn't be reached or queried, so nothing is
            // marked or registered.
            if (serversNotInSearchTable != null && serversNotInSearchTable.Any())
            {
                foreach (NetworkServerViewModel server in serversNotInSearchTable)
                {
                    server.LicenseRefreshPending = true;
                }
                foreach (NetworkServerViewModel server in await Task.Run(() => AddServersToServiceSearchTable(serversNotInSearchTable)))
                {
                    server.RefreshLicenses(true);
                }
                // Pending is cleared for every server that was missing, including those not
                // returned for refresh.
                foreach (NetworkServerViewModel server in serversNotInSearchTable)
                {
                    server.LicenseRefreshPending = false;
                }
            }
        }

        /// <summary>
        /// Asks the local admin service for its configured serveraddr entries and returns the
        /// wrappers whose ASCII host name is absent. Returns null when connect or adminGet fails,
        /// which is distinct from an empty result when all servers are known.
        /// </summary>
        private IEnumerable<NetworkServerViewModel> GetServersNotInServiceSearchTable()
        {
            IEnumerable<NetworkServerViewModel> serversNeedingAdding = null;

            AdminApi adminAPI = new AdminApi(s_localhostIp);
            if (adminAPI.connect() == AdminStatus.HASP_STATUS_OK)
            {
                string result = null;
                if (adminAPI.adminGet(s_haspGlobalScope, s_haspGetKnownServersFormat, ref result) == AdminStatus.HASP_STATUS_OK)
                {
                    var xml = XDocument.Parse(result);
                    // Deferred query, read again for each Contains check in the filter below.
                    var knownServers = xml.Descendants("serveraddr").Select(serverAddr => serverAddr.Value);

                    var encoder = new IdnMapping();
                    // Also deferred until the caller enumerates it. The && order means GetAscii
                    // runs only for non-localhost servers that passed validation, and it turns
                    // Unicode host names into their xn-- ASCII form so they compare with the
                    // stored addresses.
                    serversNeedingAdding = Servers.Where(server => !server.NetworkServer.IsLocalhost && server.ServerValid && !knownServers.Contains(encoder.GetAscii(server.Server)));
                }
            }

            return serversNeedingAdding;
        }

        /// <summary>
        /// Static and run off the UI thread. Sends one config update that lists every missing
        /// server as a serveraddr and ends with writeconfig, and returns only the servers that were
        /// also given a serverselect entry, which the caller refreshes.
        /// </summary>
        private static IEnumerable<NetworkServerViewModel> AddServersToServiceSearchTable(IEnumerable<NetworkServerViewModel> serversNeedingAdding)
        {
            List<NetworkServerViewModel> serversAdded = new List<NetworkServerViewModel>();

            AdminApi adminAPI = new AdminApi(s_localhostIp);
            // On a failed connect or empty input nothing is sent and an empty list is returned, so
            // the caller refreshes nothing.
            if (adminAPI.connect() == AdminStatus.HASP_STATUS_OK && serversNeedingAdding != null && serversNeedingAdding.Any())
            {
                StringBuilder configBuilder = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><config>");
                var encoder = new IdnMapping();
                foreach (NetworkServerViewModel server in serversNeedingAdding)
                {
                    string asciiUrl = encoder.GetAscii(server.Server);
                    configBuilder.AppendFormat("<serveraddr>{0}</serveraddr>", asciiUrl);
                    // Example: for server A with licenses and server B with none but a resolved
                    // address, the config holds serveraddr A, serveraddr B and serverselect B, and
                    // only B is returned.
                    if (!server.Licenses.Any() && !string.IsNullOrEmpty(server.ResolvedServer))
                    {
                        // There aren't any known licenses available at the server. We tell the search about one to encourage it to look.
                        configBuilder.AppendFormat("<serverselect>{0}</serverselect>", asciiUrl);
                        serversAdded.Add(server);
                    }
                }
                configBuilder.Append("<writeconfig /></config>");

                string removeAllResult = null;
                adminAPI.adminSet(configBuilder.ToString(), ref removeAllResult);
            }

            return serversAdded;
        }

        #endregion // Helper methods

    }
}
