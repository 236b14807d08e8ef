/*
 * Extends the managed ClipManager with the ITbxMediaChannel2 it was built for, so integration code
 * can reach that native channel through NativeMediaChannel.
 */
using System;

using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    internal class TbxClipManager : DordaVio.DataAnalysis.ClipManager
    {
        private ITbxMediaChannel2 m_nativeMediaChannel;

        /// <summary>
        /// Null is rejected, so NativeMediaChannel is non-null until the manager is disposed.
        /// </summary>
        public TbxClipManager(ITbxMediaChannel2 nativeMediaChannel)
        {
            if(nativeMediaChannel == null)
            {
                throw new ArgumentNullException("nativeMediaChannel");
            }

            m_nativeMediaChannel = nativeMediaChannel;
        }

        /// <summary>
        /// Explicit disposal only clears the reference before base disposal; no COM release happens
        /// here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                m_nativeMediaChannel = null;
            }

            base.Dispose(disposing);
        }
        
        internal ITbxMediaChannel2 NativeMediaChannel
        {
            get { return m_nativeMediaChannel; }
        }
    }
}
