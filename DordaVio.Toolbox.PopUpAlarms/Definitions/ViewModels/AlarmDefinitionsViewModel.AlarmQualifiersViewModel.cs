namespace DordaVio.Toolbox.PopUpAlarms.Definitions.ViewModels
{
  using System;
  using System.Linq;
  using Toolbox.Controls.Utility;

  /// <summary>
  /// Defines a UI for selecting whether a <see cref="Qualifier"/>
  /// should qualify an <see cref="Alarm"/>.
  /// </summary>
  public sealed class AlarmQualifierViewModel :
    ViewModelBase
  {
    #region Fields

    /// <summary>
    /// The alarm whose qualifier list this entry toggles.
    /// </summary>
    AlarmViewModel m_alarm;

    #endregion

    /// <summary>
    /// Initializes an instance of <see cref="AlarmQualifierViewModel"/>
    /// for a <see cref="Qualifier"/>.
    /// </summary>
    /// <param name="alarm">The <see cref="AlarmViewModel"/> to update.</param>
    /// <param name="qualifier">The <see cref="Qualifier"/> to display.</param>
    internal AlarmQualifierViewModel(AlarmViewModel alarm, Qualifier qualifier)
      : base(qualifier)
    {
      m_alarm = alarm;
      Qualifier = qualifier;
      Qualifier.NameChanged += Qualifier_NameChanged;
      // The name is cached so the entry still matches the alarm after its qualifier is gone.
      Name = Qualifier.Name;
    }

    /// <summary>
    /// Used for a name the alarm still references but no qualifier in the definitions has;
    /// Qualifier stays null, so IsValid is false.
    /// </summary>
    internal AlarmQualifierViewModel(AlarmViewModel alarm, string name)
      : base(name)
    {
      m_alarm = alarm;
      Name = name;
    }

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
      // Only entries with a qualifier subscribed to NameChanged, so only they unsubscribe.
      if(disposing && IsValid)
      {
        Qualifier.NameChanged -= Qualifier_NameChanged;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Gets a referenced <see cref="Qualifier"/>.
    /// </summary>
    public Qualifier Qualifier { get; private set; }

    /// <summary>
    /// Gets whether the referenced <see cref="Qualifier"/> still exists.
    /// </summary>
    public bool IsValid { get { return Qualifier != null; } }

    /// <summary>
    /// Gets the name of the <see cref="Qualifier"/>.
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// Gets or sets whether the <see cref="Qualifier"/> is an active qualifier for an <see cref="Alarm"/>.
    /// </summary>
    public bool IsEnabled
    {
      // Alarms refer to qualifiers by name, so enabled means the alarm lists this name.
      get { return m_alarm.Alarm.Qualifiers.Any(q => q.Name == Name); }
      set
      {
        if(value != m_alarm.Alarm.Qualifiers.Any(q => q.Name == Name))
        {
          if(value)
          {
            m_alarm.Alarm.AddQualifier(Name);
          }
          else
          {
            m_alarm.Alarm.RemoveQualifier(Name);
            // A dangling entry is built on the fly by AlarmViewModel.Qualifiers, so the whole list
            // must be re-read to drop it after removal.
            if(!IsValid)
            {
              m_alarm.FireQualifiersChanged();
            }
          }
          OnPropertyChanged("IsEnabled");
        }
      }
    }

    void Qualifier_NameChanged(object sender, EventArgs e)
    {
      Name = Qualifier.Name;
      // The name changed, so the match against the alarm's qualifier names may change too.
      OnPropertyChanged("IsEnabled");
      OnPropertyChanged("Name");
      m_alarm.FireQualifiersChanged();
    }
  }
}
