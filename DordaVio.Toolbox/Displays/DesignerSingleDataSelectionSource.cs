using System;
using System.ComponentModel;
using System.Drawing;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays
{
	/// <summary>
	/// Extends <see cref="DesignerTaskSource"/> to implement <see cref="ISingleDataSelectionSource"/> for use at design time.
	/// This is to support the Visual Studio Designer, not for direct use.
	/// </summary>
	[ToolboxBitmap(typeof(DesignerSingleDataSelectionSource), "DesignerSource.bmp")]
	public class DesignerSingleDataSelectionSource : DesignerTaskSource, ISingleDataSelectionSource
	{
		/// <summary>
		/// An index of -1 means no data selection is chosen, so DataSelection stays null.
		/// </summary>
		private int m_dataSelectionIndex = -1;
		private DataSelection m_dataSelection;
		/// <summary>
		/// Kept separately from Task so the DataSelectionsChanged handler can be removed from the
		/// same task it was added to.
		/// </summary>
		private Task m_task;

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
					// Both handlers are detached here so the emulated task and data selection no
					// longer reference this component after disposal.
					ClearDataSelection();
					ClearTask();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		private void ClearDataSelection()
		{
			if (m_dataSelection != null)
			{
				m_dataSelection.Terminating -= m_dataSelection_Terminating;
				m_dataSelection = null;
			}
		}

		private void ClearTask()
		{
			if (m_task != null)
			{
				m_task.DataSelectionsChanged -= m_task_DataSelectionsChanged;
				m_task = null;
			}
		}

		/// <summary>
		/// Gets or sets the DataSelection associated with an emulated task.
		/// </summary>
		/// <value>The DataSelection to emulate, or null.</value>
		[Browsable(false)]
		public DataSelection DataSelection
		{
			get
			{
				// The selection is resolved lazily and cached; the cache is dropped whenever the
				// index, task or selection list changes.
				if (m_dataSelection == null && Source != null && Task != null && DataSelectionIndex >= 0 && DataSelectionIndex < Task.DataSelections.Count)
				{
					m_dataSelection = Task.DataSelections[m_dataSelectionIndex];
					m_dataSelection.Terminating += m_dataSelection_Terminating;
				}
				return m_dataSelection;
			}
		}

		/// <summary>
		/// Drops the cached selection when it ends, so the next read resolves it again from the
		/// task.
		/// </summary>
		private void m_dataSelection_Terminating(object sender, EventArgs e)
		{
			ClearDataSelection();
		}

		private void m_task_DataSelectionsChanged(object sender, EventArgs e)
		{
			// Only reacts when nothing is cached and the index is now in range, which is when a
			// selection has just become available.
			if (m_dataSelection == null && m_dataSelectionIndex >= 0 && m_dataSelectionIndex < Task.DataSelections.Count)
			{
				RefreshDesignOuting();
				OnDataSelectionChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the index of the DataSelection to use.
		/// </summary>
		/// <value>The index of the DataSelection, relative to <see cref="Task"/>, or -1.</value>
		public int DataSelectionIndex
		{
			get
			{
				return m_dataSelectionIndex;
			}
			set
			{
				if (m_dataSelectionIndex != value)
				{
					m_dataSelectionIndex = value;
					// The outing is reloaded before the event is raised so that listeners reading
					// DataSelection see the new selection.
					RefreshDesignOuting();
					OnDataSelectionChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets the internal data selection index used when refreshing DesignOuting.
		/// </summary>
		/// <value>The internal data selection index.</value>
		protected internal override int InternalDataSelectionIndex
		{
			get
			{
				return DataSelectionIndex;
			}
		}

		/// <summary>
		/// Raises the <see cref="DataSelectionChanged"/> event.
		/// </summary>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		protected virtual void OnDataSelectionChanged(EventArgs e)
		{
			// Clearing the cache first makes the next DataSelection read resolve against the
			// current task and index.
			ClearDataSelection();
			if (DataSelectionChanged != null)
			{
				DataSelectionChanged(this, e);
			}
		}

		/// <summary>
		/// Raises the <see cref="E:DordaVio.Toolbox.Displays.DesignerTaskSource.TaskChanged"/> event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
		protected override void OnTaskChanged(EventArgs e)
		{
			// The old task's handler is removed before the base call, because the base clears its
			// own cached task and Task then resolves the new one.
			ClearTask();
			base.OnTaskChanged(e);
			m_task = Task;
			if (m_task != null)
			{
				m_task.DataSelectionsChanged += m_task_DataSelectionsChanged;
			}
			// A new task means a different selection list, so listeners must re-read DataSelection
			// as well.
			OnDataSelectionChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Occurs when the selected dataselections are changed.
		/// </summary>
		public event EventHandler DataSelectionChanged;
	}
}
