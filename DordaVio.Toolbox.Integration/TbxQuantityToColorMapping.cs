/*
 * Wraps a native quantity-to-color mapping so managed callers can read and write the color for
 * each quantity and receive change and termination notifications. Colors cross the native boundary
 * as OLE color values. Subscriptions are reference counted, so the native connection opens on the
 * first Subscribe and closes when the count returns to zero. After Dispose releases the native
 * reference, the getter returns a default color and the setter does nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
	/// <summary>
	/// Class used to characterize the mapping between a <see cref="Quantity"/>
	/// value and a color to be displayed. This wraps the Toolbox
	/// <see cref="ITbxQuantityToColorMapping"/> class.
	/// </summary>
	internal sealed class TbxQuantityToColorMapping : QuantityToColorMapping,
	                                                  ITbxQuantityToColorMappingNotifications
	{
		#region Data
		ITbxQuantityToColorMapping m_nativeQuantityToColorMapping;
		/// <summary>
		/// m_nConnections counts outstanding Subscribe calls; m_nCookie holds the connection token
		/// that SubscribeToObject fills in and UnsubscribeFromObject takes back.
		/// </summary>
		int m_nConnections;
		int m_nCookie;
		#endregion
		#region Constructor/Destructor
		internal TbxQuantityToColorMapping( 
			ITbxQuantityToColorMapping nativeQuantityToColorMapping)
		{
			m_nativeQuantityToColorMapping = nativeQuantityToColorMapping;
		}
		/// <summary>
		/// Destroys a <see cref="TbxQuantityToColorMapping"/>.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// Because the field is nulled after release, a second Dispose skips the native
				// release.
				if (m_nativeQuantityToColorMapping != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						if (Marshal.IsComObject(m_nativeQuantityToColorMapping))
						    Marshal.ReleaseComObject(m_nativeQuantityToColorMapping);
					}
					m_nativeQuantityToColorMapping = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Destroys a <see cref="TbxQuantityToColorMapping"/>.
		/// </summary>
		~TbxQuantityToColorMapping()
		{
			Dispose(false);
		}
		#endregion
		#region Mapping manipulation
		/// <summary>
		/// Gets/set the mapping between quantities and color.
		/// </summary>
		/// <param name="quantity">Quantity for which we need to retrieve the mapping.</param>
		/// <returns>Color that the mapping relates to</returns>
		public override Color this[Quantity quantity]
		{
			get
			{
				// Blue is returned when the wrapper has been disposed or when GetMapping reports a
				// nonzero result.
				Color retval = Color.Blue;
				if (m_nativeQuantityToColorMapping != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						uint value = 0 ;
						// A zero result means success; the uint is cast to int before it is
						// converted from OLE form.
						if (m_nativeQuantityToColorMapping.GetMapping(quantity,out value) == 0)
							retval = ColorTranslator.FromOle((int)value);
					}
				}
				return retval;
			}
			set
			{
				if (m_nativeQuantityToColorMapping != null)
				{
					int olecolor = ColorTranslator.ToOle(value);
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeQuantityToColorMapping.SetMapping(quantity, (uint)olecolor);
					}
				}
			}
		}
		#endregion

		protected override void Subscribe()
		{
			// Only the first subscriber opens the native connection. For example, two Subscribe
			// calls followed by one Unsubscribe leave the count at 1 and the connection still
			// open.
			if (m_nConnections == 0)
			{
				NotificationHelper.SubscribeToObject(m_nativeQuantityToColorMapping, this,
				                                     typeof(ITbxQuantityToColorMappingNotifications),
				                                     ref m_nCookie);
			}

			m_nConnections++;
		}

		protected override void Unsubscribe()
		{
			m_nConnections--;
			if (m_nConnections == 0)
			{
				NotificationHelper.UnsubscribeFromObject(m_nativeQuantityToColorMapping, ref m_nCookie);
			}
		}

		#region ITbxQuantityToColorMappingNotifications Members

		uint ITbxQuantityToColorMappingNotifications.MappingChanged(
			ITbxQuantityToColorMapping caller, Quantity daeQty, uint oleColor)
		{
			try
			{
				// Callbacks from any other mapping object are ignored, but the finally block still
				// releases the caller reference on every callback, whether or not it matched.
				if (caller == m_nativeQuantityToColorMapping)
				{
					Color color = ColorTranslator.FromOle((int)oleColor);
					OnMappingChanged(new QuantityToColorMappingChangedEventArgs(daeQty, color));
				}
			}
			finally
			{
				using (PreventReentrancy pr = new PreventReentrancy())
				{
					if (Marshal.IsComObject(caller))
					    Marshal.ReleaseComObject(caller);
				}
			}
			return 0;
		}

		uint ITbxQuantityToColorMappingNotifications.Terminating(
			ITbxQuantityToColorMapping caller)
		{
			try
			{
				if (caller == m_nativeQuantityToColorMapping)
				{
					// Terminating only raises the event; it does not dispose this wrapper.
					OnTerminating(EventArgs.Empty);
				}
			}
			finally
			{
				using (PreventReentrancy pr = new PreventReentrancy())
				{
					if (Marshal.IsComObject(caller))
					    Marshal.ReleaseComObject(caller);
				}
			}
			return 0;
		}

		#endregion
	}
}
