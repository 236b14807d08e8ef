/*
 * Wraps a native one-dimensional channel-configuration control, reading channel count, limit,
 * display state and names through it and removing channels by name. Initialise must supply the
 * control first; until then every member throws InvalidActiveXStateException. Initialise also
 * registers this object for the control's notifications, and a selection change drops the cached
 * name list so the next ChannelNames read fetches it again. Dispose ends the subscription and
 * disposes the cached list.
 */
using System;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Displays.Integration
{
	public sealed class ChannelConfig1D : IDisposable, ITbx1DChannelConfigNotifications
	{
		public ChannelConfig1D()
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// When called from the finalizer, only the control reference is dropped; unsubscribing and
		/// disposing the list happen only on the explicit Dispose path.
		/// </summary>
		void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_connectionCount > 0 && m_ocx != null)
					Unsubscribe();
				if (m_channels != null)
				{
					m_channels.Dispose();
					m_channels = null;
				}
			}
			if (m_ocx != null)
			{
				m_ocx = null;
			}
		}

		~ChannelConfig1D()
		{
			Dispose(false);
		}


		public int ChannelCount
		{
			get
			{
				if (m_ocx == null) { throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ChannelCount", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);}
				int retVal;
				m_ocx.get_ChannelCount(out retVal);
				return retVal;
			}
		}
		public int ChannelLimit
		{
			get
			{
				if (m_ocx == null) { throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ChannelLimit", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);}
				int retVal;
				m_ocx.get_ChannelLimit(out retVal);
				return retVal;
			}
		}
		public bool IsDisplayed(QuantifiedName name)
		{
			if (m_ocx == null) { throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("IsDisplayed", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);}
			bool retVal;
			m_ocx.IsDisplayed(name.ToString(), out retVal);
			return retVal;
		}
		public bool IsSelected(QuantifiedName name)
		{
			if (m_ocx == null) { throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("IsSelected", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);}
			// Selected means in the channel list the display is configured with, which may hold
			// channels it does not show.
			System.Collections.Generic.IList<QuantifiedName> channels = ChannelNames;
			// A null list, left when the native fetch failed, makes every name count as not
			// selected.
			return channels != null && channels.Contains(name);
		}
		public void Remove(QuantifiedName name)
		{
			if (m_ocx == null) { throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Remove", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);}
			m_ocx.Remove(name.ToString());
		}
		public System.Collections.Generic.IList<QuantifiedName> ChannelNames
		{
			get
			{
				if (m_ocx == null) { throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ChannelNames", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);}
				// The list is fetched once and reused until SelectionChanged or Dispose clears it;
				// if the native call fails, the field stays null, null is returned, and the next
				// read tries again.
				if (m_channels == null)
				{
					ITbxDynDataNames ppDynDataNames;
					if (HResults.Succeeded(m_ocx.get_ChannelNames(out ppDynDataNames)))
						m_channels = new TbxDynamicChannelDataNames(ppDynDataNames);
				}
				return m_channels;
			}
		}

		uint ITbx1DChannelConfigNotifications.SelectionChanged(ITbxControl caller)
		{
			// The caller is released here so the notification holds no extra reference to the
			// control once it returns.
			if (Marshal.IsComObject(caller))
				Marshal.ReleaseComObject(caller);
			if (m_channels != null)
			{
				m_channels.Dispose();
				m_channels = null;
			}
			return 0;
		}

		/// <summary>
		/// Only the caller is released; the cached names are kept, unlike on a selection change.
		/// </summary>
		uint ITbx1DChannelConfigNotifications.ChannelCountChanged(ITbxControl caller)
		{
			if (Marshal.IsComObject(caller))
				Marshal.ReleaseComObject(caller);
			return 0;
		}

		internal void Initialise(ITbx1DChannelConfig2 ocx)
		{
			// A null argument leaves any earlier control in place. A new control replaces one that
			// has been released, and its connection went with it, so the old one is not called.
			if (ocx != null && ocx != m_ocx)
			{
				m_connectionCount = 0;
				m_ocx = ocx;
				Subscribe();
			}
		}

		void Subscribe()
		{
			// Only the first subscription opens the connection and stores its cookie; after
			// Initialise resets the count, one call leaves it at 1.
			if (m_connectionCount == 0)
				NotificationHelper.SubscribeToObject(m_ocx, this, typeof(ITbx1DChannelConfigNotifications), ref m_cookie);
			m_connectionCount++;
		}

		void Unsubscribe()
		{
			m_connectionCount--;
			// The connection closes only when the count returns to zero, using the cookie stored
			// on subscribe.
			if (m_connectionCount == 0)
				NotificationHelper.UnsubscribeFromObject(m_ocx, ref m_cookie);
		}

		int m_cookie;
		int m_connectionCount;
		TbxDynamicChannelDataNames m_channels;
		ITbx1DChannelConfig2 m_ocx;
	}
}
