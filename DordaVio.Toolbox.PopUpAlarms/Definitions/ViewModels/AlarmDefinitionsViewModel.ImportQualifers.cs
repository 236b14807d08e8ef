namespace DordaVio.Toolbox.PopUpAlarms.Definitions.ViewModels
{
  /// <summary>
  /// A wrapper for import <see cref="Qualifier"/>s.
  /// </summary>
  public sealed class ImportQualifierViewModel :
    Toolbox.Controls.Definitions.ViewModels.ImportDefinitionViewModel
  {
    internal ImportQualifierViewModel(Qualifier qualifier)
      : base(qualifier)
    {
      // Kept so ImportAlarmsViewModel.OnImport can clone the underlying qualifier.
      Qualifier = qualifier;
    }

    /// <summary>
    /// Gets the <see cref="Qualifier"/> being imported.
    /// </summary>
    public Qualifier Qualifier { get; }
  }
}
