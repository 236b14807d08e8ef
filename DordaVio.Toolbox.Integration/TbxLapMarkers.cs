/*
 * Adapts a native lap marker collection to LapMarkers, detecting an optional extended interface
 * once in the constructor. Scalar getters read one native value each and return 0 when the native
 * object is gone, while the indexer builds a LapMarker from several per-position native calls.
 * Subscribe attaches a single notification sink for the extended notification interface and counts
 * subscribers. Both notification interfaces funnel into the same handlers, which raise base events
 * and release the caller reference that the native side passes in.
 */
#region Using Directives

using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

#endregion

namespace DordaVio.Toolbox.Integration
{
  internal sealed class TbxLapMarkers :
    LapMarkers,
    ITbxLapMarkersNotifications2,
    ITbxLapMarkersNotifications
  {
    #region Fields

    private int m_nConnections;
    private ITbxLapMarkers m_nativeLapMarkers;
    /// <summary>
    /// Null when the native object does not implement ITbxLapMarkers2; the indexer then uses
    /// defaults for the beacon type and the label.
    /// </summary>
    private ITbxLapMarkers2 m_nativeLapMarkers2;
    private int m_nCookie;
    /// <summary>
    /// Shared helper that turns native start and end times into the event arguments for both
    /// time-change notifications.
    /// </summary>
    private TimesChangedEventArgsHelper m_timesChangedEventArgsHelper = new TimesChangedEventArgsHelper();

    #endregion

    internal TbxLapMarkers(ITbxLapMarkers nativeLapMarkers)
    {
      m_nativeLapMarkers = nativeLapMarkers;
      // The as cast yields null rather than throwing when the extended interface is absent.
      using (new PreventReentrancy())
        m_nativeLapMarkers2 = nativeLapMarkers as ITbxLapMarkers2;
    }

    #region IDisposable

    /// <summary>
    /// Only drops the native references; afterwards the getters return 0 and the indexer throws
    /// IndexOutOfRangeException.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);

      // release any native resources with this object
      if (m_nativeLapMarkers != null)
      {
        m_nativeLapMarkers = null;
        m_nativeLapMarkers2 = null;
      }
    }

    ~TbxLapMarkers()
    {
      Dispose(false);
    }

    #endregion

    #region ILapMarkers Members

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override int Count
    {
      get
      {
        // The native HRESULTs in these getters are not checked; each value starts at 0, which is
        // also what is returned when the native object is null.
        int count = 0;
        if (m_nativeLapMarkers != null)
        {
          using (new PreventReentrancy())
          {
            m_nativeLapMarkers.get_Count(out count);
          }
        }
        return (count);
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override double ShiftedDistance
    {
      get
      {
        double shiftedDistance = 0.0;
        if (m_nativeLapMarkers != null)
        {
          using (new PreventReentrancy())
          {
            m_nativeLapMarkers.get_Distance(out shiftedDistance);
          }
        }
        return (shiftedDistance);
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override long OutingStartTime
    {
      get
      {
        long nStartTime = 0;
        if (m_nativeLapMarkers != null)
        {
          using (new PreventReentrancy())
          {
            m_nativeLapMarkers.get_OutingStartTime(out nStartTime);
          }
        }
        return (nStartTime);
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override long OutingEndTime
    {
      get
      {
        long nEndTime = 0;
        if (m_nativeLapMarkers != null)
        {
          using (new PreventReentrancy())
          {
            m_nativeLapMarkers.get_OutingEndTime(out nEndTime);
          }
        }
        return (nEndTime);
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override long ChannelDataStartTime
    {
      get
      {
        long nStartTime = 0;
        if (m_nativeLapMarkers != null)
        {
          using (new PreventReentrancy())
          {
            m_nativeLapMarkers.get_ChannelDataStartTime(out nStartTime);
          }
        }
        return (nStartTime);
        
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override long ChannelDataEndTime
    {
      get
      {
        long nEndTime = 0;
        if (m_nativeLapMarkers != null)
        {
          using (new PreventReentrancy())
          {
            m_nativeLapMarkers.get_ChannelDataEndTime(out nEndTime);
          }
        }
        return (nEndTime);
        
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    public override LapMarker this[int index]
    {
      get
      {
        LapMarker marker = null;
        // After Dispose there is no native object, so any index is treated as out of range.
        if (m_nativeLapMarkers == null)
        {
          throw new IndexOutOfRangeException("index");
        }
        
        using (new PreventReentrancy())
        {
          long nTime;
          int nLapNumber;
          LapMarkerType nMarkerType;
          // Native positions are 1-based, so index 0 reads position 1. Type, lap number and time
          // must all succeed, or an Exception is thrown.
          if (HResults.Failed(m_nativeLapMarkers.Type(index + 1, out nMarkerType)) ||
              HResults.Failed(m_nativeLapMarkers.LapNumber(index + 1, out nLapNumber)) ||
              HResults.Failed(m_nativeLapMarkers.Time(index + 1, out nTime)))
          {
            throw new Exception("Failed to obtain all information for Lap Marker");
          }
          LapBeaconType nLapBeaconType = default(LapBeaconType);
          string lapNumberString;
          // With the extended interface, the beacon type and label come from native code and must
          // both succeed; without it, the beacon type keeps its default and the label is the lap
          // number in invariant culture, for example 7 becomes "7".
          if (m_nativeLapMarkers2 != null)
          {
            if (HResults.Failed(m_nativeLapMarkers2.BeaconType(index + 1, out nLapBeaconType)) ||
                HResults.Failed(m_nativeLapMarkers2.Label(index + 1, out lapNumberString)))
            {
              throw new Exception("Failed to obtain all information for Lap Marker");
            }
          }
          else
          {
            lapNumberString = nLapNumber.ToString(CultureInfo.InvariantCulture);
          }
          marker = new LapMarker(nTime, nMarkerType, nLapBeaconType, nLapNumber, lapNumberString);
        }
        return (marker);
      }
    }

    #endregion

    #region Observers

    #region Listen Helper

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    protected override void Subscribe()
    {
      if (m_nConnections == 0)
      {
        // Registers for ITbxLapMarkersNotifications2, the interface that also carries
        // ChannelDataTimesChanged, once for the first subscriber.
        NotificationHelper.SubscribeToObject(m_nativeLapMarkers, this, typeof(ITbxLapMarkersNotifications2), ref m_nCookie);
      }
      m_nConnections++;
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Legacy code; will require investigation and testing to refactor")]
    protected override void Unsubscribe()
    {
      m_nConnections--;
      // The sink is detached only when the count returns to 0.
      if (m_nConnections == 0)
      {
        NotificationHelper.UnsubscribeFromObject(m_nativeLapMarkers, ref m_nCookie);
      }
    }

    #endregion

    #region NotificationHelper

    uint ITbxLapMarkersNotifications.MarkersChanged()
    {
      base.OnMarkersChanged();
      return 0;
    }

    uint ITbxLapMarkersNotifications.OutingTimesChanged(ITbxOuting caller, long nStart, long nEnd)
    {
      try
      {
        // Only time changes reported by the wrapped markers raise the event; the caller reference
        // is released in finally either way, even if a handler throws.
        if (caller == m_nativeLapMarkers)
        {
          base.OnOutingTimesChanged(m_timesChangedEventArgsHelper.GetTimesChangedEventArgs(nStart, nEnd));
        }
      }
      finally
      {
        using (new PreventReentrancy())
        {
          if (Marshal.IsComObject(caller))
          {
            Marshal.ReleaseComObject(caller);
          }
        }
      }
      return 0;
    }

    /// <summary>
    /// The extended interface's shared members forward to the original ones, so both paths run the
    /// same code.
    /// </summary>
    uint ITbxLapMarkersNotifications2.MarkersChanged()
    {
      return ((ITbxLapMarkersNotifications)this).MarkersChanged();
    }

    uint ITbxLapMarkersNotifications2.OutingTimesChanged(ITbxOuting caller, long nStart, long nEnd)
    {
      return ((ITbxLapMarkersNotifications)this).OutingTimesChanged(caller, nStart, nEnd);
    }

    uint ITbxLapMarkersNotifications2.ChannelDataTimesChanged(ITbxOuting caller, long nStart, long nEnd)
    {
      try
      {
        // Same pattern as OutingTimesChanged, applied to the channel data time range.
        if (caller == m_nativeLapMarkers)
        {
          OnChannelDataTimesChanged(m_timesChangedEventArgsHelper.GetTimesChangedEventArgs(nStart, nEnd));
        }
      }
      finally
      {
        using (new PreventReentrancy())
        {
          if (Marshal.IsComObject(caller))
          {
            Marshal.ReleaseComObject(caller);
          }
        }
      }
      return 0;
    }

    #endregion

    #endregion
  }
}
