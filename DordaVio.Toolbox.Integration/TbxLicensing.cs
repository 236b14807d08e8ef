/*
 * Adapts a native licensing COM interface to LicensingStatus. Each getter makes one native call
 * inside a PreventReentrancy scope and turns a nonzero return into a fallback value. The fallback
 * is null for the product name, key, servers and features, String.Empty for the status message,
 * the enum's zero value for the state and false for realtime. SetLicenseTolerance and
 * ResetLicenseTolerance pass minute counts to the native side. A counted Subscribe attaches one
 * notification sink, and each of its callbacks raises the matching base change event.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

#endregion

namespace DordaVio.Toolbox.Integration
{
  /// <summary>
  /// ILicensing implementation.
  /// </summary>
  internal sealed class TbxLicensing :
    LicensingStatus,
    ITbxLicensingNotifications
  {
    #region Fields

    /// <summary>
    /// Set once by the constructor and nulled by Dispose; the members below dereference it without
    /// a null check, so they must not be used after Dispose.
    /// </summary>
    private ITbxLicensing2 m_nativeLicensing;
    /// <summary>
    /// Number of outstanding Subscribe calls; the sink is attached by the first call and detached
    /// when the count falls back to 0.
    /// </summary>
    private int m_connections;
    /// <summary>
    /// Token from SubscribeToObject that UnsubscribeFromObject needs to detach the same sink.
    /// </summary>
    private int m_cookie;

    #endregion

    internal TbxLicensing(ITbxLicensing2 licensing)
    {
      m_nativeLicensing = licensing;
    }

    #region Interface

    #region IDisposable

    protected override void Dispose(bool disposing)
    {
      // Drops the reference without calling Marshal.ReleaseComObject.
      m_nativeLicensing = null;
      base.Dispose(disposing);
    }

    ~TbxLicensing()
    {
      Dispose(false);
    }

    #endregion

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor"), SuppressMessage("Microsoft.Security", "CA2119:SealMethodsThatSatisfyPrivateInterfaces", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override string ProductName
    {
      get
      {
        string productName;
        using (new PreventReentrancy())
        {
          // Any nonzero return, including success codes other than 0, is treated as failure in
          // these getters.
          if (m_nativeLicensing.get_ProductName(out productName) != 0)
          {
            productName = null;
          }
        }
        return (productName);
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor"), SuppressMessage("Microsoft.Security", "CA2119:SealMethodsThatSatisfyPrivateInterfaces", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override LicensingState State
    {
      get
      {
        LicensingState state;
        using (new PreventReentrancy())
        {
          if (m_nativeLicensing.get_State(out state) != 0)
          {
            // default(LicensingState) is the enum's zero value, whichever member that is.
            state = default(LicensingState);
          }
        }
        return (state);
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor"), SuppressMessage("Microsoft.Security", "CA2119:SealMethodsThatSatisfyPrivateInterfaces", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override string ProductKey
    {
      get
      {
        string productKey;
        using (new PreventReentrancy())
        {
          if (m_nativeLicensing.get_ProductKey(out productKey) != 0)
          {
            productKey = null;
          }
        }
        return (productKey);
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override IEnumerable<string> Servers
    {
      get
      {
        string[] servers;
        using (new PreventReentrancy())
        {
          // Callers must allow for null, since a failed call returns null rather than an empty
          // sequence.
          if (m_nativeLicensing.get_Servers(out servers) != 0)
          {
            servers = null;
          }
        }
        return servers;
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor"), SuppressMessage("Microsoft.Security", "CA2119:SealMethodsThatSatisfyPrivateInterfaces", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override string StatusMessage
    {
      get
      {
        string statusMessage;
        using (new PreventReentrancy())
        {
          if (m_nativeLicensing.get_StatusMessage(out statusMessage) != 0)
          {
            // Unlike the other string getters, failure here gives an empty string, not null.
            statusMessage = String.Empty;
          }
        }
        return (statusMessage);
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override IEnumerable<LicensedFeature> LicensedFeatures
    {
      get
      {
        IEnumerable<LicensedFeature> licensedFeatures = null;
        using (new PreventReentrancy())
        {
          Native.TbxLicensedFeature[] nativeFeatures = null;
          if (m_nativeLicensing.get_LicensedFeatures(out nativeFeatures) == 0)
          {
            // Select is deferred, so the TbxLicensedFeature objects are built on each enumeration,
            // after the PreventReentrancy scope has ended, from the array already fetched;
            // ExpiryDate arrives as an OLE Automation day count that FromOADate turns into a
            // DateTime.
            licensedFeatures = nativeFeatures.Select(f => new TbxLicensedFeature(DateTime.FromOADate(f.ExpiryDate), f.Name));
          }
        }
        return licensedFeatures;
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor"), SuppressMessage("Microsoft.Security", "CA2119:SealMethodsThatSatisfyPrivateInterfaces", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override bool Realtime
    {
      get
      {
        bool realtime = false;
        using (new PreventReentrancy())
        {
          if (m_nativeLicensing.get_Realtime(out realtime) != 0)
          {
            realtime = false;
          }
        }
        return (realtime);
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor"), SuppressMessage("Microsoft.Security", "CA2119:SealMethodsThatSatisfyPrivateInterfaces", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override void DisableLicenseChecking()
    {
      using (new PreventReentrancy())
      {
        m_nativeLicensing.DisableLicenseChecking();
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor"), SuppressMessage("Microsoft.Security", "CA2119:SealMethodsThatSatisfyPrivateInterfaces", Justification = "Legacy code; will require investigation and testing to refactor")]
    public bool SetLicenseTolerance(TimeSpan tolerance)
    {
      // Rejects anything under one minute. The int cast truncates the minutes, so 90 seconds is
      // 1.5 minutes and is sent as 1.
      if (tolerance.TotalMinutes < 1.0)
      {
        throw new ArgumentOutOfRangeException("tolerance");
      }

      uint result;
      using (new PreventReentrancy())
      {
        result = m_nativeLicensing.SetLicenseTolerance((int)tolerance.TotalMinutes);
      }
      // Reports the native result as a bool instead of throwing.
      return Native.HResults.Succeeded(result);
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor"), SuppressMessage("Microsoft.Security", "CA2119:SealMethodsThatSatisfyPrivateInterfaces", Justification = "Legacy code; will require investigation and testing to refactor")]
    public void ResetLicenseTolerance()
    {
      using (new PreventReentrancy())
      {
        // Passes 0 straight to the native call, a value that SetLicenseTolerance itself rejects,
        // and ignores the result.
        m_nativeLicensing.SetLicenseTolerance(0);
      }
    }

    #endregion

    #region Observer

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    protected override void Subscribe()
    {
      // Only the first subscriber attaches the sink; later calls just raise the count.
      if (m_connections == 0)
      {
        NotificationHelper.SubscribeToObject(m_nativeLicensing, this, typeof(ITbxLicensingNotifications), ref m_cookie);
      }
      m_connections++;
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    protected override void Unsubscribe()
    {
      m_connections--;
      if (m_connections == 0)
      {
        NotificationHelper.UnsubscribeFromObject(m_nativeLicensing, ref m_cookie);
      }
    }

    /// <summary>
    /// Each notification forwards to its matching base event with empty arguments and returns 0 to
    /// the native caller.
    /// </summary>
    uint ITbxLicensingNotifications.ProductNameChanged()
    {
      OnProductNameChanged(EventArgs.Empty);
      return 0;
    }

    uint ITbxLicensingNotifications.StateChanged()
    {
      OnStateChanged(EventArgs.Empty);
      return 0;
    }

    uint ITbxLicensingNotifications.RealtimeChanged()
    {
      OnRealtimeChanged(EventArgs.Empty);
      return 0;
    }

    uint ITbxLicensingNotifications.ProductKeyChanged()
    {
      OnProductKeyChanged(EventArgs.Empty);
      return 0;
    }

    uint ITbxLicensingNotifications.ServersChanged()
    {
      OnServersChanged(EventArgs.Empty);
      return 0;
    }

    uint ITbxLicensingNotifications.StatusMessageChanged()
    {
      OnStatusMessageChanged(EventArgs.Empty);
      return 0;
    }

    uint ITbxLicensingNotifications.LicensedFeaturesChanged()
    {
      OnLicensedFeaturesChanged(EventArgs.Empty);
      return 0;
    }

    #endregion
  }
}
