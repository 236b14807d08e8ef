using System;
using System.ComponentModel;
using System.Drawing;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays
{
	/// <summary>
	/// Extends <see cref="DesignerSource"/> to implement <see cref="ITaskSource"/> for use at design time.
	/// This is to support the Visual Studio Designer, not for direct use.
	/// </summary>
	[ToolboxBitmap(typeof(DesignerTaskSource), "DesignerSource.bmp")]
	public class DesignerTaskSource : DesignerSource, ITaskSource
	{
		/// <summary>
		/// -1 means no task is chosen, so Task stays null.
		/// </summary>
		private int m_taskIndex = -1;
		private Task m_task;

		/// <summary>
		/// Gets or sets the Task associated with DesignOuting.
		/// </summary>
		/// <value>The Task to use, or null.</value>
		[Browsable(false)]
		public Task Task
		{
			get
			{
				// The task is resolved lazily from Source and cached until the index, the source
				// or the task itself changes.
				if (m_task == null && Source != null && TaskIndex >= 0 && TaskIndex < Source.Tasks.Count)
				{
					m_task = Source.Tasks[TaskIndex];
					m_task.Terminating += m_task_Terminating;
				}
				return m_task;
			}
		}

		/// <summary>
		/// Drops the cached task when it ends, so it is not used after it has terminated.
		/// </summary>
		private void m_task_Terminating(object sender, EventArgs e)
		{
			ClearTask();
		}

		/// <summary>
		/// Gets or sets the index of the Task to emulate.
		/// </summary>
		/// <value>The index of the Task, otherwise -1.</value>
		public int TaskIndex
		{
			get
			{
				return m_taskIndex;
			}
			set
			{
				if (m_taskIndex != value)
				{
					m_taskIndex = value;
					// The outing is reloaded before the event so that listeners see tasks and
					// selections for the new index.
					RefreshDesignOuting();
					OnTaskChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets the internal task index used when refreshing DesignOuting.
		/// </summary>
		/// <value>The internal task index.</value>
		protected internal override int InternalTaskIndex
		{
			get
			{
				return TaskIndex;
			}
		}

		/// <summary>
		/// Raises the <see cref="TaskChanged"/> event.
		/// </summary>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		protected virtual void OnTaskChanged(EventArgs e)
		{
			// Clearing first makes the next Task read resolve against the current source and
			// index.
			ClearTask();
			if (TaskChanged != null)
			{
				TaskChanged(this, e);
			}
		}

		/// <summary>
		/// Raises the <see cref="E:DordaVio.Toolbox.Displays.DesignerSource.SourceChanged"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> instance containing the event data.</param>
		protected override void OnSourceChanged(EventArgs e)
		{
			base.OnSourceChanged(e);
			// A new source invalidates the cached task, so the task change is announced as well.
			OnTaskChanged(EventArgs.Empty);
		}

		private void ClearTask()
		{
			if (m_task != null)
			{
				m_task.Terminating -= m_task_Terminating;
				m_task = null;
			}
		}
		
		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="T:System.ComponentModel.Component"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// Detaches the Terminating handler so the task no longer references this
					// component.
					ClearTask();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Occurs when the task is changed.
		/// </summary>
		public event EventHandler TaskChanged;
	}
}
