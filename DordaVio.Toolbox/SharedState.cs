/*
 * Wraps a native COM shared-state store in which values are kept under string identifiers. A fixed
 * set of standard states each has its own identifier string and a required .NET type. The two
 * indexers check types before Store and filter values after Retrieve, and they unwrap
 * SharedStateTree and SharedStateList into their native objects. Native change callbacks arrive
 * through ITbxSharedStateNotifications and are raised again as PropertyChanged. The native
 * subscription is made when the first handler is added and dropped when the last one is removed.
 * Once Dispose has cleared the native reference, Store, Retrieve, Remove and Clear silently do
 * nothing.
 */
using System;
using System.Runtime.InteropServices;
using P = DordaVio.Toolbox.Integration;
using N = DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox
{
    public sealed class SharedState : System.ComponentModel.INotifyPropertyChanged, System.IDisposable, DordaVio.Toolbox.Integration.Native.ITbxSharedStateNotifications
    {
        /// <summary>
        /// Null after Dispose, or when the created object does not support ITbxSharedState; every
        /// access below checks for null.
        /// </summary>
        private P.Native.ITbxSharedState m_nativeSharedState;
        /// <summary>
        /// Connection cookie returned by SubscribeToObject; it is needed to unsubscribe and is
        /// reset to 0 afterwards.
        /// </summary>
        private int m_cookie;
        
        public SharedState()
        {
            // The `as` cast yields null instead of throwing, so a mismatched native object leaves
            // an instance whose reads return null and whose writes are dropped.
            m_nativeSharedState = (new P.Native.SharedState()) as N.ITbxSharedState;
        }

        /// <summary>
        /// Only releases the COM reference; the instance stays usable, but reads return null and
        /// writes are ignored from then on.
        /// </summary>
        public void Dispose()
        {
            if (m_nativeSharedState != null)
            {
                if (Marshal.IsComObject(m_nativeSharedState))
                    Marshal.ReleaseComObject(m_nativeSharedState);

                m_nativeSharedState = null;
            }
        }
        
        /// <summary>
        /// Maps each standard state to the exact runtime type its value must have. The indexers
        /// compare with GetType() equality, so subclasses are not accepted. Any value outside the
        /// listed cases throws ArgumentOutOfRangeException.
        /// </summary>
        public static Type GetStandardSharedStateType(StandardSharedState state)
        {
            switch (state)
            {
                case StandardSharedState.Filter:
                case StandardSharedState.SelectedChannel:
                case StandardSharedState.SelectedDash:
                case StandardSharedState.SelectedEvent:
                case StandardSharedState.SelectedMediaChannel:
                case StandardSharedState.SelectedMetric:
                case StandardSharedState.SelectedFavorite:
                case StandardSharedState.SelectedTaskOrDataSelection:
                    return typeof(string);
                case StandardSharedState.ShowUndefined:
                    return typeof(bool);
                case StandardSharedState.TreeViewMode:
                    // An enum, so Type.IsPrimitive is false and the setters' null check lets null
                    // through for this state.
                    return typeof(DordaVio.Toolbox.SharedStateTreeViewMode);
                case StandardSharedState.TaskTree:
                case StandardSharedState.SelectedChannelsTree:
                case StandardSharedState.XYCSelectedChannelsTree:
                case StandardSharedState.AllChannelsTree:
                case StandardSharedState.SelectedEventsTree:
                case StandardSharedState.AllEventsTree:
                case StandardSharedState.RealtimeServers:
                case StandardSharedState.AllFavoritesTree:
                case StandardSharedState.SelectedMediaChannelsTree:
                case StandardSharedState.AllMediaChannelsTree:
                case StandardSharedState.SelectedMetricsTree:
                case StandardSharedState.AllMetricsTree:
                    return typeof(DordaVio.Toolbox.SharedStateTree);
                case StandardSharedState.TaskProperties:
                case StandardSharedState.OutingProperties:
                case StandardSharedState.ChannelProperties:
                case StandardSharedState.EventProperties:
                case StandardSharedState.FavouritesProperties:
                case StandardSharedState.MetricProperties:
                    return typeof(DordaVio.Toolbox.SharedStateList);
            }
            throw new ArgumentOutOfRangeException("state");
        }
        /// <summary>
        /// Gives the identifier a standard state is stored under in the native store. Each string
        /// here must match the corresponding case in the reverse lookup below character for
        /// character, including letter case.
        /// </summary>
        public static string GetStandardSharedStateIdentifier(StandardSharedState state)
        {
            switch (state)
            {
                case StandardSharedState.Filter:
                    return "c5e82c26-0f1c-429d-93d6-c84eeb8e014a";
                case StandardSharedState.ShowUndefined:
                    return "250298E9-9886-4ba3-B482-AC141B5C8FB7";
                case StandardSharedState.TreeViewMode:
                    return "b10d8bbb-756e-4d10-83b5-2f9e7335406e";
                case StandardSharedState.TaskTree:
                    return "6c2a701a-46e6-4644-b6d0-0f736eada55a";
                case StandardSharedState.SelectedChannelsTree:
                    return "3891036e-c90a-4886-96c4-eabb7acd51c7";
                case StandardSharedState.XYCSelectedChannelsTree:
                    return "B1A543C8-52E0-4FA4-875F-CECE404AB4AB";
                case StandardSharedState.AllChannelsTree:
                    return "1162c87c-fa01-49ee-8468-1c76f68d37aa";
                case StandardSharedState.SelectedEventsTree:
                    return "4ec72f7e-3ace-4449-9bc8-49f2c2f48358";
                case StandardSharedState.AllEventsTree:
                    return "b0f80b6a-4590-4cd1-8346-3f168a5773f8";
                case StandardSharedState.RealtimeServers:
                    return "a15c3385-0880-4242-9996-6971915eb6f5";
                case StandardSharedState.AllFavoritesTree:
                    return "8A7CF6A7-0EF5-4e05-B410-0D8452755439";
                case StandardSharedState.SelectedMediaChannelsTree:
                    return "36C0A449-3915-4069-BA2D-61E314B0FF19";
                case StandardSharedState.AllMediaChannelsTree:
                    return "B0EDB455-D755-4775-9270-2572F9DB25A0";
                case StandardSharedState.SelectedMetricsTree:
                    return "209F3457-CEFE-4889-8D81-0089A04BE73C";
                case StandardSharedState.AllMetricsTree:
                    return "B64CB00B-C6BD-4541-A944-17D6D90A3041";
                case StandardSharedState.TaskProperties:
                    return "d24ad4fa-5188-43db-8bde-bfc8cc847c72";
                case StandardSharedState.OutingProperties:
                    return "00d2cfca-fbca-41b4-b547-199c3eee3e0d";
                case StandardSharedState.ChannelProperties:
                    return "78305aab-5a07-4d0e-846f-950035c8a1e5";
                case StandardSharedState.EventProperties:
                    return "A6F553BA-3966-46fb-88FF-B9AB64664405";
                case StandardSharedState.FavouritesProperties:
                    return "D94232EB-5B41-434c-B4C1-05EB4A85B8D8";
                case StandardSharedState.MetricProperties:
                    return "347BAE13-79B3-4602-92FC-3B64E07BDF63";
                case StandardSharedState.SelectedChannel:
                    return "F7102EF4-F6EC-43AA-A508-E52E0AB4D345";
                case StandardSharedState.SelectedDash:
                    return "6031F143-3A2D-46F8-8E10-DFEC094E396E";
                case StandardSharedState.SelectedEvent:
                    return "CEA8F0BF-1CC6-42BE-BB7B-0012482DF941";
                case StandardSharedState.SelectedMediaChannel:
                    return "0EF3106A-0204-482F-8D6D-C9CAF397BD28";
                case StandardSharedState.SelectedMetric:
                    return "F8EB5E7F-8B96-4420-AF54-9818DD1C7767";
                case StandardSharedState.SelectedFavorite:
                    return "3BF14571-5120-46C5-9A2D-350A863703F9";
                case StandardSharedState.SelectedTaskOrDataSelection:
                    return "4D70080A-73F4-4140-AD37-A9BCB8F427D3";
            }
            throw new ArgumentOutOfRangeException("state");
        }
        /// <summary>
        /// Reverse of the method above. The switch on strings is ordinal and case-sensitive, so the
        /// Filter identifier written in upper case is not recognised and returns false. Callers
        /// must check the return value before using state.
        /// </summary>
        public static bool GetStandardSharedStateIdentifier(string identifier, out StandardSharedState state)
        {
            bool bRet = true;
            switch (identifier)
            {
                case "c5e82c26-0f1c-429d-93d6-c84eeb8e014a":
                    state = StandardSharedState.Filter;
                    break;
                case "250298E9-9886-4ba3-B482-AC141B5C8FB7":
                    state = StandardSharedState.ShowUndefined;
                    break;
                case "b10d8bbb-756e-4d10-83b5-2f9e7335406e":
                    state = StandardSharedState.TreeViewMode;
                    break;
                case "6c2a701a-46e6-4644-b6d0-0f736eada55a":
                    state = StandardSharedState.TaskTree;
                    break;
                case "3891036e-c90a-4886-96c4-eabb7acd51c7":
                    state = StandardSharedState.SelectedChannelsTree;
                    break;
                case "B1A543C8-52E0-4FA4-875F-CECE404AB4AB":
                    state = StandardSharedState.XYCSelectedChannelsTree;
                    break;
                case "1162c87c-fa01-49ee-8468-1c76f68d37aa":
                    state = StandardSharedState.AllChannelsTree;
                    break;
                case "4ec72f7e-3ace-4449-9bc8-49f2c2f48358":
                    state = StandardSharedState.SelectedEventsTree;
                    break;
                case "b0f80b6a-4590-4cd1-8346-3f168a5773f8":
                    state = StandardSharedState.AllEventsTree;
                    break;
                case "a15c3385-0880-4242-9996-6971915eb6f5":
                    state = StandardSharedState.RealtimeServers;
                    break;
                case "8A7CF6A7-0EF5-4e05-B410-0D8452755439":
                    state = StandardSharedState.AllFavoritesTree;
                    break;
                case "36C0A449-3915-4069-BA2D-61E314B0FF19":
                    state = StandardSharedState.SelectedMediaChannelsTree;
                    break;
                case "B0EDB455-D755-4775-9270-2572F9DB25A0":
                    state = StandardSharedState.AllMediaChannelsTree;
                    break;
                case "209F3457-CEFE-4889-8D81-0089A04BE73C":
                    state = StandardSharedState.SelectedMetricsTree;
                    break;
                case "B64CB00B-C6BD-4541-A944-17D6D90A3041":
                    state = StandardSharedState.AllMetricsTree;
                    break;
                case "d24ad4fa-5188-43db-8bde-bfc8cc847c72":
                    state = StandardSharedState.TaskProperties;
                    break;
                case "00d2cfca-fbca-41b4-b547-199c3eee3e0d":
                    state = StandardSharedState.OutingProperties;
                    break;
                case "78305aab-5a07-4d0e-846f-950035c8a1e5":
                    state = StandardSharedState.ChannelProperties;
                    break;
                case "A6F553BA-3966-46fb-88FF-B9AB64664405":
                    state = StandardSharedState.EventProperties;
                    break;
                case "D94232EB-5B41-434c-B4C1-05EB4A85B8D8":
                    state = StandardSharedState.FavouritesProperties;
                    break;
                case "347BAE13-79B3-4602-92FC-3B64E07BDF63":
                    state = StandardSharedState.MetricProperties;
                    break;
                case "F7102EF4-F6EC-43AA-A508-E52E0AB4D345":
                    state = StandardSharedState.SelectedChannel;
                    break;
                case "6031F143-3A2D-46F8-8E10-DFEC094E396E":
                    state = StandardSharedState.SelectedDash;
                    break;
                case "CEA8F0BF-1CC6-42BE-BB7B-0012482DF941":
                    state = StandardSharedState.SelectedEvent;
                    break;
                case "0EF3106A-0204-482F-8D6D-C9CAF397BD28":
                    state = StandardSharedState.SelectedMediaChannel;
                    break;
                case "F8EB5E7F-8B96-4420-AF54-9818DD1C7767":
                    state = StandardSharedState.SelectedMetric;
                    break;
                case "3BF14571-5120-46C5-9A2D-350A863703F9":
                    state = StandardSharedState.SelectedFavorite;
                    break;
                case "4D70080A-73F4-4140-AD37-A9BCB8F427D3":
                    state = StandardSharedState.SelectedTaskOrDataSelection;
                    break;
                default:
                    // An out-of-range value, so a state returned alongside false is not a valid
                    // member.
                    state = ((StandardSharedState)(-1));
                    bRet = false;
                    break;
            }
            return bRet;
        }
        /// <summary>
        /// Typed access by standard state. Reads are stricter than the string indexer: only the
        /// exact registered type passes, with no int allowance for TreeViewMode.
        /// </summary>
        public object this[StandardSharedState state]
        {
            get
            {
                object value = Retrieve(GetStandardSharedStateIdentifier(state));
                // A stored value of any other type reads as null, the same result as a missing
                // value.
                if (value != null && value.GetType() != GetStandardSharedStateType(state))
                    value = null;

                return value;
            }
            set
            {
                Type t = GetStandardSharedStateType(state);
                // Null is accepted only for non-primitive types, so null for ShowUndefined (bool)
                // throws, while null for a string, tree, list or TreeViewMode state is passed
                // straight to Store.
                if ((value == null && !t.IsPrimitive) || (value != null && value.GetType() == t))
                {
                    // Tree and list wrappers are replaced by their native state objects before
                    // storing, so the native store never receives the managed wrapper.
                    if (value is SharedStateTree)
                        Store(GetStandardSharedStateIdentifier(state), ((SharedStateTree)value).NativeTreeState);
                    else if (value is SharedStateList)
                        Store(GetStandardSharedStateIdentifier(state), ((SharedStateList)value).NativeListState);
                    else
                        Store(GetStandardSharedStateIdentifier(state), value);
                }
                else
                {
                    throw new ArgumentException("State type is incorrect", "state");
                }
            }
        }
        /// <summary>
        /// Typed access by any identifier, standard or user-defined. Standard identifiers follow
        /// the same type rules as the enum indexer, and other identifiers hold only primitives or
        /// strings.
        /// </summary>
        public object this[string stateIdentifier]
        {
            get
            {
                if (string.IsNullOrEmpty(stateIdentifier))
                    throw new ArgumentNullException("stateIdentifier");

                object value = Retrieve(stateIdentifier);
                // Unlike the enum indexer, this check also accepts an int for TreeViewMode,
                // matching how the setter below stores that state.
                if (value != null && !StateTypesAreCompatible(value, stateIdentifier))
                    value = null;

                return value;
            }
            set
            {
                if (string.IsNullOrEmpty(stateIdentifier))
                    throw new ArgumentNullException("stateIdentifier");

                StandardSharedState state;
                // Known identifiers get standard-state type checking; any other string is treated
                // as user-defined state.
                if (GetStandardSharedStateIdentifier(stateIdentifier, out state))
                {
                    Type t = GetStandardSharedStateType(state);
                    // The same exact-type rule as the enum indexer: for ShowUndefined, true
                    // passes, while null or the string "true" throws ArgumentException.
                    if ((value == null && !t.IsPrimitive) || (value != null && value.GetType() == t))
                    {
                        if (t == typeof(string) || t == typeof(bool))
                            Store(stateIdentifier, value);
                        else if (t == typeof(SharedStateTreeViewMode))
                            Store(stateIdentifier, (int)value);
                        else if(t == typeof(SharedStateTree))
                            Store(stateIdentifier, ((SharedStateTree)value).NativeTreeState);
                        else if(t == typeof(SharedStateList))
                            Store(stateIdentifier, ((SharedStateList)value).NativeListState);
                        else
                            throw new ArgumentException("Type is expected but not in our list of valid conversions", "stateIdentifier");
                    }
                    else
                    {
                        throw new ArgumentException("State type is incorrect", "stateIdentifier");
                    }
                }
                else
                {
                    // User-defined state cannot be cleared by assigning null; Remove is used for
                    // that.
                    if (value == null)
                        throw new ArgumentNullException("value");
                    
                    Type t = value.GetType();
                    // IsPrimitive excludes decimal, DateTime and enums, so those throw
                    // NotSupportedException, while an int, double or string is stored.
                    if (t.IsPrimitive || t == typeof(string))
                        Store(stateIdentifier, value);
                    else
                        throw new NotSupportedException("The setting of complex types for user defined state is non supported");
                }
            }
        }
        /// <summary>
        /// Resolves the identifier first, so an unknown enum value throws before anything is
        /// removed.
        /// </summary>
        public void Remove(StandardSharedState state)
        {
            Remove(GetStandardSharedStateIdentifier(state));
        }
        /// <summary>
        /// Asks the native store to clear one identifier; after Dispose this is a no-op, but an
        /// empty identifier still throws.
        /// </summary>
        public void Remove(string stateIdentifier)
        {
            if (string.IsNullOrEmpty(stateIdentifier))
                throw new ArgumentNullException("stateIdentifier");

            if (m_nativeSharedState != null)
                m_nativeSharedState.Clear(stateIdentifier);
        }
        /// <summary>
        /// Clears every identifier, standard and user-defined; the native side reports this through
        /// StateCleared.
        /// </summary>
        public void Clear()
        {
            if (m_nativeSharedState != null)
                m_nativeSharedState.ClearAll();
        }
        /// <summary>
        /// The identifier becomes the property name; for example, a change to Filter reports its
        /// identifier string, not the enum name.
        /// </summary>
        private void OnPropertyChanged(string stateIdentifier)
        {
            if (m_propertyChanged != null)
                m_propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(stateIdentifier));
        }
        /// <summary>
        /// All writes funnel through here, so a disposed instance drops writes without an error.
        /// </summary>
        private void Store(string stateIdentifier, object value)
        {
            if (m_nativeSharedState != null)
                m_nativeSharedState.Store(stateIdentifier, value);;
        }
        /// <summary>
        /// Any non-zero return from the native Retrieve is treated as failure and gives null, so a
        /// missing identifier, a native error and a disposed instance all look the same to callers.
        /// </summary>
        private object Retrieve(string stateIdentifier)
        {
            object value = null;
            if (m_nativeSharedState != null && m_nativeSharedState.Retrieve(stateIdentifier, out value) != 0u)
                value = null;
            
            return value;
        }
        /// <summary>
        /// Decides whether a retrieved value may be returned for an identifier. Standard states
        /// need the exact registered type, except TreeViewMode, which also accepts an int because
        /// the string indexer stores it as one. User-defined state accepts primitive types and strings.
        /// </summary>
        private static bool StateTypesAreCompatible(object value, string stateIdentifier)
        {
            bool bRet = false;
            StandardSharedState state;
            if (SharedState.GetStandardSharedStateIdentifier(stateIdentifier, out state))
            {
                System.Type stateType = SharedState.GetStandardSharedStateType(state);
                if (stateType == typeof(bool) || stateType == typeof(string) || stateType == typeof(SharedStateTree) || stateType == typeof(SharedStateList))
                    bRet = stateType == value.GetType();
                else if (stateType == typeof(SharedStateTreeViewMode) && (stateType == value.GetType() || typeof(int) == value.GetType()))
                    bRet = true;
            }
            else
            {
                // Values from the native store that are neither primitive nor strings, for example
                // decimal, fail this check and read back as null.
                bRet = value.GetType().IsPrimitive || value is string;
            }
            return bRet;
        }
        #region ITbxSharedStateNotifications
        /// <summary>
        /// Called from the native side for each changed identifier; returning 0 reports success
        /// back to it.
        /// </summary>
        uint DordaVio.Toolbox.Integration.Native.ITbxSharedStateNotifications.StateChanged(string bstrID)
        {
            this.OnPropertyChanged(bstrID);
            return 0u;
        }
        /// <summary>
        /// Raises PropertyChanged with an empty name, which by the INotifyPropertyChanged
        /// convention means all properties may have changed.
        /// </summary>
        uint DordaVio.Toolbox.Integration.Native.ITbxSharedStateNotifications.StateCleared()
        {
            this.OnPropertyChanged(string.Empty);
            return 0u;
        }
        /// <summary>
        /// Private backing delegate; it is null exactly when no handler is attached, and the
        /// accessors below use that to decide when to subscribe and unsubscribe.
        /// </summary>
        private event System.ComponentModel.PropertyChangedEventHandler m_propertyChanged;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Subscribes only when the first handler arrives, so the native side holds at most
                // one subscription for this instance no matter how many handlers are added.
                if (m_propertyChanged == null)
                    Integration.NotificationHelper.SubscribeToObject(m_nativeSharedState, this, typeof(P.Native.ITbxSharedStateNotifications), ref m_cookie);
                
                m_propertyChanged += value;
            }
            remove
            {
                // The handler is removed before the null check, so the native subscription ends
                // only when the last handler is gone.
                m_propertyChanged -= value;
                if (m_propertyChanged == null)
                {
                    Integration.NotificationHelper.UnsubscribeFromObject(m_nativeSharedState, ref m_cookie);
                    // Resets the cookie so that the next first handler starts a fresh
                    // subscription.
                    m_cookie = 0;
                }
            }
        }
        #endregion
    }
}
