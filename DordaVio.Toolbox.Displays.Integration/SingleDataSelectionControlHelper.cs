/*
 * Wraps a COM single-data-selection control: it forwards a zero-based index as one-based and turns
 * the control's raw data selection into a managed wrapper tied to a task supplied by the caller.
 * Until Initialise receives a non-null control, the index is only stored and the selection is
 * built from null. Notification subscriptions are counted, so the connection opens on the first
 * subscription and closes when the count returns to zero.
 */
using System;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Displays.Integration
{

  internal sealed class SingleDataSelectionControlHelper : IDisposable, ITbxSingleDataSelectionControlNotifications
  {

    ITbxSingleDataSelectionControl m_ocx;
    int m_cookie;
    int m_connectionCount;
    int m_dataSelectionIndex;
    readonly Func<Task> m_getTask;

    /// <summary>
    /// Initializes a new instance of the <see cref="SingleDataSelectionControlHelper"/> class.
    /// </summary>
    public SingleDataSelectionControlHelper(Func<Task> getTask)
    {
      m_getTask = getTask;
    }

    /// <summary>
    /// Releases the reference to the control.
    /// </summary>
    public void Dispose()
    {
      if(m_ocx != null) {
        m_ocx = null;
      }
    }

    public int DataSelectionIndex {
      set {
        if(m_ocx != null) {
          // The control counts from one, so a managed index of 0 is sent as 1.
          m_ocx.put_DataSelectionIndex(value + 1);
        }
        m_dataSelectionIndex = value;
      }
    }

    public DataSelection DataSelection {
      get {
        ITbxDataSelection raw = null;
        if(m_ocx != null) {
          m_ocx.get_DataSelection(out raw);
        }
        // With no control, raw stays null. The task is fetched again on every read.
        return TbxDataSelection.GetWrapper(m_getTask.Invoke(), raw);
      }
    }

    #region Internal management

    internal void Initialise(ITbxSingleDataSelectionControl ocx)
    {
      // A null argument leaves any earlier control in place.
      if(ocx != null) {
        m_ocx = ocx;
      }
    }
    #endregion

    #region ConnectionPoint handling

    /// <summary>
    /// Subscribes to this instance.
    /// </summary>
    private void Subscribe()
    {
      if(m_connectionCount == 0) {
        // The cookie filled in here is what Unsubscribe passes back to disconnect.
        NotificationHelper.SubscribeToObject(m_ocx, this, typeof(ITbxSingleDataSelectionControlNotifications), ref m_cookie);
      }
      m_connectionCount++;
    }

    /// <summary>
    /// Unsubscribes from this instance.
    /// </summary>
    private void Unsubscribe()
    {
      m_connectionCount--;
      if(m_connectionCount == 0) {
        NotificationHelper.UnsubscribeFromObject(m_ocx, ref m_cookie);
      }
    }
    #endregion

    #region ITbxSingleDataSelectionControlNotifications implementation

    uint ITbxSingleDataSelectionControlNotifications.DataSelectionChanged(ITbxControl caller)
    {
      // Releases the reference handed in with the notification so it is not held, then returns 0
      // to the control.
      if(Marshal.IsComObject(caller)) {
        Marshal.ReleaseComObject(caller);
      }
      return 0;
    }
    #endregion
    
  }
}
