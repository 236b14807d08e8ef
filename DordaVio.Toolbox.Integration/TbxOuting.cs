/*
 * Concrete sealed outing over TbxOutingBase; it only adds a finalizer that calls Dispose(false),
 * for which the base skips its own cleanup.
 */
using System.Threading.Tasks;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    internal sealed class TbxOuting : TbxOutingBase
    {
        internal TbxOuting(DordaVio.DataAnalysis.Task task, ITbxOuting4 nativeOuting)
            : base(task, nativeOuting)
        {
        }

        ~TbxOuting()
        {
            this.Dispose(false); 
        }

    }
}
