// Stand-in for the native analysis host's shared UI state store (the SharedState coclass behind
// ITbxSharedState), compiled into DordaVio.Toolbox.Integration in place of its zero-CLSID
// [ComImport] placeholder; DordaVio.Toolbox's SharedState runs over it unchanged. As the host's, the store is
// one per process: every SharedState object reads and writes the same values, and a stored or
// cleared value is announced to the sinks advised on any of them.
using System.Collections.Generic;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// Shared UI state (ITbxSharedState), keyed by state identifier.
    /// </summary>
    internal class SharedState : NotificationSource, ITbxSharedState
    {
        private static readonly Dictionary<string, object> s_states = new Dictionary<string, object>();
        private static readonly Dictionary<int, object> s_sinks = new Dictionary<int, object>();

        public SharedState()
            : base(typeof(ITbxSharedStateNotifications), s_sinks)
        {
        }

        public uint Store(string bstrID, object vtState)
        {
            s_states[bstrID] = vtState;
            Notify<ITbxSharedStateNotifications>(sink => sink.StateChanged(bstrID));
            return HResults.S_OK;
        }

        /// <summary>
        /// An identifier that holds no state is reported through the result alone.
        /// </summary>
        public uint Retrieve(string bstrID, out object vtState)
        {
            return s_states.TryGetValue(bstrID, out vtState) ? HResults.S_OK : HResults.E_INVALIDARG;
        }

        public uint Clear(string bstrID)
        {
            if (s_states.Remove(bstrID))
            {
                Notify<ITbxSharedStateNotifications>(sink => sink.StateChanged(bstrID));
            }
            return HResults.S_OK;
        }

        public uint ClearAll()
        {
            s_states.Clear();
            Notify<ITbxSharedStateNotifications>(sink => sink.StateCleared());
            return HResults.S_OK;
        }
    }
}
