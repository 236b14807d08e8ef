/*
 * Forwards a channel's sample blocks to the TelemetryProvider that the output assigns, with one
 * override per element type, each passing start time, interval, continuity flag and values
 * straight through. The provider's numeric channel id is looked up by channel name on first use
 * and cached. While Provider is null, either before StartSending wires it or after StopSending
 * clears it, data is discarded.
 */
using System.Windows.Controls;
using DordaVio.DataAccess;
using DordaVio.Diagnostics;
using DordaVio.Toolbox.TelemetryConverter.Input;
using DordaVio.Toolbox.TelemetryConverter.Output;

namespace DordaVio.Toolbox.TelemetryConverter.DataAccess.Output.RtDirect {
    /// <summary>
    /// Represents an RT-Direct telemetry output channel.
    /// </summary>
    internal sealed class RtDirectTelemetryOutputChannel : WorkerThreadTelemetryOutputChannel {

        #region Fields...

        /// <summary>
        /// Filled on the first lookup and kept for the channel's lifetime, including across
        /// Provider changes.
        /// </summary>
        private ushort? m_id;
        private TelemetryProvider m_provider;

        #endregion

        #region Constructors...

        internal RtDirectTelemetryOutputChannel(IChannelProperties properties)
            : base(properties) {
        }

        #endregion

        #region Properties...

        internal TelemetryProvider Provider {
            get { return m_provider; }
            set { m_provider = value; }
        }

        /// <summary>
        /// Reads Provider without a null check; it is evaluated only as an argument inside the
        /// m_provider?. calls below, which happens only when a provider is set.
        /// </summary>
        private ushort Id {
            get {
                if(!m_id.HasValue)
                    m_id = Provider.ChannelIds[Name];
                return m_id.Value;
            }
        }

        #endregion

        #region WorkerThreadOutputChannel interface...

        /// <summary>
        /// Because of the null-conditional call, neither Id nor the send is evaluated while no
        /// provider is assigned, so no id lookup happens then.
        /// </summary>
        protected override void OnWorkerThreadAddData(
            long startTime, long interval, bool isContinuous, byte[] values) {

            m_provider?.AddChannelData(
                Id, startTime, interval, isContinuous, values);
        }

        protected override void OnWorkerThreadAddData(
            long startTime, long interval, bool isContinuous, sbyte[] values) {

            m_provider?.AddChannelData(
                Id, startTime, interval, isContinuous, values);
        }

        protected override void OnWorkerThreadAddData(
            long startTime, long interval, bool isContinuous, ushort[] values) {

            m_provider?.AddChannelData(
                Id, startTime, interval, isContinuous, values);
        }

        protected override void OnWorkerThreadAddData(
            long startTime, long interval, bool isContinuous, short[] values) {

            m_provider?.AddChannelData(
                Id, startTime, interval, isContinuous, values);
        }

        protected override void OnWorkerThreadAddData(
            long startTime, long interval, bool isContinuous, uint[] values) {

            m_provider?.AddChannelData(
                Id, startTime, interval, isContinuous, values);
        }

        protected override void OnWorkerThreadAddData(
            long startTime, long interval, bool isContinuous, int[] values) {

            m_provider?.AddChannelData(
                Id, startTime, interval, isContinuous, values);
        }

        protected override void OnWorkerThreadAddData(
            long startTime, long interval, bool isContinuous, float[] values) {

            m_provider?.AddChannelData(
                Id, startTime, interval, isContinuous, values);
        }

        protected override void OnWorkerThreadAddData(
            long startTime, long interval, bool isContinuous, double[] values) {

            m_provider?.AddChannelData(
                Id, startTime, interval, isContinuous, values);
        }

        #endregion

    }

}
