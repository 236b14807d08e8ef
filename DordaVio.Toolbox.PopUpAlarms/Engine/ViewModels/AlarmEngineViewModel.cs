using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using DordaVio.Toolbox.Controls.Definitions;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.PopUpAlarms.Definitions;
using Qualefen.UI;

namespace DordaVio.Toolbox.PopUpAlarms.Engine.ViewModels
{
	/// <summary>
	/// Represents the displayed state of an alarm engine.
	/// </summary>
	public sealed class AlarmEngineViewModel : ViewModelBase
	{
		/// <summary>
		/// The dispatcher that operates on the thread that constructed the view model.
		/// </summary>
		private readonly Dispatcher m_uiDispatcher = Dispatcher.CurrentDispatcher;

		/// <summary>
		/// A flag indicating whether or not an alarm is currently selected.
		/// </summary>
		private bool m_isAlarmSelected;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:AlarmEngineViewModel"/> class. 
		/// </summary>
		/// <param name="engine">The alarm engine used as the basis the view model.</param>
		/// <param name="mainThreadDispatcher">The dispatcher for the thread that protects the engine.</param>
		internal AlarmEngineViewModel( AlarmEngine engine, Dispatcher mainThreadDispatcher )
			: base( engine )
		{
			if ( engine == null )
			{
				throw new ArgumentNullException( "engine" );
			}
			
			if ( mainThreadDispatcher == null )
			{
				throw new ArgumentNullException( "mainThreadDispatcher" );
			}

			Engine = engine;
			MainThreadDispatcher = mainThreadDispatcher;
			UiDispatcher = Dispatcher.CurrentDispatcher;

			// Mirror the outings collection in the view model, showing only the 
			// alarm-triggered outings in a filtered collection view.
			Outings = new DispatcherCollectionViewModel<AlarmOuting, AlarmOutingViewModel>( engine.Outings, member => 
			{
				// Each outing view model wires its own selection and trigger events back here, so
				// the engine's command states and visibility follow every outing without polling.
				var viewModel = new AlarmOutingViewModel( this, member );
				viewModel.AnySelectedChanged += ( s, e ) => UpdateCommandsCanTrigger();
				viewModel.AnyTriggeredChanged += ( s, e ) => OnAnyTriggeredChanged();
				return viewModel;
			}, viewModel => 
			{
				return viewModel.Outing;
			} );

			// Updates the execution state of the commands when outings are added/removed.
			Outings.Items.CollectionChanged += ( s, e ) => UpdateCommandsCanTrigger();

			// Show only the outings with alarms that are triggered.
			Outings.ItemsView.Filter = outing => 
			{
				// The filter is only ever applied to items of this collection, so the cast cannot
				// fail; outings whose alarms collection is not yet set or is disposed are hidden.
				var castOuting = (AlarmOutingViewModel)outing;
				
				return castOuting.Alarms != null && castOuting.Alarms.Items.Any( a => a.IsTriggered );
			};

			// Starts false so DeselectAll and AcknowledgeSelected are disabled until the first
			// UpdateCommandsCanTrigger pass finds a selected alarm.
			m_isAlarmSelected = false;
			SelectAll = new SimpleCommand( OnSelectAll );
			// The can-execute predicates read a cached flag rather than enumerating
			// SelectedAlarms, so WPF's frequent re-queries stay cheap and never touch the
			// collections off the UI thread.
			DeselectAll = new SimpleCommand( OnDeselectAll, () => IsAlarmSelected() );
			AcknowledgeSelected = new SimpleCommand( OnAckowledgeSelected, () => IsAlarmSelected() );
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				// Disposing the mirrored collection disposes its outing view models, which in turn
				// release their engine and data selection subscriptions.
				Outings.Dispose();
				Outings = null;
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// The alarm engine used as the basis for the view model.
		/// </summary>
		public AlarmEngine Engine
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the engine's main thread dispatcher.
		/// </summary>
		public Dispatcher MainThreadDispatcher
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the UI thread dispatcher.
		/// </summary>
		public Dispatcher UiDispatcher
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets a collection of all the outing view models.
		/// </summary>
		public CollectionViewModel<AlarmOuting, AlarmOutingViewModel> Outings
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets all of the alarms defined within the engine.
		/// </summary>
		public IEnumerable<AlarmEvaluatorViewModel> Alarms
		{
			get
			{
				// Lazy and unbuffered: each enumeration walks the live collections, so callers
				// that iterate more than once may see different results.
				return Outings.Items.SelectMany( o =>
				{
					if ( o.Alarms == null )
					{
						return Enumerable.Empty<AlarmEvaluatorViewModel>();
					}

					return o.Alarms.Items;
				} );
			}
		}

		/// <summary>
		/// Gets all of the selected alarms.
		/// </summary>
		public IEnumerable<AlarmEvaluatorViewModel> SelectedAlarms
		{
			get
			{
				// Materialised into a list so the result is a snapshot that can be iterated while
				// selection flags are being changed.
				return Alarms.Where( a => a.IsSelected ).ToList();
			}
		}

		/// <summary>
		/// Fired when the view is required to ensure that the contents are visible.
		/// </summary>
		public event EventHandler EnsureVisible;

		/// <summary>
		/// A command to select all alarm instances.
		/// </summary>
		public SimpleCommand SelectAll
		{
			get;
		}
		
		/// <summary>
		/// Handles the event that occurs when the <see cref="SelectAll"/> event is issued.
		/// </summary>
		private void OnSelectAll()
		{
			// Walks the filtered views, so only alarms currently shown as triggered are selected;
			// hidden alarms keep their state.
			foreach ( var outing in Outings.ItemsView.OfType<AlarmOutingViewModel>() )
			{
				// Assumes every visible outing has a non-null Alarms collection, which the outing
				// filter guarantees for items it shows.
				foreach ( var alarm in outing.Alarms.ItemsView.OfType<AlarmEvaluatorViewModel>() )
				{
					alarm.IsSelected = true;
				}
			}
		}

		/// <summary>
		/// A command to deselect all alarm instances.
		/// </summary>
		public SimpleCommand DeselectAll
		{
			get;
		}

		/// <summary>
		/// Handles the event that occurs when the <see cref="DeselectAll"/> event is issued.
		/// </summary>
		private void OnDeselectAll()
		{
			foreach ( var outing in Outings.ItemsView.OfType<AlarmOutingViewModel>() )
			{
				foreach ( var alarm in outing.Alarms.ItemsView.OfType<AlarmEvaluatorViewModel>() )
				{
					alarm.IsSelected = false;
				}
			}
		}

		/// <summary>
		/// A command to acknowledge the selected alarms.
		/// </summary>
		public SimpleCommand AcknowledgeSelected
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Handles the event that occurs when the <see cref="AcknowledgeSelected"/> command is executed.
		/// </summary>
		private void OnAckowledgeSelected()
		{
			// Acknowledgement is posted to the engine's main thread because the evaluators belong
			// to that thread; the command returns before any alarm is acknowledged.
			// The snapshot is taken here on the UI thread, which owns the view-model collections,
			// and before clearing IsSelected below raises events that can change the selection.
			var selectedAlarms = SelectedAlarms.ToList();
			MainThreadDispatcher.InvokeAsync( () =>
			{
				foreach ( var alarm in selectedAlarms )
				{
					// Deselecting before acknowledging drops the alarm from the selection even if
					// Acknowledge throws part way through the loop.
					alarm.IsSelected = false;
					alarm.Evaluator.Acknowledge();
				}
			} );
		}

		/// <summary>
		/// Updates the execution state of all the commands to ensure that they are up to date.
		/// </summary>
		private void UpdateCommandsCanTrigger()
		{
			// Selection changes can arrive on the engine thread, so the flag update and
			// CanExecuteChanged notifications are marshalled to the UI thread that WPF commands
			// require.
			UiDispatcher.InvokeAsync( () =>
			{
				m_isAlarmSelected = SelectedAlarms.Any();
				DeselectAll.RaiseCanExecuteChanged();
				AcknowledgeSelected.RaiseCanExecuteChanged();
			} );
		}

		/// <summary>
		/// Returns a value indicating whether or not any of the alarms are in the selected state.
		/// </summary>
		/// <returns>Returns true if any of the alarms are in the selected state; otherwise returns false.</returns>
		private bool IsAlarmSelected()
		{
			return m_isAlarmSelected;
		}

		/// <summary>
		/// Handles the event initiated when the any triggered states change within the outings.
		/// </summary>
		private void OnAnyTriggeredChanged()
		{
			// Re-runs the outing filter so an outing appears as soon as one of its alarms triggers
			// and disappears when none remain triggered.
			Outings.ItemsView.Refresh();
			// Raised after the refresh so the view scrolls to contents that are already visible in
			// the filtered list.
			EnsureVisible?.Invoke( this, EventArgs.Empty );
		}
	}
}
