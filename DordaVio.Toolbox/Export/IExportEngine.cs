namespace DordaVio.Toolbox.Export
{
    /// <summary>
    /// Marks a tool as an export engine; <see cref="ExportEngine"/> implements it.
    /// </summary>
    public interface IExportEngine
    {
    }
}
