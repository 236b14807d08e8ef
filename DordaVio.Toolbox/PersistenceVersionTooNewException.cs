/*
 * An IOException that carries the PersistenceVersionTooNew resource message and a fixed HRESULT.
 */
using System.IO;
using DordaVio.Toolbox.Properties;

namespace DordaVio.Toolbox
{
    public class PersistenceVersionTooNewException : IOException
    {
        public PersistenceVersionTooNewException() : base(Resources.PersistenceVersionTooNew)
        {

            // The unchecked cast is needed because the constant is larger than int.MaxValue; it
            // keeps the bit pattern as a negative int.
            HResult = unchecked((int)0x80030105);
        }
    }
}
