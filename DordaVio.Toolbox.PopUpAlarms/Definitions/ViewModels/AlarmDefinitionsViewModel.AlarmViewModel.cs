namespace DordaVio.Toolbox.PopUpAlarms.Definitions.ViewModels
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows.Media;
  using Toolbox.Controls.Definitions.ViewModels;
  using Toolbox.Controls.Utility;

  /// <summary>
  /// A UI for modifying <see cref="Alarm"/>s.
  /// </summary>
  /// <remarks>
  /// This class is identical to <see cref="Alarm"/> but supplies support for the UI.
  /// </remarks>
  public class AlarmViewModel :
    DefinitionViewModel
  {
    CollectionViewModel<Qualifier, AlarmQualifierViewModel> m_qualifiers;

    /// <summary>
    /// Initializes an instance of the <see cref="AlarmViewModel"/>.
    /// </summary>
    /// <param name="definitions">The <see cref="AlarmDefinitionsViewModel"/> the <see cref="Alarm"/> belongs to.</param>
    /// <param name="alarm">The <see cref="Alarm"/> to edit.</param>
    public AlarmViewModel(AlarmDefinitionsViewModel definitions, Alarm alarm)
      : base(alarm)
    {
      Definitions = definitions;
      Alarm = alarm;
      Alarm.HeadlineChanged += Alarm_HeadlineChanged;
      // Condition edits act directly on the alarm's own condition object.
      Condition = new ComparisonConditionViewModel(definitions, null, alarm.Condition, false);
      // Mirrors all qualifiers of the owning definitions, so each alarm can toggle any of them.
      m_qualifiers = new CollectionViewModel<Qualifier, AlarmQualifierViewModel>(
        Definitions.Definitions.Qualifiers, member => new AlarmQualifierViewModel(this, member),
        viewModel => viewModel.Qualifier);
      m_qualifiers.Items.CollectionChanged += m_qualifiers_Items_CollectionChanged;
    }

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
      if(disposing)
      {
        Alarm.HeadlineChanged -= Alarm_HeadlineChanged;
        // Unsubscribes from shared objects so they do not keep this view model alive.
        m_qualifiers.Items.CollectionChanged -= m_qualifiers_Items_CollectionChanged;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Gets the <see cref="AlarmDefinitionsViewModel"/> the <see cref="Alarm"/> belongs to.
    /// </summary>
    public AlarmDefinitionsViewModel Definitions { get; private set; }

    /// <summary>
    /// Gets the <see cref="Alarm"/> being modified.
    /// </summary>
    public Alarm Alarm { get; private set; }

    /// <summary>
    /// Gets a <see cref="ComparisonConditionViewModel"/> for modifying the conditions.
    /// </summary>
    public ComparisonConditionViewModel Condition { get; private set; }

    /// <summary>
    /// Gets a collection of <see cref="AlarmQualifierViewModel"/> values.
    /// </summary>
    /// <remarks>
    /// These values allow the qualifiers for the <see cref="Alarm"/> to
    /// be modified.
    /// </remarks>
    public IEnumerable<AlarmQualifierViewModel> Qualifiers
    {
      get
      {
        // Names the alarm references but no defined qualifier has are listed first as invalid
        // entries, so the user can still untick them.
        foreach(var missingQualifier in Alarm.Qualifiers.Select(q => q.Name).Except(m_qualifiers.Items.Select(q => q.Name)))
        {
          // A new entry is made on every enumeration, so these entries are not kept between reads.
          yield return new AlarmQualifierViewModel(this, missingQualifier);
        }

        foreach(var qualifier in m_qualifiers.Items)
        {
          yield return qualifier;
        }
      }
    }

    internal void FireQualifiersChanged()
    {
      OnPropertyChanged("Qualifiers");
    }

    /// <summary>
    /// Gets whether to prompt the user for custom text.
    /// </summary>
    /// <remarks>
    /// Returns whether <see cref="Alarm.Headline"/> is set to <see cref="AlarmHeadline.CustomText"/>.
    /// </remarks>
    public bool ShowCustomText
    {
      get { return Alarm.Headline == AlarmHeadline.CustomText; }
    }

    #region Possible Colors

    /// <summary>
    /// Named WPF colours offered for an alarm; the string is the display name paired with its
    /// colour.
    /// </summary>
    static readonly IEnumerable<KeyValuePair<String, Color>> s_possibleColors = new[]
    {
      new KeyValuePair<String, Color>("SandyBrown", Colors.SandyBrown),
      new KeyValuePair<String, Color>("Olive", Colors.Olive),
      new KeyValuePair<String, Color>("LightSeaGreen", Colors.LightSeaGreen),
      new KeyValuePair<String, Color>("Peru", Colors.Peru),
      new KeyValuePair<String, Color>("YellowGreen", Colors.YellowGreen),
      new KeyValuePair<String, Color>("DarkSeaGreen", Colors.DarkSeaGreen),
      new KeyValuePair<String, Color>("MediumAquamarine", Colors.MediumAquamarine),
      new KeyValuePair<String, Color>("RoyalBlue", Colors.RoyalBlue),
      new KeyValuePair<String, Color>("Fuchsia", Colors.Fuchsia),
      new KeyValuePair<String, Color>("Gold", Colors.Gold),
      new KeyValuePair<String, Color>("Lime", Colors.Lime),
      new KeyValuePair<String, Color>("Aqua", Colors.Aqua),
      new KeyValuePair<String, Color>("Aquamarine", Colors.Aquamarine),
      new KeyValuePair<String, Color>("PaleVioletRed", Colors.PaleVioletRed),
      new KeyValuePair<String, Color>("Pink", Colors.Pink),
      new KeyValuePair<String, Color>("Moccasin", Colors.Moccasin),
      new KeyValuePair<String, Color>("LightSkyBlue", Colors.LightSkyBlue),
      new KeyValuePair<String, Color>("Plum", Colors.Plum),
      new KeyValuePair<String, Color>("Sienna", Colors.Sienna),
      new KeyValuePair<String, Color>("Gray", Colors.Gray),
      new KeyValuePair<String, Color>("CornflowerBlue", Colors.CornflowerBlue),
    };

    /// <summary>
    /// Gets the possible colors for the <see cref="Alarm"/>.
    /// </summary>
    public static IEnumerable<KeyValuePair<String, Color>> PossibleColors
    {
      get { return s_possibleColors; }
    }
    #endregion

    void Alarm_HeadlineChanged(object sender, EventArgs e)
    {
      OnPropertyChanged("ShowCustomText");
    }

    void m_qualifiers_Items_CollectionChanged(object sender,
      System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      // Qualifiers is computed, so any change to the mirrored collection must re-raise it.
      OnPropertyChanged("Qualifiers");
    }
  }
}
