/*
 * Adapts a native group factory COM object to the GroupFactory dictionary of named groups. Reads
 * of single groups go through a name-keyed cache of TbxGroup wrappers. PopulateCache fills that
 * cache from the native list only while it is empty, and GetGroup adds single lookups to it; Clear
 * and Dispose empty it through CleanUpCache, which disposes each wrapper. Keys, Remove and Clear
 * walk the native list by index rather than the cache. Subscribe and Unsubscribe count connections
 * so the native notification sink is attached once, and its callbacks become OnAdded, OnRemoved
 * and OnChanged calls.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

#endregion

namespace DordaVio.Toolbox.Integration
{
  internal sealed class TbxGroupFactory :
    GroupFactory,
    ITbxGroupFactoryNotifications
  {
    #region Fields

    /// <summary>
    /// Wrappers keyed by group name; a duplicate name reported by the native list makes
    /// Dictionary.Add throw in PopulateCache.
    /// </summary>
    private Dictionary<string, TbxGroup> m_groupCache = new Dictionary<string, TbxGroup>();
    /// <summary>
    /// Number of outstanding Subscribe calls; the native sink is attached on the step from 0 to 1
    /// and detached on the step from 1 to 0. Example: two Subscribe calls and one Unsubscribe leave
    /// it at 1, still connected.
    /// </summary>
    private int m_nConnections;
    /// <summary>
    /// Connection token filled by SubscribeToObject and handed back to UnsubscribeFromObject to
    /// detach the same sink.
    /// </summary>
    private int m_nCookie;
    private ITbxGroupFactory3 m_nativeGroupFactory;

    #endregion

    internal TbxGroupFactory()
    {
      // use reflection to attempt to create the class, doing it this way we can prevent
      // bogus calls back to the library from our construction code.
      Type type = Type.GetTypeFromCLSID(new Guid(((GuidAttribute)typeof(GroupFactoryClass).GetCustomAttributes(typeof(GuidAttribute), false)[0]).Value));
      // The cast below throws InvalidCastException if the created object lacks ITbxGroupFactory3.
      using (new PreventReentrancy())
      {
        object o = Activator.CreateInstance(type);
        m_nativeGroupFactory = (ITbxGroupFactory3)o;
      }
    }

    /// <summary>
    /// Wraps an existing native factory; it need not be a COM object, since Dispose checks
    /// Marshal.IsComObject before releasing it.
    /// </summary>
    internal TbxGroupFactory(ITbxGroupFactory3 nativeGroupFactory)
    {
      m_nativeGroupFactory = nativeGroupFactory;
    }

    #region IDisposable

    /// <summary>
    /// Empties the cache before dropping the native factory, and calls base.Dispose in finally so
    /// base cleanup still runs if disposing a wrapper or releasing the COM object throws.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      try
      {
        CleanUpCache();

        // release any native resources with this object
        if (m_nativeGroupFactory != null)
        {
          using (new PreventReentrancy())
          {
            // Marshal.ReleaseComObject throws ArgumentException for a non-COM object, so a managed
            // implementation passed to the second constructor is only dropped, not released.
            if (Marshal.IsComObject(m_nativeGroupFactory))
            {
              Marshal.ReleaseComObject(m_nativeGroupFactory);
            }
          }
          m_nativeGroupFactory = null;
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    ~TbxGroupFactory()
    {
      Dispose(false);
    }

    #endregion

    /// <summary>
    /// Exposes the wrapped native factory; it is null after Dispose.
    /// </summary>
    internal ITbxGroupFactory3 NativeGroupFactory
    {
      get
      {
        return m_nativeGroupFactory;
      }
    }

    #region IGroupFactory members

    public override int Count
    {
      [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
      get
      {
        // Starts at -1 and stays -1 when there is no native factory; Clear, Keys, Remove and
        // PopulateCache treat that like zero because they test count > 0.
        int nCount = -1;
        if (m_nativeGroupFactory != null)
        {
          using (new PreventReentrancy())
          {
            // The returned HRESULT is not checked, so the result is whatever the native call
            // writes to nCount.
            m_nativeGroupFactory.get_Count(out nCount);
          }
        }
        return (nCount);
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override Group this[string name]
    {
      get
      {
        // Fills the cache on first use; GetGroup then looks up by name and falls back to a native
        // lookup, returning null when neither finds the group.
        PopulateCache();
        return (GetGroup(name));
      }
      set
      {
        // The key must match the group's own name, so a group cannot be stored under a different
        // key.
        if (name != value.Name)
        {
          throw new ArgumentException("name");
        }

        if (m_nativeGroupFactory != null)
        {
          // Brings the existing native group in line with value channel by channel rather than
          // replacing the group.
          TbxGroup group = GetGroup(name);

          // Find any channels that we need to remove (must not alter collection during foreach)
          List<QuantifiedName> removals = new List<QuantifiedName>();
          // Removals are collected first, then missing channels are added, then the collected ones
          // are removed. Example: group {A, B} and value {B, C} give removals [A], add C, remove
          // A, leaving {B, C}.
          foreach (QuantifiedName channel in group)
          {
            if (!value.Contains(channel))
            {
              removals.Add(channel);
            }
          }

          // Add channels
          foreach (QuantifiedName channel in value)
          {
            if (!group.Contains(channel))
            {
              group.Add(channel);
            }
          }

          // and remove...
          foreach (QuantifiedName channel in removals)
          {
            group.Remove(channel);
          }
        }
      }
    }

    #endregion

    #region ITbxGroupFactoryNotifications

    /// <summary>
    /// Raises OnAdded, then releases the group reference passed in by the native side in finally,
    /// so it is released even if an Added handler throws.
    /// </summary>
    uint ITbxGroupFactoryNotifications.GroupAdded(ITbxGroup group)
    {
      try
      {
        OnAdded(EventArgs.Empty);
      }
      finally
      {
        using (new PreventReentrancy())
        {
          if (Marshal.IsComObject(group))
          {
            Marshal.ReleaseComObject(group);
          }
        }
      }
      return 0;
    }

    /// <summary>
    /// This callback carries no COM argument, so there is nothing to release.
    /// </summary>
    uint ITbxGroupFactoryNotifications.GroupRemoved()
    {
      OnRemoved(EventArgs.Empty);
      return 0;
    }

    uint ITbxGroupFactoryNotifications.DataChanged(ITbxGroupFactory groupFactory)
    {
      try
      {
        // Only changes reported by the wrapped native factory raise OnChanged, but the incoming
        // reference is released whichever object sent it.
        if (groupFactory == m_nativeGroupFactory)
        {
          OnChanged(EventArgs.Empty);
        }
      }
      finally
      {
        using (new PreventReentrancy())
        {
          if (Marshal.IsComObject(groupFactory))
          {
            Marshal.ReleaseComObject(groupFactory);
          }
        }
      }
      return 0;
    }

    #endregion

    #region ListenHelper

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    protected override void Subscribe()
    {
      // Only the first subscriber attaches the sink; later calls just raise the count.
      if (m_nConnections == 0)
      {
        NotificationHelper.SubscribeToObject(m_nativeGroupFactory, this, typeof(ITbxGroupFactoryNotifications), ref m_nCookie);
      }
      m_nConnections++;
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    protected override void Unsubscribe()
    {
      m_nConnections--;
      // The sink is detached only when the last subscriber leaves.
      if (m_nConnections == 0)
      {
        NotificationHelper.UnsubscribeFromObject(m_nativeGroupFactory, ref m_nCookie);
      }
    }

    #endregion

    #region IDictionary<string,Group> Members

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override void Add(KeyValuePair<string, Group> item)
    {
      // Every Add overload goes through the indexer setter, so adding means syncing the channels
      // of the group GetGroup finds under that name; key must equal value.Name or the setter
      // throws ArgumentException.
      this[item.Key] = item.Value;
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override void Add(string key, Group value)
    {
      this[key] = value;
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override void Add(Group value)
    {
      this[value.Name] = value;
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override void Clear()
    {
      if (m_nativeGroupFactory != null)
      {
        // The cached wrappers are disposed before the native groups are removed.
        CleanUpCache();

        int nCount = Count;
        if (nCount > 0)
        {
          using (new PreventReentrancy())
          {
            // Removes from the last index down to 0 so each removal leaves the indices still to
            // visit unchanged even if the native list shifts later entries down. Example: Count 3
            // removes index 2, then 1, then 0.
            for (int nIdx = nCount - 1; nIdx >= 0; nIdx--)
            {
              m_nativeGroupFactory.Remove(nIdx, true);
            }
          }
        }
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override bool ContainsKey(string key)
    {
      // Builds the full name list through Keys on every call, so each lookup costs one native
      // round trip per group.
      return Keys.Contains(key);
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override void CopyTo(KeyValuePair<string, Group>[] array, int arrayIndex)
    {
      // Example: 3 keys and arrayIndex 2 need an array of length at least 5. Keys is fetched again
      // for the loop, and each value is read through the indexer, which fills the cache.
      if (array.Length < (this.Keys.Count + arrayIndex))
      {
        throw new ArgumentException("array is not large enough for the requested data", "array");
      }
      foreach (var key in this.Keys)
      {
        array[arrayIndex] = new KeyValuePair<string, Group>(key, this[key]);
        arrayIndex++;
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override ICollection<string> Keys
    {
      get
      {
        var names = new List<string>();
        if (m_nativeGroupFactory != null)
        {
          int count = Count;
          if (count > 0)
          {
            using (new PreventReentrancy())
            {
              for (int idx = 0; idx < count; idx++)
              {
                ITbxGroup group;
                string name;
                // A group whose item or name lookup fails is skipped, so Keys can hold fewer
                // entries than Count.
                if (HResults.Succeeded(m_nativeGroupFactory.get_Item(idx, out group)) && HResults.Succeeded(group.get_Name(out name)))
                {
                  names.Add(name);
                }
              }
            }
          }
        }
        return names;
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override bool Remove(string key)
    {
      bool bSucceeded = false;
      if (m_nativeGroupFactory != null)
      {
        int count = Count;
        if (count > 0)
        {
          using (new PreventReentrancy())
          {
            for (int idx = 0; idx < count; idx++)
            {
              ITbxGroup group;
              string name;
              // Searches the native list, not the cache, and stops at the first group whose name
              // matches.
              if (HResults.Succeeded(m_nativeGroupFactory.get_Item(idx, out group)) && HResults.Succeeded(group.get_Name(out name)) && name == key)
              {
                // A nonzero native result ends the search with false and leaves the cache entry in
                // place; on success the cached wrapper is taken out of the dictionary without
                // being disposed.
                if (m_nativeGroupFactory.Remove(idx, true) != 0)
                {
                  break;
                }
                m_groupCache.Remove(name);
                bSucceeded = true;
                break;
              }
            }
          }
        }
      }
      return (bSucceeded);
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor"), SuppressMessage("Microsoft.Security", "CA2119:SealMethodsThatSatisfyPrivateInterfaces", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override bool TryGetValue(string key, out Group value)
    {
      bool bSucceeded = false;
      // Presence is decided from the native name list and the value is then fetched through the
      // cached lookup; value is null when the key is absent.
      bSucceeded = ContainsKey(key);
      value = (bSucceeded == true) ? this[key] : null;
      return (bSucceeded);
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override ICollection<Group> Values
    {
      get
      {
        List<Group> groups = new List<Group>();
        // Returns a new list copied from the cache, so later cache changes do not alter it.
        PopulateCache();
        foreach (TbxGroup tbxGroup in m_groupCache.Values)
        {
          groups.Add(tbxGroup);
        }
        return groups;
      }
    }

    [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "DordaVio.Toolbox.Integration.Native.HResults.Succeeded(System.Int32)"), SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    private void PopulateCache()
    {
      // Fills only an empty cache; once filled, it is not refreshed from the native list until
      // CleanUpCache empties it.
      if ((m_groupCache.Count == 0) && (m_nativeGroupFactory != null))
      {
        int count = Count;
        if (count > 0)
        {
          using (new PreventReentrancy())
          {
            for (int i = 0; i < count; i++)
            {
              ITbxGroup group;
              // Items whose native lookup fails are skipped, and each wrapper is keyed by the name
              // TbxGroup reports.
              if (HResults.Succeeded(m_nativeGroupFactory.get_Item(i, out group)))
              {
                TbxGroup tbxGroup = new TbxGroup(group);
                m_groupCache.Add(tbxGroup.Name, tbxGroup);
              }
            }
          }
        }
      }
    }

    private void CleanUpCache()
    {
      // Disposes every cached wrapper before clearing the dictionary, so no disposed wrapper stays
      // reachable through it.
      foreach (TbxGroup group in m_groupCache.Values)
      {
        group.Dispose();
      }
      m_groupCache.Clear();
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor"), SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters"), SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "DordaVio.Toolbox.Integration.Native.HResults.Succeeded(System.Int32)")]
    private TbxGroup GetGroup(string name)
    {
      PopulateCache();
      TbxGroup tbxGroup;
      // On a cache miss the native factory is asked by name; a hit is cached under the requested
      // name, and a failure leaves tbxGroup null.
      if (!m_groupCache.TryGetValue(name, out tbxGroup))
      {
        using (new PreventReentrancy())
        {
          ITbxGroup group;
          if (HResults.Succeeded(m_nativeGroupFactory.Get(name, out group)))
          {
            tbxGroup = new TbxGroup(group);
            m_groupCache.Add(name, tbxGroup);
          }
        }
      }
      return tbxGroup;
    }

    #endregion
  }
}
