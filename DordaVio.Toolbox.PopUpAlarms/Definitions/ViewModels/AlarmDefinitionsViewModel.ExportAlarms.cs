namespace DordaVio.Toolbox.PopUpAlarms.Definitions.ViewModels
{
  using System.Linq;
  using Toolbox.Controls.Utility;

  /// <summary>
  /// A view model class used to export <see cref="Alarm"/> objects.
  /// </summary>
  public sealed class ExportAlarmsViewModel :
    Toolbox.Controls.Definitions.ViewModels.ExportViewModel
  {
    #region Fields

    readonly AlarmDefinitions m_definitions;

    #endregion

    /// <summary>
    /// Initializes an instance of the <see cref="ExportAlarmsViewModel"/>.
    /// </summary>
    /// <param name="definitions">The <see cref="AlarmDefinitions"/> to filter.</param>
    internal ExportAlarmsViewModel(AlarmDefinitions definitions)
      : base(definitions)
    {
      m_definitions = definitions;
      Alarms = new CollectionViewModel<Alarm, ExportAlarmViewModel>(m_definitions.Alarms,
        member => new ExportAlarmViewModel(member), vm => vm.Alarm);
      AddCollection(DefinitionsResources.AlarmsSection, new Toolbox.Controls.Definitions.ViewModels.ImportExportCollection(Alarms.Items));

      Qualifiers = new CollectionViewModel<Qualifier, ExportQualifierViewModel>(m_definitions.Qualifiers,
        member => new ExportQualifierViewModel(member), vm => vm.Qualifier);
      AddCollection(DefinitionsResources.QualifiersSection, new Toolbox.Controls.Definitions.ViewModels.ImportExportCollection(Qualifiers.Items));
    }

    /// <summary>
    /// Gets the <see cref="CollectionViewModel{Alarm, ExportAlarmViewModel}"/> containing the available alarms.
    /// </summary>
    public CollectionViewModel<Alarm, ExportAlarmViewModel> Alarms { get; private set; }

    /// <summary>
    /// Gets the <see cref="CollectionViewModel{Qualifier, ExportQualifierViewModel}"/> containing the available qualifiers.
    /// </summary>
    public CollectionViewModel<Qualifier, ExportQualifierViewModel> Qualifiers { get; private set; }

    /// <inheritdoc/>
    protected override string BrowseFilter
    {
      get { return "Pi Pop-Up Alarm Definitions (*.pua)|*.pua"; }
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
    protected override Toolbox.Controls.Definitions.Definitions CloneSelectedDefinitions()
    {
      var clone = new AlarmDefinitions();
      // Only selected alarms are exported; if nothing is selected the returned definitions are
      // empty.
      foreach(var alarm in Alarms.Items.Where(a => a.IsSelected))
      {
        // Cloned into the new definitions so the exported copy is owned by it, not the live ones.
        var alarmClone = (Alarm)alarm.Alarm.Clone(clone);
        clone.Alarms.Add(alarmClone);
      }

      foreach(var qualifier in Qualifiers.Items.Where(q => q.IsSelected))
      {
        // Qualifiers are cloned into the same definitions as the alarms.
        var qualifierClone = (Qualifier)qualifier.Qualifier.Clone(clone);
        clone.Qualifiers.Add(qualifierClone);
      }
      return clone;
    }
  }

  /// <summary>
  /// A wrapper for export <see cref="Alarm"/>s.
  /// </summary>
  public class ExportAlarmViewModel :
    Toolbox.Controls.Definitions.ViewModels.ImportExportDefinitionViewModel
  {
    internal ExportAlarmViewModel(Alarm alarm)
      : base(alarm)
    {
      Alarm = alarm;
    }

    /// <summary>
    /// Gets the <see cref="Alarm"/> being exported.
    /// </summary>
    public Alarm Alarm { get; }

    /// <inheritdoc/>
    public override string Description
    {
      get { return Alarm.Condition.Comparison.Summary; }
    }
  }

  /// <summary>
  /// A wrapper for export <see cref="Qualifier"/>s.
  /// </summary>
  public class ExportQualifierViewModel :
    Toolbox.Controls.Definitions.ViewModels.ImportExportDefinitionViewModel
  {
    internal ExportQualifierViewModel(Qualifier qualifier)
      : base(qualifier)
    {
      Qualifier = qualifier;
    }

    /// <summary>
    /// Gets the <see cref="Qualifier"/> being exported.
    /// </summary>
    public Qualifier Qualifier { get; }
  }
}
