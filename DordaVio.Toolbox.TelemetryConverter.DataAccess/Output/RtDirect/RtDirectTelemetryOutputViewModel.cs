/*
 * Exposes an RT-Direct output to its view and turns the output's ServerChanged event into a change
 * notification for Connections, which the view then reads again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DordaVio.DataAccess;

namespace DordaVio.Toolbox.TelemetryConverter.DataAccess.Output.RtDirect
{
    /// <summary>
    /// View model of the RT-Direct output: its settings, and the clients of the current server,
    /// refreshed whenever the output replaces its server.
    /// </summary>
    internal sealed class RtDirectTelemetryOutputViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// One args object is reused for every notification because it holds only the property
        /// name.
        /// </summary>
        private static readonly PropertyChangedEventArgs s_connectionsChanged = new PropertyChangedEventArgs(nameof(Connections));

        internal RtDirectTelemetryOutputViewModel(RtDirectTelemetryOutput output)
        {
            Output = output;
            Output.ServerChanged += Output_ServerChanged;
        }

        public void Dispose()
        {
            // Unsubscribing stops the output from calling into a view model that has been
            // discarded.
            Output.ServerChanged -= Output_ServerChanged;
        }

        public RtDirectTelemetryOutput Output { get; }

        /// <summary>
        /// Each read takes a fresh list copy of the server's connections; with no server the result
        /// is empty.
        /// </summary>
        public IEnumerable<TelemetryConnectionInformation> Connections => Output.Server?.Connections.ToList() ?? Enumerable.Empty<TelemetryConnectionInformation>();

        public event PropertyChangedEventHandler PropertyChanged;

        private void Output_ServerChanged(object sender, EventArgs e)
        {
            PropertyChanged?.Invoke(this, s_connectionsChanged);
        }
    }
}
