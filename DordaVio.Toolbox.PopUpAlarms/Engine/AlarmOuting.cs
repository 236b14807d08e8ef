/*
 * Keeps the alarm evaluators, qualifier definitions and shared channel and qualifier data for one
 * outing of its engine. Definitions arrive through the Add, Replace and Remove methods, and each
 * AlarmEvaluator built here calls back into GetQualifier, passing this instance, so qualifier and
 * channel data are created once per name and shared by wrapper objects. Data entries leave their
 * dictionaries through callbacks handed to them at creation, or when a qualifier definition is
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.PopUpAlarms.Definitions;
using Qualifier = DordaVio.Toolbox.PopUpAlarms.Definitions.Qualifier;

namespace DordaVio.Toolbox.PopUpAlarms.Engine
{
  /// <summary>
  /// The alarm data engine.
  /// 
  /// Pass this stream(s) of real-time data to generate alarams from its alarm configurations.
  /// </summary>
  public class AlarmOuting : DisposableNotifyPropertyChangedBase
  {
    #region Constructor
    /// <summary>
    /// Creates a new alarm data stream processor
    /// </summary>
    internal AlarmOuting(AlarmEngine engine, Outing outing)
    {
      if (engine == null)
      {
        throw new ArgumentNullException("engine");
      }
      if (outing == null)
      {
        throw new ArgumentNullException("outing");
      }
      Engine = engine;
      Outing = outing;
      Alarms = new ObservableCollection<AlarmEvaluator>();
    }

    /// <summary>
    /// Evaluators are disposed before the collections are cleared, so each one can unsubscribe from
    /// and dispose its qualifiers first.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        foreach (AlarmEvaluator evaluator in m_alarms.Values)
        {
          evaluator.Dispose();
        }
        m_alarms.Clear();
        Alarms.Clear();
        m_qualifierDefinitions.Clear();
      }
    }
    #endregion

    #region Public Properties

    /// <summary>
    /// The engine this outing is for.
    /// </summary>
    public AlarmEngine Engine { get; private set; }

    /// <summary>
    /// The source outing.
    /// </summary>
    public Outing Outing { get; private set; }

    /// <summary>
    /// Gets the alarm evaluators currently configured.
    /// </summary>
    public ObservableCollection<AlarmEvaluator> Alarms { get; private set; }
    #endregion

    #region Public Methods
    /// <summary>
    /// Return a channel instance for the given quantified name.
    /// </summary>
    public AlarmChannel GetChannel(QuantifiedName name)
    {
      AlarmChannelData channelData;
      // One AlarmChannelData exists per quantified name, while every call returns a fresh
      // AlarmChannel wrapping it; the callback passed in drops the entry from m_channels.
      if (!m_channels.TryGetValue(name, out channelData))
      {
        channelData = new AlarmChannelData(name, Outing.DataSelection, OnChannelDataNoLongerUsed);
        m_channels.Add(name, channelData);
      }

      return new AlarmChannel(channelData);
    }

    void OnChannelDataNoLongerUsed(QuantifiedName name)
    {
      m_channels.Remove(name);
    }

    public AlarmQualifier GetQualifier(string name)
    {
      AlarmQualifierData qualifierData;
      if (!m_qualifiers.TryGetValue(name, out qualifierData))
      {
        // The lambda removes the name only while the dictionary still holds this same data object,
        // so a stale callback cannot evict a newer entry registered under the same name.
        qualifierData = new AlarmQualifierData(name, n => OnQualifierDataNoLongerUsed(n, qualifierData));
        Qualifier qualifier;
        // A name with no definition yet still gets data, just without an evaluator;
        // ReplaceQualifier can supply one later.
        if (m_qualifierDefinitions.TryGetValue(name, out qualifier))
        {
          qualifierData.SetEvaluator(new AlarmQualifierEvaluator(this, qualifier));
        }
        m_qualifiers.Add(name, qualifierData);
      }

      return new AlarmQualifier(qualifierData);
    }


    void OnQualifierDataNoLongerUsed(string name)
    {
      m_qualifiers.Remove(name);
    }

    private void OnQualifierDataNoLongerUsed(string name, AlarmQualifierData data)
    {
      AlarmQualifierData current;
      if (m_qualifiers.TryGetValue(name, out current) && ReferenceEquals(current, data))
      {
        m_qualifiers.Remove(name);
      }
    }

    internal void AddAlarm(Alarm alarm)
    {
      // The evaluator is built and evaluated before it is stored; a duplicate alarm name makes the
      // dictionary Add throw.
      AlarmEvaluator alarmEvaluator = new AlarmEvaluator(this, alarm);
      m_alarms.Add(alarm.Name, alarmEvaluator);
      Alarms.Add(alarmEvaluator);
    }

    /// <summary>
    /// An unknown name is ignored. When isEquivalent is true the existing evaluator and its
    /// subscriptions are kept and only its definition is swapped, raising AlarmChanged; otherwise
    /// it is disposed and rebuilt, which re-evaluates the alarm from scratch.
    /// </summary>
    internal void ReplaceAlarm(Alarm newAlarm, bool isEquivalent)
    {
      AlarmEvaluator oldEvaluator;
      if (m_alarms.TryGetValue(newAlarm.Name, out oldEvaluator))
      {
        if (isEquivalent)
        {
          oldEvaluator.Alarm = newAlarm;
        }
        else
        {
          Alarms.Remove(oldEvaluator);
          oldEvaluator.Dispose();
          oldEvaluator = new AlarmEvaluator(this, newAlarm);
          Alarms.Add(oldEvaluator);
          m_alarms[newAlarm.Name] = oldEvaluator;
        }
      }
    }

    internal void RemoveAlarm(string name)
    {
      AlarmEvaluator evaluator;
      if (m_alarms.TryGetValue(name, out evaluator))
      {
        Alarms.Remove(evaluator);
        m_alarms.Remove(name);
        evaluator.Dispose();
      }
    }

    internal void AddQualifier(Qualifier qualifier)
    {
      // A duplicate qualifier name makes the dictionary Add throw.
      m_qualifierDefinitions.Add(qualifier.Name, qualifier);
    }

    internal void ReplaceQualifier(Qualifier newQualifier)
    {
      // The indexer adds or overwrites, so this also works for a name not yet added.
      m_qualifierDefinitions[newQualifier.Name] = newQualifier;

      // Check whether the qualifier has been bound to and if we need to replace the evaluator too.
      AlarmQualifierData qualifierData;
      if (m_qualifiers.TryGetValue(newQualifier.Name, out qualifierData))
      {
        // Swapping the evaluator on the shared data updates every AlarmQualifier already handed
        // out for this name.
        qualifierData.SetEvaluator(new AlarmQualifierEvaluator(this, newQualifier));
      }
    }

    internal void RemoveQualifier(string name)
    {
      m_qualifierDefinitions.Remove(name);

      // Check whether the qualifier has been bound to and if we need to replace the evaluator too.
      AlarmQualifierData qualifierData;
      if (m_qualifiers.TryGetValue(name, out qualifierData))
      {
        // Dropping the entry means the next GetQualifier builds fresh data without an evaluator,
        // while existing holders keep this data with its evaluator cleared.
        m_qualifiers.Remove(name);

        qualifierData.SetEvaluator(null);
      }
    }
    #endregion

    #region Variables
    /// <summary>
    /// Keyed by alarm name; mirrors the Alarms collection.
    /// </summary>
    private readonly Dictionary<string, AlarmEvaluator> m_alarms = new Dictionary<string, AlarmEvaluator>();
    /// <summary>
    /// Live qualifier data, shared by name and created on demand.
    /// </summary>
    private readonly Dictionary<string, AlarmQualifierData> m_qualifiers = new Dictionary<string, AlarmQualifierData>();
    /// <summary>
    /// Qualifier definitions, which may exist before or without any bound data.
    /// </summary>
    private readonly Dictionary<string, Qualifier> m_qualifierDefinitions = new Dictionary<string, Qualifier>();
    private readonly Dictionary<QuantifiedName, AlarmChannelData> m_channels = new Dictionary<QuantifiedName, AlarmChannelData>();

    #endregion
  }
}
