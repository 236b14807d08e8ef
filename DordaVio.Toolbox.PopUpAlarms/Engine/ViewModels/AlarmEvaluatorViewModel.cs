using System;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using DordaVio;
using DordaVio.Toolbox.Controls.Controls;
using DordaVio.Toolbox.Controls.Definitions;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.PopUpAlarms.Definitions;

namespace DordaVio.Toolbox.PopUpAlarms.Engine.ViewModels
{
	/// <summary>
	/// Represents the displayed state of an alarm evaluator.
	/// </summary>
	public sealed class AlarmEvaluatorViewModel : ViewModelBase, ISelectable
	{
		/// <summary>
		/// A flag indicating whether or not the instance has been disposed.
		/// </summary>
		private bool m_isDisposed;

		/// <summary>
		/// A flag indicating whether or not the alarm instance is triggered.
		/// </summary>
		private bool m_isTriggered;
		
		/// <summary>
		/// A flag indicating whether or not the alarm instance is selected.
		/// </summary>
		private bool m_isSelected;

		/// <summary>
		/// A flag indicating whether or not bit fields are allowed.
		/// </summary>
		private bool m_allowBitFields;

		/// <summary>
		/// The underlying summary prefix.
		/// </summary>
		private string m_summaryPrefix;

		/// <summary>
		/// The underlying summary worst breach value.
		/// </summary>
		private string m_summaryWorstBreachValue;

		/// <summary>
		/// The underlying summary suffix.
		/// </summary>
		private string m_summarySuffix;

		/// <summary>
		/// The underlying comparison channel that this alarm uses as a test for triggering.
		/// </summary>
		private DisplayChannelViewModel m_comparisonChannel;

		/// <summary>
		/// The underlying display channel that this alarm uses as the bases of information that is shown to the user.
		/// </summary>
		private DisplayChannelViewModel m_displayChannel;

		/// <summary>
		/// An object used to lock the view model.
		/// </summary>
		private readonly object m_lock = new object();

		/// <summary>
		/// Initializes a new instance of the <see cref="T:AlarmEvaluatorViewModel"/> class. 
		/// </summary>
		/// <param name="outing">The outing that this instance belongs to.</param>
		/// <param name="evaluator">The alarm evaluator used as the basis the view model.</param>
		internal AlarmEvaluatorViewModel( AlarmOutingViewModel outing, AlarmEvaluator evaluator )
			: base( evaluator )
		{
			if ( outing == null )
			{
				throw new ArgumentNullException( "outing" );
			}

			Outing = outing;
			Evaluator = evaluator;
			Evaluator.AlarmChanged += Evaluator_AlarmChanged;
			Evaluator.LastTriggerTimeChanged += Evaluator_LastTriggerTimeChanged;
			Evaluator.TriggerStateChanged += Evaluator_TriggerStateChanged;
			Evaluator.WorstBreachValueChanged += Evaluator_WorstBreachValueChanged;

			// The channel hookup reads processor state owned by the engine's main thread, so it is
			// deferred there; the disposed check under the lock stops it running on an instance
			// that was disposed before the posted work ran.
			Outing.Engine.MainThreadDispatcher.InvokeAsync( () =>
			{
				lock ( m_lock )
				{
					if ( !m_isDisposed )
					{
						// Hook up the alarm's channel definitions.
						HookUpComparisonChannel();
						// Must follow HookUpComparisonChannel, because the summary updates below
						// format values through ComparisonChannel and read its unit.
						HookUpDisplayChannel();

						// Keep the properties up to date.
						UpdateSummaryPrefix();
						// Prefix must be set before the suffix, because the bit-field suffix
						// update appends to SummaryPrefix.
						UpdateSummaryWorstBreachValue();
						UpdateSummarySuffix();
					}
				}
			} );

			// Force the alarm state to match the evaluator.
			IsTriggered = evaluator.TriggerState != TriggerState.Healthy;
		}

		// Inherit Summary
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				lock ( m_lock )
				{
					// Null check makes a second Dispose harmless, since Evaluator is cleared after
					// the first.
					if ( Evaluator != null )
					{
						Evaluator.AlarmChanged -= Evaluator_AlarmChanged;
						Evaluator.LastTriggerTimeChanged -= Evaluator_LastTriggerTimeChanged;
						Evaluator.TriggerStateChanged -= Evaluator_TriggerStateChanged;
						Evaluator.WorstBreachValueChanged -= Evaluator_WorstBreachValueChanged;
						Evaluator = null;
					}

					if ( m_comparisonChannel != null )
					{
						// The bit-field subscription only exists when m_allowBitFields was set at
						// hookup, so removal uses the same condition.
						if ( m_allowBitFields )
						{
							// Captured into a local because m_comparisonChannel is cleared below,
							// before the posted unsubscription runs on the main thread.
							var executeChannel = m_comparisonChannel.Definition;
							Outing.Engine.MainThreadDispatcher.InvokeAsync( () =>
							{
								executeChannel.StatusChannelDefinitionChanged -= m_comparisonChannel_Definition_StatusChannelDefinitionChanged;
							} );
						}

						m_comparisonChannel.Dispose();
						m_comparisonChannel = null;
					}

					if ( m_displayChannel != null )
					{
						m_displayChannel.Dispose();
						m_displayChannel = null;
					}

					m_isDisposed = true;
				}
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// Gets the parent outing.
		/// </summary>
		public AlarmOutingViewModel Outing
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the alarm evaluator instance.
		/// </summary>
		public AlarmEvaluator Evaluator
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the brush used to display alarm.
		/// </summary>
		public SolidColorBrush AlarmBrush
		{
			get
			{
				// A new brush is created on every read, so bindings pick up colour changes once
				// AlarmBrush change notification is raised.
				return new SolidColorBrush( Evaluator.Alarm.Color );
			}
		}

		/// <summary>
		/// Gets a flag indicating whether or not the instance is selected.
		/// </summary>
		public bool IsSelected
		{
			get
			{
				return m_isSelected;
			}

			set
			{
				if ( value != m_isSelected )
				{
					m_isSelected = value;
					OnIsSelectedChanged();
				}
			}
		}

		/// <summary>
		/// Fired when the <see cref="IsSelected"/> property value changes.s
		/// </summary>
		public event EventHandler IsSelectedChanged;

		/// <summary>
		/// Handles the event that occurs when the value of the <see cref="IsSelected"/> property has changed.
		/// </summary>
		private void OnIsSelectedChanged()
		{
			IsSelectedChanged?.Invoke( this, EventArgs.Empty );
			OnPropertyChanged( "IsSelected" );
		}

		/// <summary>
		/// Gets a flag indicating whether or not the alarm has been triggered.
		/// </summary>
		public bool IsTriggered
		{
			get
			{
				return m_isTriggered;
			}

			private set
			{
				if ( value != m_isTriggered )
				{
					m_isTriggered = value;
					OnIsTriggeredChanged();
				}
			}
		}

		/// <summary>
		/// Fired when the triggered state of the alarm instance changes.
		/// </summary>
		public event EventHandler IsTriggeredChanged;
		
		/// <summary>
		/// Handles the event that occurs when the <see cref="IsTriggered"/> property has changed.
		/// </summary>
		private void OnIsTriggeredChanged()
		{
			IsTriggeredChanged?.Invoke(  this, EventArgs.Empty );
			OnPropertyChanged( "IsTriggered" );
		}

		/// <summary>
		/// Gets the local time at which the alarm last transitioned into the triggered state.
		/// </summary>
		public DateTime LastTriggerTime
		{
			get
			{
				// LastTriggerTime is converted to local time for display here, while ElapsedTime
				// below subtracts it from UtcNow, so it is treated as a UTC value.
				return Evaluator.LastTriggerTime.ToLocalTime();
			}
		}

		/// <summary>
		/// Gets the time that has elapsed since the alarm has been in the triggered state.
		/// </summary>
		public TimeSpan ElapsedTime
		{
			get
			{
				// Not refreshed automatically; the owner must call FireElapsedTimeChanged
				// periodically for bindings to update.
				return DateTime.UtcNow - Evaluator.LastTriggerTime;
			}
		}

		/// <summary>
		/// Gets the headline associated with the alarm.
		/// </summary>
		public string Headline
		{
			get
			{
				switch ( Evaluator.Alarm.Headline )
				{
					case AlarmHeadline.AlarmName:
						return Evaluator.Alarm.Name;

					case AlarmHeadline.ConditionChannelName:
						return Evaluator.Alarm.Condition.Comparison.Channel;

					case AlarmHeadline.CustomText:
						return Evaluator.Alarm.CustomText;

					default:
						// Any new AlarmHeadline value must be handled here, or reading the
						// headline throws.
						throw new UnexpectedEnumValueException( "Headline", (int)Evaluator.Alarm.Headline, typeof( AlarmHeadline ) );
				}
			}
		}

		/// <summary>
		/// Gets the summary prefix used for the alarm.
		/// </summary>
		public string SummaryPrefix
		{
			get
			{
				return m_summaryPrefix;
			}

			private set
			{
				if ( value != m_summaryPrefix )
				{
					m_summaryPrefix = value;
					OnPropertyChanged( "SummaryPrefix" );
				}
			}
		}

		/// <summary>
		/// Gets the summary worst breach value used for the alarm.
		/// </summary>
		public string SummaryWorstBreachValue
		{
			get
			{
				return m_summaryWorstBreachValue;
			}

			private set
			{
				if ( value != m_summaryWorstBreachValue )
				{
					m_summaryWorstBreachValue = value;
					OnPropertyChanged( "SummaryWorstBreachValue" );
				}
			}
		}

		/// <summary>
		/// Gets the summary suffix used for the alarm.
		/// </summary>
		public string SummarySuffix
		{
			get
			{
				return m_summarySuffix;
			}

			private set
			{
				if ( value != m_summarySuffix )
				{
					m_summarySuffix = value;
					OnPropertyChanged( "SummarySuffix" );
				}
			}
		}

		/// <summary>
		/// Gets the display channel for the comparison value.
		/// </summary>
		public DisplayChannelViewModel ComparisonChannel
		{
			get
			{
				return m_comparisonChannel;
			}

			private set
			{
				if ( value != m_comparisonChannel )
				{
					if ( m_comparisonChannel != null )
					{
						// Unregister from events we never got to fire because we're being destroyed.
						// Unconditional: HookUpComparisonChannel has already set m_allowBitFields for the new
						// channel, and removing a handler that was never added does nothing.
						m_comparisonChannel.Definition.StatusChannelDefinitionChanged -= m_comparisonChannel_Definition_StatusChannelDefinitionChanged;

						m_comparisonChannel.Dispose();
					}

					m_comparisonChannel = value;

					if ( m_comparisonChannel != null )
					{
						if ( m_allowBitFields )
						{
							m_comparisonChannel.Definition.StatusChannelDefinitionChanged += m_comparisonChannel_Definition_StatusChannelDefinitionChanged;
						}
					}

					OnPropertyChanged( "ComparisonChannel" );
				}
			}
		}

		/// <summary>
		/// Gets the display channel for the display value.
		/// </summary>
		public DisplayChannelViewModel DisplayChannel
		{
			get
			{
				return m_displayChannel;
			}

			private set
			{
				if ( value != m_displayChannel )
				{
					if ( m_displayChannel != null )
					{
						m_displayChannel.Dispose();
					}

					m_displayChannel = value;
					OnPropertyChanged( "DisplayChannel" );
				}
			}
		}

		/// <summary>
		/// Notifies that the <see cref="ElapsedTime"/> property has been changed.
		/// </summary>
		internal void FireElapsedTimeChanged()
		{
			OnPropertyChanged( "ElapsedTime" );
		}

		/// <summary>
		/// Handles the event that occurs when the associated alarm definition changes.
		/// </summary>
		/// <param name="sender">The object initiating the event.</param>
		/// <param name="e">An object that describes the event.</param>
		private void Evaluator_AlarmChanged( object sender, EventArgs e )
		{
			// Channel and summary updates run on the main thread, while the brush and headline
			// notifications below are raised immediately on the calling thread.
			Outing.Engine.MainThreadDispatcher.InvokeAsync( () =>
			{
				lock ( m_lock )
				{
					if ( !m_isDisposed )
					{
						HookUpComparisonChannel();
						HookUpDisplayChannel();
						UpdateSummaryPrefix();
						UpdateSummaryWorstBreachValue();
						UpdateSummarySuffix();
					}
				}
			} );

			OnPropertyChanged( "AlarmBrush" );
			OnPropertyChanged( "Headline" );
		}

		/// <summary>
		/// Handles the event that occurs when the last trigger time changes.
		/// </summary>
		/// <param name="sender">The object initiating the event.</param>
		/// <param name="e">An object that describes the event.</param>
		private void Evaluator_LastTriggerTimeChanged( object sender, EventArgs e )
		{
			OnPropertyChanged( "LastTriggerTime" );
		}

		/// <summary>
		/// Handles the event that occurs when the trigger state changes.
		/// </summary>
		/// <param name="sender">The object initiating the event.</param>
		/// <param name="e">An object that describes the event.</param>
		private void Evaluator_TriggerStateChanged( object sender, EventArgs e )
		{
			// Both acknowledged and unacknowledged triggered states count as triggered, so
			// acknowledging an alarm keeps it visible until the condition clears.
			switch ( Evaluator.TriggerState )
			{
				case TriggerState.Healthy:
					IsTriggered = false;
					break;

				case TriggerState.Latched:
				case TriggerState.Triggered:
					IsTriggered = true;
					break;

				default:
					throw new UnexpectedEnumValueException( "TriggerState", (int)Evaluator.TriggerState, typeof( TriggerState ) );
			}
		}

		/// <summary>
		/// Handles the event that occurs when the worst breach value changes.
		/// </summary>
		/// <param name="sender">The object initiating the event.</param>
		/// <param name="e">An object that describes the event.</param>
		private void Evaluator_WorstBreachValueChanged( object sender, EventArgs e )
		{
			UpdateSummaryWorstBreachValue();
		}

		/// <summary>
		/// Hooks up the comparison channel model.
		/// </summary>
		private void HookUpComparisonChannel()
		{
			// Get hold of the comparison type for the alarm.
			var comparison = Evaluator.Alarm.Condition;

			// Only bother with the update if we have a channel name.
			if ( !string.IsNullOrEmpty( comparison.Comparison.Channel ) )
			{
				// Grab the channel details.
				Unit unit = 0;
				// Defaults apply to bit-field comparisons, which carry no unit or decimal places;
				// channel comparisons overwrite them.
				string userUnit = string.Empty;
				int decimalPlaces = 0;
				string bitField = string.Empty;

				switch ( comparison.ComparisonType )
				{
					case ComparisonType.ChannelComparison:
						ChannelComparison channelComparison = (ChannelComparison)comparison.Comparison;
						unit = channelComparison.ComparisonValue.Unit;
						userUnit = channelComparison.UserUnit;
						decimalPlaces = channelComparison.ComparisonValue.DecimalPlaces;
						// The flag also governs whether ComparisonChannel subscribes to and later
						// unsubscribes from bit-field definition changes, so it must be set before
						// the assignment below.
						m_allowBitFields = false;
						break;

					case ComparisonType.BitFieldComparison:
						BitFieldComparison bitComparison = (BitFieldComparison)comparison.Comparison;
						bitField = bitComparison.BitField;
						m_allowBitFields = true;
						break;

					default:
						throw new UnexpectedEnumValueException( "ComparisonType", (int)comparison.ComparisonType, typeof( ComparisonType ) );
				}

				// The previous comparison channel is disposed by the ComparisonChannel setter; a
				// null result leaves the summary worst-breach value unchanged.
				ComparisonChannel = GetChannel( Evaluator.ComparisonValue, comparison.Comparison.GetQuantifiedName(), unit, userUnit, decimalPlaces, m_allowBitFields, bitField );
			}
		}

		/// <summary>
		/// Hooks up the display channel model.
		/// </summary>
		private void HookUpDisplayChannel()
		{
			DisplayChannelViewModel channel = null;

			// Only hook up the channel when a channel is available.
			if ( Evaluator.Alarm.DisplayChannel != null )
			{
				// A display channel name not found among the monitor's channels leaves
				// DisplayChannel null, disposing any previous channel.
				var channelDef = Outing.Engine.Engine.AdmMonitor.Channels.FirstOrDefault( c => c.Name == Evaluator.Alarm.DisplayChannel );
				if ( channelDef != null )
				{
					channel = GetChannel( Evaluator.DisplayValue, 
						channelDef.Name, 
						channelDef.Unit, 
						channelDef.UserUnit,
						channelDef.DecimalPlaces, 
						true, 
						string.Empty );
				}
			}

			DisplayChannel = channel;
		}

		/// <summary>
		/// Returns a display view model for a given channel.
		/// </summary>
		/// <param name="channel">The underlying instance from the processor that has the channel values.</param>
		/// <param name="name">The name of the channel.</param>
		/// <param name="unit">The unit of measure used by the channel</param>
		/// <param name="userUnit">The user unit assigned to the channel.</param>
		/// <param name="decimalPlaces">The number of decimal places assigned to the channel.</param>
		/// <param name="allowBitFields">A value indicating whether or not bit fields are allowed.</param>
		/// <param name="specificBitField">The name of a specific bit field.</param>
		/// <returns>Returns a display view model for a given channel.</returns>
		private DisplayChannelViewModel GetChannel( DisplayChannel channel, 
			DordaVio.DataAnalysis.QuantifiedName name, 
			Unit unit, 
			string userUnit, 
			int decimalPlaces,
			bool allowBitFields,
			string specificBitField )
		{
			DisplayChannelViewModel channelModel = null;

			var outing = Evaluator.Outing;
			var engine = outing.Engine;
			// SingleOrDefault throws if two monitor channels share the name, whereas
			// HookUpDisplayChannel's lookup takes the first match.
			var channelDef = engine.AdmMonitor.Channels.SingleOrDefault( c => c.Name == name );
			if ( channelDef != null )
			{
				channelModel = new DisplayChannelViewModel( channel, channelDef, unit, userUnit, decimalPlaces, allowBitFields, specificBitField );
			} 

			return channelModel;	
		}

		/// <summary>
		/// Updates the <see cref="SummaryPrefix"/> property.
		/// </summary>
		private void UpdateSummaryPrefix()
		{
			// When the headline already names the condition channel, repeating it in the prefix
			// would duplicate it, so the prefix is left empty.
			SummaryPrefix = Evaluator.Alarm.Headline != AlarmHeadline.ConditionChannelName ? Evaluator.Alarm.Condition.Comparison.Channel + ": " : string.Empty;
		}

		/// <summary>
		/// Updates the <see cref="SummaryWorstBreachValue"/> property.
		/// </summary>
		private void UpdateSummaryWorstBreachValue()
		{
			if ( ComparisonChannel != null )
			{
				SummaryWorstBreachValue = ComparisonChannel.Format( Evaluator.WorstBreachValue );
			}
		}

		/// <summary>
		/// Updates the <see cref="SummarySuffix"/> property.
		/// </summary>
		private void UpdateSummarySuffix()
		{
			var definition = Evaluator.Alarm.Condition;

			switch ( definition.ComparisonType )
			{
				case ComparisonType.ChannelComparison:
					UpdateSummarySuffix( (ChannelComparison)definition.Comparison );
					break;

				case ComparisonType.BitFieldComparison:
					UpdateSummarySuffix( (BitFieldComparison)definition.Comparison );
					break;

				default:
					throw new UnexpectedEnumValueException( "ComparisonType", (int)definition.ComparisonType, typeof( ComparisonType ) );
			}
		}

		/// <summary>
		/// Updates the <see cref="SummarySuffix"/> property for the given comparison type.
		/// </summary>
		/// <param name="comparison">The channel comparison.</param>
		private void UpdateSummarySuffix( ChannelComparison comparison )
		{
			switch ( comparison.Operator )
			{
				case ComparisonOperator.True:
					SummarySuffix = EngineResources.IsNonZero;
					break;

				case ComparisonOperator.False:
					SummarySuffix = EngineResources.IsZero;
					break;

				default:
					SummarySuffix = string.Format( CultureInfo.CurrentCulture,
						"{0} {1}{2}",
						comparison.Operator.ToLabel(),
						comparison.ComparisonValue.Contents.ToString( "F" + comparison.ComparisonValue.DecimalPlaces.ToString(), System.Globalization.CultureInfo.CurrentCulture ),
						(ComparisonChannel != null ? ComparisonChannel.Unit : string.Empty) );
					break;
			}
		}

		/// <summary>
		/// Updates the <see cref="SummarySuffix"/> property for the given comparison type.
		/// </summary>
		/// <param name="comparison">The bit field comparison.</param>
		private void UpdateSummarySuffix( BitFieldComparison comparison )
		{
			if ( comparison.Channel != comparison.BitField && comparison.BitField != comparison.BitFieldEntry )
			{
				// Appends to the prefix set just before, so running this without
				// UpdateSummaryPrefix first would repeat the bit-field name on every update.
				SummaryPrefix += "\"" + comparison.BitField + "\" ";
			}

			// For an Equal operator the suffix keeps its previous value.
			if ( comparison.Operator != ComparisonOperator.Equal )
			{
				SummarySuffix = string.Format( CultureInfo.CurrentCulture, 
					"{0} {1}", 
					comparison.Operator.ToEqualityLabel(), 
					comparison.BitFieldEntry );
			}
		}

		/// <summary>
		/// Handles the event that occurs when the comparison channels bit fields are changed.
		/// </summary>
		/// <param name="sender">The object initiating the event.</param>
		/// <param name="e">An object that describes the event.</param>
		private void m_comparisonChannel_Definition_StatusChannelDefinitionChanged( object sender, EventArgs e )
		{
			UpdateSummaryWorstBreachValue();
		}
	}
}
