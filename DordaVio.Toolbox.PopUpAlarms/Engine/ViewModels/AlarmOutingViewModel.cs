using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Data;
using DordaVio;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.PopUpAlarms.Definitions;

namespace DordaVio.Toolbox.PopUpAlarms.Engine.ViewModels
{
	/// <summary>
	/// Represents the displayed state of alarm evaluator outing.
	/// </summary>
	public sealed class AlarmOutingViewModel : ViewModelBase
	{
		/// <summary>
		/// A flag indicating whether or not the instance has been disposed.
		/// </summary>
		private bool m_isDisposed;

		/// <summary>
		/// The underlying task that the outing uses.
		/// </summary>
        private Task m_task;

		/// <summary>
		/// The underlying data selection that the outing uses.
		/// </summary>
		private DataSelection m_dataSelection;

		/// <summary>
		/// The underlying task color value.
		/// </summary>
		private Color m_taskColor;

		/// <summary>
		/// The underlying task name value.
		/// </summary>
		private string m_taskName;

		/// <summary>
		/// The underlying data selection color value.
		/// </summary>
		private Color m_dataSelectionColor;

		/// <summary>
		/// The underlying data selection caption.
		/// </summary>
		private string m_dataSelectionCaption;

		/// <summary>
		/// An object that can be used to lock the instance in a thread safe manner.
		/// </summary>
		private readonly object m_lock = new object();

		/// <summary>
		/// Initializes a new instance of the <see cref="T:AlarmOutingViewModel"/> class. 
		/// </summary>
		/// <param name="engine">The alarm engine view.</param>
		/// <param name="outing">The outing instance.</param>
		internal AlarmOutingViewModel( AlarmEngineViewModel engine, AlarmOuting outing )
			: base( outing )
		{
			if ( engine == null )
			{
				throw new ArgumentNullException( "engine" );
			}

			Engine = engine;
			Outing = outing;

			// Data selection and task objects are read on the engine's main thread; the disposed
			// check stops subscriptions being made after Dispose has already run and would never
			// be removed.
			engine.MainThreadDispatcher.InvokeAsync( () =>
			{
				lock ( m_lock )
				{
					if ( !m_isDisposed )
					{
						m_dataSelection = Outing.Outing.DataSelection;
						m_dataSelection.ColorChanged += m_dataSelection_ColorChanged;
						m_dataSelection.CaptionChanged += m_dataSelection_CaptionChanged;
						DataSelectionColor = m_dataSelection.Color;
						DataSelectionCaption = m_dataSelection.Caption;

						m_task = m_dataSelection.Task;
						m_task.ColorChanged += m_task_ColorChanged;
						m_task.NameChanged += m_task_NameChanged;
						TaskColor = m_task.Color;
						TaskName = m_task.Name;
					}
				}
			} );

			// Mirror the alarms collection in the view model.
			Alarms = new DispatcherCollectionViewModel<AlarmEvaluator, AlarmEvaluatorViewModel>( outing.Alarms, member => 
			{
				// Each alarm's selection and trigger changes are bubbled up, letting the engine
				// view model keep its commands and filter current.
				var viewModel = new AlarmEvaluatorViewModel( this, member );
				viewModel.IsSelectedChanged += ( s, e ) => OnAnySelectedChanged();
				viewModel.IsTriggeredChanged += ( s, e ) => OnAnyTriggeredChanged();
				return viewModel;
			}, viewModel => 
			{
				return viewModel.Evaluator;
			} );

			// Show only the alarms that are triggered.
			Alarms.ItemsView.Filter = a => ( (AlarmEvaluatorViewModel)a ).IsTriggered;

			// Sort the alarms by last trigger time descending.
			var collectionView = CollectionViewSource.GetDefaultView( Alarms.Items );
			// Sort path goes through Evaluator, which is cleared on disposal of an alarm view
			// model, so disposed items sort as if they had no trigger time.
			collectionView.SortDescriptions.Add( new SortDescription( "Evaluator.LastTriggerTime", ListSortDirection.Descending ) );
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				lock ( m_lock )
				{
					// Null checks cover disposal before the deferred constructor work ran, when no
					// subscriptions exist yet.
					if ( m_dataSelection != null )
					{
						m_dataSelection.ColorChanged -= m_dataSelection_ColorChanged;
						m_dataSelection.CaptionChanged -= m_dataSelection_CaptionChanged;
						m_dataSelection = null;
					}

					if ( m_task != null )
					{
						m_task.ColorChanged -= m_task_ColorChanged;
						m_task.NameChanged -= m_task_NameChanged;
						m_task = null;
					}

					// Disposes every alarm view model, releasing their evaluator subscriptions.
					Alarms.Dispose();
					Alarms = null;

					m_isDisposed = true;
				}
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// Gets the owning engine.
		/// </summary>
		public AlarmEngineViewModel Engine
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the outing instance.
		/// </summary>
		public AlarmOuting Outing
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the color from the task associated with the outings data.
		/// </summary>
		public Color TaskColor
		{
			get
			{
				return m_taskColor;
			}

			private set
			{
				if ( value != m_taskColor )
				{
					m_taskColor = value;
					OnPropertyChanged( "TaskColor" );
				}
			}
		}

		/// <summary>
		/// Gets the name from the task associated with the outings data.
		/// </summary>
		public string TaskName
		{
			get
			{
				return m_taskName;
			}

			private set
			{
				if ( value != m_taskName )
				{
					m_taskName = value;
					OnPropertyChanged( "TaskName" );
				}
			}
		}

		/// <summary>
		/// Gets the color from the data selection associated with the outings data.
		/// </summary>
		public Color DataSelectionColor
		{
			get
			{
				return m_dataSelectionColor;
			}

			private set
			{
				if ( value != m_dataSelectionColor )
				{
					m_dataSelectionColor = value;
					OnPropertyChanged( "DataSelectionColor" );
				}
			}
		}

		/// <summary>
		/// Gets the caption from the data selection associated with the outings data.
		/// </summary>
		public string DataSelectionCaption
		{
			get
			{
				return m_dataSelectionCaption;
			}

			private set
			{
				if ( value != m_dataSelectionCaption )
				{
					m_dataSelectionCaption = value;
					OnPropertyChanged( "DataSelectionCaption" );
				}
			}
		}

		/// <summary>
		/// Gets a collection of all the alarm evaluator view models used by the outing.
		/// </summary>
		public CollectionViewModel<AlarmEvaluator, AlarmEvaluatorViewModel> Alarms
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets a value indicating whether or not any of the alarms are selected.
		/// </summary>
		public bool AnySelected
		{
			get
			{
				return Alarms.Items.Any( a => a.IsSelected );
			}
		}

		/// <summary>
		/// Fired when any of the alarms' selected state changes.
		/// </summary>
		public event EventHandler AnySelectedChanged;

		/// <summary>
		/// Handles the event that occurs when any of the alarms' selected state changes.
		/// </summary>
		private void OnAnySelectedChanged()
		{
			AnySelectedChanged?.Invoke( this, EventArgs.Empty );
			OnPropertyChanged( "AnySelected" );
		}

		/// <summary>
		/// Gets a value indicating whether or not any of the alarms are triggered.
		/// </summary>
		public bool AnyTriggered
		{
			get
			{
				return Alarms.Items.Any( a => a.IsTriggered );
			}
		}

		/// <summary>
		/// Fired when any of the alarms triggered state changes.
		/// </summary>
		public event EventHandler AnyTriggeredChanged;

		/// <summary>
		/// Handles the event that occurs when any of the alarms' triggered state changes.
		/// </summary>
		private void OnAnyTriggeredChanged()
		{
			// Trigger changes come from the engine thread, so the view refresh and notifications
			// are marshalled to the UI thread; the lock and disposed check skip work queued before
			// disposal, when Alarms is already null.
			Engine.UiDispatcher.InvokeAsync(() =>
			{
				lock ( m_lock )
				{
					if ( !m_isDisposed )
					{
						// Refresh re-applies the IsTriggered filter and the sort, so newly
						// triggered alarms appear at the top.
						Alarms.ItemsView.Refresh();
						AnyTriggeredChanged?.Invoke( this, EventArgs.Empty );
						OnPropertyChanged( "AnyTriggered" );
					}
				}
			} );
		}

		/// <summary>
		/// Handles the event that occurs when the <see cref="m_task.ColorChanged"/> event occurs.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">An object describing the event.</param>
		private void m_task_ColorChanged( object sender, EventArgs e )
		{		
			// Raised on whichever thread the task fires the event from; the change notification is
			// passed on without marshalling.
			TaskColor = m_task.Color;
		}

		/// <summary>
		/// Handles the event that occurs when the <see cref="m_task.NameChanged"/> event occurs.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">An object describing the event.</param>
		private void m_task_NameChanged( object sender, EventArgs e )
		{		
			TaskName = m_task.Name;
		}

		/// <summary>
		/// Handles the event that occurs when the <see cref="m_dataSelection.ColorChanged"/> event occurs.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">An object describing the event.</param>
		private void m_dataSelection_ColorChanged( object sender, EventArgs e )
		{		
			DataSelectionColor = m_dataSelection.Color;
		}

		/// <summary>
		/// Handles the event that occurs when the <see cref="m_dataSelection.CaptionChanged"/> event occurs.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">An object describing the event.</param>
		private void m_dataSelection_CaptionChanged( object sender, EventArgs e )
		{		
			DataSelectionCaption = m_dataSelection.Caption;
		}
	}
}
