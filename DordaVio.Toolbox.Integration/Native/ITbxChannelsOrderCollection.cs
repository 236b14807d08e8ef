/*
 * Declares a COM collection of ChannelOrderData entries that can be counted, read by position and
 * reordered by moving one entry from an old position to a new one.
 */
namespace DordaVio.Toolbox.Integration.Native {
    using System;
    using System.Runtime.InteropServices;
    
    
    [TypeLibType(((short)(4160)))]
    [Guid("DF403180-FEB1-44B8-92FE-C91EE81F54B6")]
    [ComImport()]
    internal interface ITbxChannelsOrderCollection
    {
     
        [DispId(1)]
        int Count
        {
            get;
        }

        [DispId(2)]
        ChannelOrderData this[int lPos]
        {
            get;
        }

        [DispId(3)]
        void Move([In] int lOldPos, [In] int lNextPos);
    }
}
