using System;
using System.Diagnostics.CodeAnalysis;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
	/// <summary>
	/// Represents a real-time outing. This class wraps a native Toolbox
	/// <see cref="ITbxRealtimeOuting2"/>. It proxies its own members to the
	/// native members.
	/// </summary>
	internal sealed class TbxRealtimeOuting : TbxOutingBase, IRealtimeOuting
	{
		#region Data
		ITbxRealtimeOuting2 m_nativeRealtimeOuting;
		#endregion
		#region Constructor/Destructor
		/// <summary>
		/// Creates a <see cref="TbxRealtimeOuting"/> wrapper object around a
		/// real-time outing.
		/// </summary>
		/// <param name="task">Task that owns this outing.</param>
		/// <param name="nativeOuting">Native real-time outing to wrap.</param>
		internal TbxRealtimeOuting(Task task, ITbxOuting4 nativeOuting)
			: base(task, nativeOuting)
		{
			using (PreventReentrancy pr = new PreventReentrancy())
			{
				// The cast asks the native outing for the real-time interface and yields the same
				// runtime wrapper the base already holds.
				m_nativeRealtimeOuting = nativeOuting as ITbxRealtimeOuting2;
			}
			// Outings without that interface are rejected, so the field is set from construction
			// until disposal.
			if (m_nativeRealtimeOuting == null)
				throw new ArgumentException("Outing is not a real-time outing", "nativeOuting");
		}
		/// <summary>
		/// Destroys the <see cref="TbxRealtimeOuting"/> wrapper.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (m_nativeRealtimeOuting != null)
				{
					// Only the reference is dropped. It is the same wrapper passed to the base, so
					// no release is made here.
					m_nativeRealtimeOuting = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		/// <summary>
		/// Destroys the <see cref="TbxRealtimeOuting"/> wrapper.
		/// </summary>
		~TbxRealtimeOuting()
		{
			Dispose(false);
		}
		#endregion

		#region IRealtimeOuting Members
		/// <summary>
		/// Gets/sets a value indicating whether or not the real-time
		/// outing is paused.
		/// </summary>
		public bool IsPaused
		{
			get
			{
				// After disposal this getter returns false and the setter does nothing;
				// IsConnected behaves the same way.
				bool retval = false;
				if (m_nativeRealtimeOuting != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRealtimeOuting.get_Paused(out retval);
					}
				}
				return retval;
			}
			set
			{
				if (m_nativeRealtimeOuting != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRealtimeOuting.put_Paused(value);
					}
				}
			}
		}
		/// <summary>
		/// Gets a value indicating whether or not the outing is connected
		/// to the host(s).
		/// </summary>
		public bool IsConnected
		{
			get
			{
				bool retval = false;
				if (m_nativeRealtimeOuting != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRealtimeOuting.get_IsConnected(out retval);
					}
				}
				return retval;
			}
		}
		#endregion
	}
}
