/*
 * Stages alarm and qualifier definitions read from a file in a private set, wraps each in a view
 * model that flags name conflicts, and copies the chosen ones into the target set. The constructor
 * builds one wrapper collection for alarms and one for qualifiers. Their factory lambdas subscribe
 * each item's selection, name and action events, which rerun ValidateAlarms or ValidateQualifiers.
 * Those methods set the section's HasConflicts flag and raise AllConflictsResolved. OnReset,
 * OnDeserialize, OnParsedFile and OnImport clear, fill, validate and copy from the staging set in
 * turn.
 */
namespace DordaVio.Toolbox.PopUpAlarms.Definitions.ViewModels
{
  using System;
  using System.Linq;
  using Toolbox.Controls.Utility;

  /// <summary>
  /// Utility class used to store relevant resources for importing and exporting alarm definitions.
  /// </summary>
  sealed class ImportExportResources
  {
    /// <summary>
    /// The default file extension.
    /// </summary>
    public const string FileExtension = "pua";

    /// <summary>
    /// The file header.
    /// </summary>
    public const string FileHeader = "PiToolboxAlarmDefinitions";
  }

  /// <summary>
  /// Defines a class used to import alarm definitions.
  /// </summary>
  public sealed class ImportAlarmsViewModel :
    Toolbox.Controls.Definitions.ViewModels.ImportViewModel
  {
    #region Fields

    /// <summary>
    /// Staging set that OnDeserialize fills and OnReset clears. The wrapper collections watch it,
    /// so the target set is never changed until OnImport copies items across.
    /// </summary>
    readonly AlarmDefinitions m_definitions = new AlarmDefinitions();
    readonly AlarmDefinitions m_importTarget;
    Toolbox.Controls.Definitions.ViewModels.ImportExportCollection m_alarms;
    Toolbox.Controls.Definitions.ViewModels.ImportExportCollection m_qualifiers;

    #endregion

    /// <summary>
    /// Initializes an instance of the <see cref="ImportAlarmsViewModel"/>.
    /// </summary>
    /// <param name="importTarget">The target of the import process.</param>
    internal ImportAlarmsViewModel(AlarmDefinitions importTarget)
      : base(importTarget)
    {
      // The factory lambdas and OnImport dereference m_importTarget, so a null target is rejected
      // up front.
      if(importTarget == null)
      {
        throw new ArgumentNullException("importTarget");
      }

      m_importTarget = importTarget;
      Alarms = new CollectionViewModel<Alarm, ImportAlarmViewModel>(m_definitions.Alarms, member =>
      {
        var alarm = new ImportAlarmViewModel(member);
        alarm.IsSelectedChanged += alarm_IsSelectedChanged;
        alarm.NameChanged += alarm_NameChanged;
        alarm.ActionChanged += alarm_ActionChanged;
        // A staged alarm conflicts if the target already has an alarm of that name, or if the
        // staged set holds the name more than once. For example, two staged alarms both named "A"
        // are both flagged even when the target is empty.
        alarm.IsConflict = m_importTarget.Alarms.Any(a => a.Name == alarm.Name) ||
          m_definitions.Alarms.Count(a => a.Name == alarm.Name) > 1;
        return alarm;
      }, alarm => alarm.Alarm);
      // Only conflicted alarms pass this view filter. Items, which is handed to m_alarms, still
      // holds every staged alarm.
      Alarms.ItemsView.Filter = a => ((ImportAlarmViewModel)a).IsConflict;
      m_alarms = new Toolbox.Controls.Definitions.ViewModels.ImportExportCollection(Alarms.Items);
      AddCollection(DefinitionsResources.AlarmsSection, m_alarms);

      Qualifiers = new CollectionViewModel<Qualifier, ImportQualifierViewModel>(m_definitions.Qualifiers, member =>
      {
        var qualifier = new ImportQualifierViewModel(member);
        qualifier.IsSelectedChanged += qualifier_IsSelectedChanged;
        qualifier.NameChanged += qualifier_NameChanged;
        qualifier.ActionChanged += qualifier_ActionChanged;
        // Uses the same conflict rule as alarms, applied to qualifier names.
        qualifier.IsConflict = m_importTarget.Qualifiers.Any(q => q.Name == qualifier.Name) ||
          m_definitions.Qualifiers.Count(q => q.Name == qualifier.Name) > 1;
        return qualifier;
      }, qualifier => qualifier.Qualifier);
      Qualifiers.ItemsView.Filter = q => ((ImportQualifierViewModel)q).IsConflict;
      m_qualifiers = new Toolbox.Controls.Definitions.ViewModels.ImportExportCollection(Qualifiers.Items);
      AddCollection(DefinitionsResources.QualifiersSection, m_qualifiers);
    }

    /// <summary>
    /// Gets the <see cref="CollectionViewModel{Alarm, TViewModel}"/> containing the available alarms.
    /// </summary>
    public CollectionViewModel<Alarm, ImportAlarmViewModel> Alarms { get; private set; }

    /// <summary>
    /// Gets the <see cref="CollectionViewModel{Qualifier, TViewModel}"/> containing the available qualifiers.
    /// </summary>
    public CollectionViewModel<Qualifier, ImportQualifierViewModel> Qualifiers { get; private set; }

    /// <inheritdoc/>
    protected override string BrowseFilter
    {
      get { return string.Format(System.Globalization.CultureInfo.CurrentCulture, DefinitionsResources.BrowseFilterFormat, ImportExportResources.FileExtension); }
    }

    /// <inheritdoc/>
    protected override string FileExtension
    {
      get { return ImportExportResources.FileExtension; }
    }

    /// <inheritdoc/>
    protected override string FileHeader
    {
      get { return ImportExportResources.FileHeader; }
    }

    /// <inheritdoc/>
    protected override void OnReset()
    {
      m_definitions.Clear();
    }

    /// <inheritdoc/>
    protected override bool OnDeserialize(System.IO.BinaryReader reader)
    {
      m_definitions.Deserialize(reader);
      // Returns false when reading left the staging set empty.
      return m_definitions.Any();
    }

    /// <inheritdoc/>
    protected override void OnParsedFile()
    {
      // Validation sets the HasConflicts flags first. The refreshes then re-apply the IsConflict
      // filters to the items created for the parsed file.
      ValidateAlarms();
      ValidateQualifiers();
      Alarms.ItemsView.Refresh();
      Qualifiers.ItemsView.Refresh();
    }

    /// <inheritdoc/>
    protected override void OnImport(SelectableViewModelBase definition)
    {
      // Anything that is not an ImportAlarmViewModel is cast to ImportQualifierViewModel, so any
      // other type throws InvalidCastException.
      if(definition is ImportAlarmViewModel alarmViewModel)
      {
        var clone = (Alarm)alarmViewModel.Alarm.Clone(m_importTarget);
        // The name comes from the view model, not the staged alarm, so a name edited to resolve a
        // conflict is the one used.
        clone.Name = alarmViewModel.Name;

        // A target alarm with the same name is removed before the clone is added. The import
        // therefore replaces it instead of creating a duplicate name.
        var possibleConflict = m_importTarget.Alarms.FirstOrDefault(a => a.Name == clone.Name);
        if(possibleConflict != null)
        {
          m_importTarget.RemoveAlarm(possibleConflict);
        }
        m_importTarget.AddAlarm(clone);
      }
      else
      {
        var qualifierViewModel = (ImportQualifierViewModel)definition;
        var clone = (Qualifier)qualifierViewModel.Qualifier.Clone(m_importTarget);
        // As for alarms, the qualifier takes the possibly edited view-model name and replaces a
        // same-named target qualifier.
        clone.Name = qualifierViewModel.Name;

        var possibleConflict = m_importTarget.Qualifiers.FirstOrDefault(q => q.Name == clone.Name);
        if(possibleConflict != null)
        {
          m_importTarget.RemoveQualifier(possibleConflict);
        }
        m_importTarget.AddQualifier(clone);
      }
    }

    void alarm_IsSelectedChanged(object sender, EventArgs e)
    {
      ValidateAlarms();
      // Selection changes can alter whether anything is selected, so AnySelected is raised in
      // addition to revalidating.
      OnPropertyChanged("AnySelected");
    }

    void alarm_NameChanged(object sender, EventArgs e)
    {
      ValidateAlarms();
    }

    void alarm_ActionChanged(object sender, EventArgs e)
    {
      ValidateAlarms();
    }

    /// <summary>
    /// Only items flagged IsConflict are validated, each against all staged alarms and the target's
    /// alarms. HasConflicts becomes true if any item is flagged, whether or not its conflict has
    /// been resolved.
    /// </summary>
    void ValidateAlarms()
    {
      var hasConflicts = false;
      foreach(var conflicted in Alarms.Items)
      {
        if(conflicted.IsConflict)
        {
          hasConflicts = true;
          conflicted.Validate(Alarms.Items, m_importTarget.Alarms);
        }
      }

      m_alarms.HasConflicts = hasConflicts;
      OnPropertyChanged("AllConflictsResolved");
    }

    void qualifier_IsSelectedChanged(object sender, EventArgs e)
    {
      ValidateQualifiers();
      OnPropertyChanged("AnySelected");
    }

    void qualifier_NameChanged(object sender, EventArgs e)
    {
      ValidateQualifiers();
    }

    void qualifier_ActionChanged(object sender, EventArgs e)
    {
      ValidateQualifiers();
    }

    /// <summary>
    /// Mirrors ValidateAlarms for qualifiers, updating m_qualifiers instead of m_alarms.
    /// </summary>
    void ValidateQualifiers()
    {
      var hasConflicts = false;
      foreach(var conflicted in Qualifiers.Items)
      {
        if(conflicted.IsConflict)
        {
          hasConflicts = true;
          conflicted.Validate(Qualifiers.Items, m_importTarget.Qualifiers);
        }
      }

      m_qualifiers.HasConflicts = hasConflicts;
      OnPropertyChanged("AllConflictsResolved");
    }
  }

  /// <summary>
  /// A wrapper for import <see cref="Alarm"/>s.
  /// </summary>
  public sealed class ImportAlarmViewModel :
    Toolbox.Controls.Definitions.ViewModels.ImportDefinitionViewModel
  {
    internal ImportAlarmViewModel(Alarm alarm)
      : base(alarm)
    {
      Alarm = alarm;
    }

    /// <summary>
    /// Gets the <see cref="Alarm"/> being imported.
    /// </summary>
    public Alarm Alarm { get; }

    /// <inheritdoc/>
    public override string Description
    {
      // Describes the alarm by the summary of its condition's comparison.
      get { return Alarm.Condition.Comparison.Summary; }
    }
  }
}
