/*
 * Tracks which alarm in an ordered set is active, meaning the triggered alarm earliest in the
 * constructor's list. Every alarm's TriggeredChanged is handled here, and the choice is
 * re-evaluated by list index. ActiveAlarmChanged is raised only when the choice differs. Dispose
 * clears the choice and unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DordaVio.Icd.Controls
{
	public class AlarmMonitor
		: IDisposable
	{
		private readonly List<IAlarm> m_alarms;
		private IAlarm m_activeAlarm;

		public AlarmMonitor(IEnumerable<IAlarm> alarms)
		{
			m_alarms = alarms.ToList();

			foreach (IAlarm alarm in m_alarms)
			{
				alarm.TriggeredChanged += alarm_TriggeredChanged;

				if (m_activeAlarm == null && alarm.Triggered == true)
				{
					ActiveAlarm = alarm;
				}
			}
		}

		public IAlarm ActiveAlarm
		{
			get
			{
				return (m_activeAlarm);
			}
			private set
			{
				if (value != m_activeAlarm)
				{
					m_activeAlarm = value;
					OnActiveAlarmChanged();
				}
			}
		}
		public event EventHandler ActiveAlarmChanged;
		private void OnActiveAlarmChanged()
		{
			if (ActiveAlarmChanged != null)
			{
				ActiveAlarmChanged(this, EventArgs.Empty);
			}
		}

		#region IDisposable members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				ActiveAlarm = null;
				foreach (IAlarm alarm in m_alarms)
				{
					alarm.TriggeredChanged -= alarm_TriggeredChanged;
				}
				m_alarms.Clear();
			}
		}

		#endregion

		#region Private

		private void alarm_TriggeredChanged(object sender, EventArgs e)
		{
			IAlarm alarm = (IAlarm)sender;
			IAlarm active = m_activeAlarm;
			if (alarm.Triggered == true)
			{
				// Lower index wins: if alarm 2 is active and alarm 0 triggers, alarm 0 takes over.
				if ((active == null) || (m_alarms.IndexOf(alarm) < m_alarms.IndexOf(active)))
				{
					active = alarm;
				}
			}
			else if (alarm == m_activeAlarm)
			{
				// The search starts at the cleared alarm, which is no longer triggered, so the
				// next triggered alarm after it becomes active, or null if there is none.
				active = m_alarms.Skip(m_alarms.IndexOf(alarm)).FirstOrDefault(a => a.Triggered == true);
			}
			ActiveAlarm = active;
		}

		#endregion

	}
}
