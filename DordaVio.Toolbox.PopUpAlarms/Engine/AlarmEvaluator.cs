using System;
using System.Collections.Generic;
using System.Linq;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.PopUpAlarms.Definitions;
using DefinitionChannelComparison = DordaVio.Toolbox.PopUpAlarms.Definitions.ChannelComparison;

namespace DordaVio.Toolbox.PopUpAlarms.Engine
{
  /// <summary>
  /// Manages a specific configured trigger.
  /// </summary>
  public sealed class AlarmEvaluator : DisposableNotifyPropertyChangedBase
  {
    #region Constructors

    /// <summary>
    /// Creates and configures a new alarm trigger for the expected data streams.
    /// </summary>
    /// <param name="outing">The data engine this trigger is registered with.</param>
    /// <param name="alarm">The definition for this trigger.</param>
    internal AlarmEvaluator(AlarmOuting outing, Alarm alarm)
    {
      // The constructor subscribes to the comparison evaluator and every qualifier, so Dispose
      // must run to release them; Evaluate runs once at the end so a condition already met at
      // creation is handled at once.
      Outing = outing;

      m_alarm = alarm;

      if (alarm.DisplayChannel != null)
      {
        DisplayValue = new DisplayChannel(this, alarm.DisplayChannel);
      }
      ComparisonValue = new DisplayChannel(this, alarm.Condition.Comparison.GetQuantifiedName());

      // Only the channel comparison evaluator reports a worst breach value; for bit field alarms
      // WorstBreachValue stays at zero.
      switch (m_alarm.Condition.ComparisonType)
      {
        case ComparisonType.BitFieldComparison:
          m_comparisonEvaluator = new BitFieldComparisonEvaluator(Outing, ((BitFieldComparison)m_alarm.Condition.Comparison));
          break;
        case ComparisonType.ChannelComparison:
          WorstBreachChannelComparisonEvaluator channelEvalutor = new WorstBreachChannelComparisonEvaluator(this, ((DefinitionChannelComparison)m_alarm.Condition.Comparison));
          m_comparisonEvaluator = channelEvalutor;
          channelEvalutor.WorstBreachValueChanged += comparisonEvaluator_WorstBreachValueChanged;
          WorstBreachValue = channelEvalutor.WorstBreachValue;
          break;
        default:
          throw new UnexpectedEnumValueException("ComparisonType", (int)m_alarm.Condition.ComparisonType, typeof(ComparisonType));
      }
      // This subscription is made for both comparison types and is removed in Dispose before the
      // evaluator itself is disposed.
      m_comparisonEvaluator.IsMetChanged += m_comparisonEvaluator_IsMetChanged;

      foreach (var qualifier in alarm.Qualifiers.Select(q => q.Name))
      {
        // Qualifiers are fetched by name from the outing, which shares one data object per name,
        // so every handle obtained here must be disposed to release that share.
        AlarmQualifier q = outing.GetQualifier(qualifier);
        q.Data.IsMetChanged += qualifier_Data_IsMetChanged;
        m_qualifiers.Add(q);
      }

      // Runs after all subscriptions are in place so that a later change is never missed between
      // this first evaluation and the first event.
      Evaluate();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (DisplayValue != null)
        {
          DisplayValue.Dispose();
          DisplayValue = null;
        }
        if (ComparisonValue != null)
        {
          ComparisonValue.Dispose();
          ComparisonValue = null;
        }

        if (m_comparisonEvaluator != null)
        {
          // Both the IsMetChanged and the Evaluated subscriptions are removed before disposal so
          // the evaluator cannot call back into this object afterwards.
          m_comparisonEvaluator.IsMetChanged -= m_comparisonEvaluator_IsMetChanged;
          UnHookComparisonEvaluator();
          m_comparisonEvaluator.Dispose();
          m_comparisonEvaluator = null;
        }

        foreach (AlarmQualifier qualifier in m_qualifiers)
        {
          qualifier.Data.IsMetChanged -= qualifier_Data_IsMetChanged;
          qualifier.Dispose();
        }
        m_qualifiers.Clear();
      }
    }

    #endregion

    #region Properties

    /// <summary>
    /// The data engine this trigger is registered with.
    /// </summary>
    public AlarmOuting Outing { get; private set; }

    /// <summary>
    /// Gets the definition for this trigger.
    /// </summary>
    public Alarm Alarm
    {
      get { return m_alarm; }

      internal set
      {
        if (value == null)
        {
          throw new ArgumentNullException("value");
        }

        m_alarm = value;
        OnAlarmChanged();
      }
    }
    private Alarm m_alarm;
    public event EventHandler AlarmChanged;
    private void OnAlarmChanged()
    {
      var alarmChanged = AlarmChanged;
      if (alarmChanged != null)
      {
        alarmChanged(this, EventArgs.Empty);
      }
      OnPropertyChanged("Alarm");
    }

    /// <summary>
    /// Gets the current state of this alarm.
    /// </summary>
    public TriggerState TriggerState
    {
      get { return m_triggerState; }

      private set
      {
        if (value != m_triggerState)
        {
          // Only a move into or out of Healthy counts for the engine; a move from Triggered to
          // Latched changes the state without causing UpdateAnyTriggered.
          bool lastState = m_triggerState == TriggerState.Healthy;
          m_triggerState = value;

          bool thisState = m_triggerState == TriggerState.Healthy;

          OnTriggerStateChanged(lastState != thisState);
        }
      }
    }
    private TriggerState m_triggerState;
    public event EventHandler TriggerStateChanged;
    private void OnTriggerStateChanged(bool healthyStateChanged)
    {
      var triggerStateChanged = TriggerStateChanged;
      if (triggerStateChanged != null)
      {
        triggerStateChanged(this, EventArgs.Empty);
      }
      OnPropertyChanged("TriggerState");

      if (healthyStateChanged)
      {
        Outing.Engine.UpdateAnyTriggered();
      }
    }

    /// <summary>
    /// Gets the last time this alarm was triggered.
    /// </summary>
    public DateTime LastTriggerTime
    {
      get { return m_lastTriggerTime; }

      private set
      {
        if (value != m_lastTriggerTime)
        {
          m_lastTriggerTime = value;
          OnLastTriggerTimeChanged();
        }
      }
    }
    /// <summary>
    /// Starts at creation time rather than DateTime.MinValue, so LastTriggerTime counts as changed
    /// on the first trigger.
    /// </summary>
    private DateTime m_lastTriggerTime = DateTime.UtcNow;
    public event EventHandler LastTriggerTimeChanged;
    private void OnLastTriggerTimeChanged()
    {
      var lastTriggerTimeChanged = LastTriggerTimeChanged;
      if (lastTriggerTimeChanged != null)
      {
        lastTriggerTimeChanged(this, EventArgs.Empty);
      }
      OnPropertyChanged("LastTriggerTime");
    }

    /// <summary>
    /// Gets the worst breach value if the evaluator is a channel evaluator.
    /// </summary>
    public double WorstBreachValue
    {
      get { return m_worstBreachValue; }
      private set
      {
        if (value != m_worstBreachValue)
        {
          m_worstBreachValue = value;
          OnWorstBreachValueChanged();
        }
      }
    }
    double m_worstBreachValue;
    /// <summary>
    /// Fired when the worst breach value changes.
    /// </summary>
    public event EventHandler WorstBreachValueChanged;
    private void OnWorstBreachValueChanged()
    {
      var handler = System.Threading.Volatile.Read(ref WorstBreachValueChanged);
      if (handler != null)
      {
        handler(this, EventArgs.Empty);
      }
      OnPropertyChanged("WorstBreachValue");
    }

    /// <summary>
    /// Gets the current value of the channel or bitfield referenced by this alarm.
    /// </summary>
    public DisplayChannel DisplayValue { get; private set; }

    /// <summary>
    /// Gets the current value of the channel referenced by this alarm comparison definition.
    /// </summary>
    public DisplayChannel ComparisonValue { get; private set; }
    #endregion

    #region Methods
    /// <summary>
    /// Instructs the alarm that the driver has acknowledged its state, and processing should resume.
    /// </summary>
    public void Acknowledge()
    {
      // Setting Healthy before the timestamp and Evaluate means a condition that still holds goes
      // through the re-trigger delay again instead of latching.
      TriggerState = TriggerState.Healthy;
      m_lastAcknowledgeTime = DateTime.UtcNow;
      Evaluate();
    }

    #endregion

    #region Private Methods
    /// <summary>
    /// Performs an evaluation of qualifiers and comparisons and updates trigger state as required.
    /// </summary>
    private void Evaluate()
    {
      // Evaluate the primary trigger condition.
      if (m_comparisonEvaluator.IsMet)
      {
        // This condition has been met. Lets have a look at any qualifiers.
        if (m_qualifiers.All(qualifier => qualifier.Data.IsMet))
        {
          // The trigger condition and all qualifiers have been met.
          bool isReadyToTrigger = true;
          // The guard time requires the condition and qualifiers to hold without a break; the
          // start time resets whenever they stop holding or a trigger goes through.
          if (m_alarm.GuardTime > TimeSpan.Zero)
          {
            // Data time comes from the lap markers when they are set, and falls back to the
            // comparison evaluator's last sample time when their value is zero.
            long transTime = Outing.Outing.LapMarkers.ChannelDataEndTime;
            if (transTime == 0)
            {
              transTime = m_comparisonEvaluator.LastTime;
            }

            if (m_preTriggerStartTime == long.MinValue)
            {
              m_preTriggerStartTime = transTime;
            }

            // Time is in TimeSpan ticks, so with a 2 second guard the condition must hold for more
            // than 20,000,000 ticks of data time, measured from the first evaluation where it was
            // met.
            if (m_alarm.GuardTime < new TimeSpan(transTime - m_preTriggerStartTime))
            {
              m_preTriggerStartTime = long.MinValue;
              isReadyToTrigger = true;
            }
            else
            {
              isReadyToTrigger = false;
            }
          }

          if (isReadyToTrigger)
          {
            // We've passed all necessary guard times and acknowledgement guard time.
            if (m_alarm.ReTriggerGuardTime < (DateTime.UtcNow - m_lastAcknowledgeTime))
            {

              // Mark this event as triggered.
              LastTriggerTime = DateTime.UtcNow;
              // Unhooked once triggered, so further samples raise no Evaluated calls until the
              // condition changes or the alarm is acknowledged.
              TriggerState = TriggerState.Triggered;

              UnHookComparisonEvaluator();

              return;
            }
          }

          // While waiting for the guard time or the re-trigger delay, only IsMetChanged would
          // otherwise fire, so each evaluated sample is hooked to recheck the timers.
          HookUpComparisonEvaluator();

          return;
        }
      }

      // Reset pre-trigger start time.
      m_preTriggerStartTime = long.MinValue;

      // An alarm that is not healthy goes into the latched state.
      if (m_triggerState != TriggerState.Healthy)
      {
        // A Triggered alarm whose condition has cleared moves to Latched and stays there until it
        // is acknowledged.
        TriggerState = TriggerState.Latched;
      }
    }

    #endregion

    #region Event Handlers
    private void m_comparisonEvaluator_IsMetChanged(object sender, EventArgs e)
    {
      Evaluate();
    }

    void comparisonEvaluator_WorstBreachValueChanged(object sender, EventArgs e)
    {
      WorstBreachValue = ((WorstBreachChannelComparisonEvaluator)sender).WorstBreachValue;
    }

    private void m_comparisonEvaluator_Updated(object sender, EventArgs e)
    {
      // Evaluated fires for every sample, so the re-trigger delay is checked here first to skip
      // the full evaluation while it is still running.
      if (m_alarm.ReTriggerGuardTime < (DateTime.UtcNow - m_lastAcknowledgeTime))
      {
        Evaluate();
      }
    }

    private void HookUpComparisonEvaluator()
    {
      // The flag keeps the handler from being added twice, which would make each sample run
      // Evaluate twice.
      if (!m_comparisonEvaluatorHooked)
      {
        m_comparisonEvaluator.Evaluated += m_comparisonEvaluator_Updated;
        m_comparisonEvaluatorHooked = true;
      }
    }

    private void UnHookComparisonEvaluator()
    {
      if (m_comparisonEvaluatorHooked)
      {
        m_comparisonEvaluator.Evaluated -= m_comparisonEvaluator_Updated;
        m_comparisonEvaluatorHooked = false;
      }
    }

    private void qualifier_Data_IsMetChanged(object sender, EventArgs e)
    {
      Evaluate();
    }
    #endregion

    #region Fields

    private readonly List<AlarmQualifier> m_qualifiers = new List<AlarmQualifier>();
    private ComparisonEvaluator m_comparisonEvaluator;
    /// <summary>
    /// long.MinValue means no guard period is running.
    /// </summary>
    private long m_preTriggerStartTime = long.MinValue;
    /// <summary>
    /// MinValue means a never-acknowledged alarm passes the re-trigger check straight away.
    /// </summary>
    private DateTime m_lastAcknowledgeTime = DateTime.MinValue;
    private bool m_comparisonEvaluatorHooked;

    #endregion
  }
}
