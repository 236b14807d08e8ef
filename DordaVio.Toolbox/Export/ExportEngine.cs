/*
 * Abstract export engine base: a Tool that also implements IExportEngine.
 */
using DordaVio.Toolbox.Tools;

namespace DordaVio.Toolbox.Export
{
    public abstract class ExportEngine : Tool, IExportEngine
    {
        protected ExportEngine()
        {
        }
    }
}
