using System;
using System.ComponentModel;
using System.Drawing;
using DordaVio.DataAnalysis;
using DordaVio.Design;
using DordaVio.Toolbox.Integration;

namespace DordaVio.Toolbox.Displays
{
	/// <summary>
	/// Defines a <see cref="Component"/> that implements <see cref="ISource"/> for use at design time.
	/// This is to support the Visual Studio Designer, not for direct use.
	/// </summary>
	[ToolboxBitmap(typeof(DesignerSource), "DesignerSource.bmp")]
	public class DesignerSource : Component, ISource
	{
		/// <summary>
		/// Created on demand at design time and disposed here only when sited in design mode.
		/// </summary>
		private ADM m_source;
		private DataSelection m_dataSelection;
		private string m_designOuting;
		/// <summary>
		/// Guards against re-entering Dispose while the source is being disposed.
		/// </summary>
		private bool m_disposing;

		/// <summary>
		/// Gets or sets the Dataset to emulate.
		/// </summary>
		/// <value>The source dataset, or null.</value>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ADM Source
		{
			get
			{
				return m_source;
			}
			set
			{
				if (m_source != value)
				{
					m_source = value;
					OnSourceChanged(EventArgs.Empty);
				}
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
			if (!m_disposing)
			{
				m_disposing = true;
				ClearDataSelection();
				// The source is disposed only when it is sited in design mode; outside the
				// designer it is left to whoever assigned it.
				if (Site != null && Site.DesignMode && m_source != null)
				{
					m_source.Dispose();
					m_source = null;
				}
				m_disposing = false;
			}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Raises the <see cref="E:DordaVio.Toolbox.Displays.DesignerSource.SourceChanged"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:EventArgs"/> instance containing the event data.</param>
		protected virtual void OnSourceChanged(EventArgs e)
		{
			if (SourceChanged != null)
			{
				SourceChanged(this, e);
			}
		}

		/// <summary>
		/// Gets or sets the fully qualified assembly name, if required, and file name of the Outing to emulate.
		/// </summary>
		/// <value>The Outing to emulate, or null.</value>
		[Editor(typeof(FilteredFileNameEditor), typeof(System.Drawing.Design.UITypeEditor)), FileDialogFilter("Lorlaria Dataset (*.pds)|*.pds", 1)]
		public string DesignOuting
		{
			get
			{
				return m_designOuting;
			}
			set
			{
				if (m_designOuting != value)
				{
					m_designOuting = value;
					RefreshDesignOuting();
				}
			}
		}

		/// <summary>
		/// Gets the internal task index used when refreshing DesignOuting.
		/// </summary>
		/// <value>The internal task index.</value>
		protected internal virtual int InternalTaskIndex
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Gets the internal data selection index used when refreshing DesignOuting.
		/// </summary>
		/// <value>The internal data selection index.</value>
		protected internal virtual int InternalDataSelectionIndex
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Reloads the design time outing into the emulated task and data selection.
		/// </summary>
		protected internal void RefreshDesignOuting()
		{
			// Does nothing outside the designer or when the task index is negative, so setting
			// DesignOuting at run time loads nothing.
			if (Site!=null && Site.DesignMode && InternalTaskIndex >= 0)
			{
				if (m_source == null)
				{
					m_source = new TbxADM();
				}
				// The outing is disposed when this block ends, even when it was assigned to a data
				// selection.
				using (Outing o = new OutingFactory().GetOuting(m_designOuting, true))
				{
					if (o != null)
					{
						if (m_source.Tasks.Count <= InternalTaskIndex)
						{
							// Adds tasks until the wanted index exists; for example, with 1 task
							// and index 2, two tasks are added.
							for (int t = m_source.Tasks.Count; t <= InternalTaskIndex; t++)
							{
								m_source.Tasks.AddNew();
							}
						}
						if (m_source.Tasks.Count > InternalTaskIndex)//--If we still don't have one, something went wrong...
						{
							DordaVio.DataAnalysis.Task ctask = m_source.Tasks[InternalTaskIndex];
							if (ctask != null)
							{
								// The task is rebuilt to hold exactly InternalDataSelectionIndex +
								// 1 selections; for example, index 0 gives one selection.
								if (ctask.DataSelections.Count != InternalDataSelectionIndex + 1)
								{
									ClearAllDataSelections();
									for (int ds = ctask.DataSelections.Count; ds <= InternalDataSelectionIndex; ds++)
									{
										ctask.AddDataSelection();
									}
								}
								if (InternalDataSelectionIndex >= 0 && InternalDataSelectionIndex < ctask.DataSelections.Count)
								{
									DataSelection ds = ctask.DataSelections[InternalDataSelectionIndex];
									// A selection is taken over only while it has no outing yet;
									// otherwise the one already tracked is reused.
									if (ds.Outing == null)
									{
										m_dataSelection = ds;
										m_dataSelection.TimesChanged += DataSelectionTimesChanged;
										m_dataSelection.Terminating += DataSelectionTerminating;
									}
									if (m_dataSelection != null)
									{
										m_dataSelection.Outing = o;
										// Returns once an outing is assigned, so the other branch,
										// which clears the selections, runs only when no outing
										// could be loaded.
										return;
									}
								}
							}
						}
					}
					else
					{
						// A missing or unreadable outing leaves the task with no data selections.
						ClearAllDataSelections();
					}
				}
			}
		}

		private void DataSelectionTimesChanged(object sender, EventArgs e)
		{
			DataSelection ds = sender as DataSelection;
			if (ds != null)
			{
				// Keeps the task cursor at half the selection's length; for example, start 100 and
				// end 500 give 200.
				ds.Task.Cursor = (ds.EndTime - ds.StartTime) / 2;
			}
		}

		private void DataSelectionTerminating(object sender, EventArgs e)
		{
			ClearDataSelection();
		}

		private void ClearDataSelection()
		{
			if (m_dataSelection != null)
			{
				m_dataSelection.TimesChanged -= DataSelectionTimesChanged;
				m_dataSelection.Terminating -= DataSelectionTerminating;
				m_dataSelection = null;
			}
		}

		private void ClearAllDataSelections()
		{
			if (m_source.Tasks.Count > InternalTaskIndex)
			{
				DordaVio.DataAnalysis.Task ctask = m_source.Tasks[InternalTaskIndex];
				int cnt = ctask.DataSelections.Count;
				// Always removes index 0, so each removal shifts the rest down; cnt is read first
				// because the count shrinks.
				for (int i = 1; i <= cnt; i++)
				{
					ctask.RemoveDataSelection(0);
				}
			}
		}

		/// <summary>
		/// Occurs after the source has changed.
		/// </summary>
		public event EventHandler SourceChanged;
	}
}
