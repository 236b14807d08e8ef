using System;
using System.Collections.Generic;
using System.Security;

namespace Qualefen.SoftwareLicensing
{
    public static class Native
    {
        /// <summary>
        /// Copies the native bytes into a managed MemoryStream, so the result stays valid after the
        /// native buffer is freed.
        /// </summary>
        private unsafe static System.IO.Stream BytesToStream(byte* pData, int nLength)
        {
            System.IO.UnmanagedMemoryStream stream = null;
            System.IO.Stream result;
            System.IO.UnmanagedMemoryStream source = new System.IO.UnmanagedMemoryStream(pData, nLength);
            bool succeeded = false;
            try
            {
                stream = source;
                result = new System.IO.MemoryStream();
                stream.CopyTo(result);
                succeeded = true;
            }
            finally 
            {
                if (!succeeded) 
                {
                    // On failure the source is disposed here and the exception keeps propagating;
                    // on success it is disposed after the finally block.
                    stream.Dispose();
                }
            }
            stream.Dispose();
            return result;
        }
    }
}
