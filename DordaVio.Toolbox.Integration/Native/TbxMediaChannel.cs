/*
 * Declares four IUnknown-based COM interfaces for media channels. ITbxMediaChannel extends
 * ITbxData with a name, a DataState and a clip manager tied to a window handle. ITbxMediaChannel2
 * and ITbxMediaChannelDiagnostic are separate interfaces with their own GUIDs rather than
 * extensions of ITbxMediaChannel; one provides an EVR clip manager and the other a diagnostic
 * message. ITbxMediaChannelFactory2 extends ITbxDataFactory to hand out channels by name and to
 * add, modify and remove media. Every method returns its HRESULT as a uint that callers must check
 * themselves.
 */
namespace DordaVio.Toolbox.Integration.Native {
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using DordaVio.DataAnalysis;
    
    
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    [GuidAttribute("2D7F17F6-6CDC-4B83-87EB-2155A4C86F68")]
    [ComVisibleAttribute(true)]
    internal interface ITbxMediaChannel : ITbxData {

        /// <summary>
        /// The name comes back as a BSTR, which is marshaled into a managed string through the out
        /// parameter.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Name([MarshalAs(UnmanagedType.BStr)] out string strName);

        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DataState(out DataState state);

        /// <summary>
        /// The window handle crosses as a 32-bit I4 and the distance flag as a VARIANT_BOOL. The
        /// ITbxClipManager2 comes back as an interface pointer.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetClipManager([In()] [MarshalAs(UnmanagedType.I4)] int hWnd, [In()] [MarshalAs(UnmanagedType.VariantBool)] bool bDistance, [MarshalAs(UnmanagedType.Interface)] out ITbxClipManager2 ppClipManager);
    }
    
    
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    [GuidAttribute("5F64F32B-E7B1-4FB6-8CB6-6DB781DDE7D5")]
    [ComVisibleAttribute(true)]
    internal interface ITbxMediaChannel2 {
        
        /// <summary>
        /// Unlike GetClipManager, this variant takes no window handle, only the distance flag, and
        /// it yields an ITbxClipManagerEvr.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetClipManagerEvr([In()] [MarshalAs(UnmanagedType.VariantBool)] bool bDistance, [MarshalAs(UnmanagedType.Interface)] out ITbxClipManagerEvr ppClipManager);
    }
    
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    [GuidAttribute("293075B1-D92D-4565-B018-2BE11A615FC5")]
    [ComVisibleAttribute(true)]
    internal interface ITbxMediaChannelDiagnostic {
        
        /// <summary>
        /// Takes the same distance flag as the clip manager methods and returns the message as a
        /// BSTR.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetDiagnosticMessage([In()] [MarshalAs(UnmanagedType.VariantBool)] bool bDistance, [MarshalAs(UnmanagedType.BStr)] out string pbstrMessage);
    }
    
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    [GuidAttribute("48A370EF-5A75-46e9-9F90-4C1BA68A58F8")]
    [ComVisibleAttribute(true)]
    internal interface ITbxMediaChannelFactory2 : ITbxDataFactory {
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Names([MarshalAs(UnmanagedType.Interface)] out ITbxDataNames names);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DataSelection([MarshalAs(UnmanagedType.Interface)] out ITbxDataSelection ds);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_DataSelection([In()] [MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ADM([MarshalAs(UnmanagedType.Interface)] out ITbxADM adm);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_ADM([In()] [MarshalAs(UnmanagedType.Interface)] ITbxADM adm);
        
        /// <summary>
        /// Looks up the icon by a quantified name string and returns it as an OLE IPicture
        /// interface pointer.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetIcon([In()] [MarshalAs(UnmanagedType.BStr)] string strQuantifiedName, [MarshalAs(UnmanagedType.Interface)] out IPicture icon);
        
        /// <summary>
        /// The channel is selected by name. The result is typed as ITbxMediaChannel, so callers
        /// need a cast to reach ITbxMediaChannel2 or the diagnostic interface.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetMediaChannel([In()] [MarshalAs(UnmanagedType.BStr)] string bstrChannelName, [MarshalAs(UnmanagedType.Interface)] out ITbxMediaChannel ppunkMediaChannel);
        
        /// <summary>
        /// Three strings come first, so swapping the name, video file name or source directory
        /// still compiles and is not caught here. The start and end times cross as signed 64-bit I8
        /// values, and bMoveFile crosses as a VARIANT_BOOL.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint AddNew([In()] [MarshalAs(UnmanagedType.BStr)] string bstrName, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrVideoFileName, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrSourceDirectory, [In()] [MarshalAs(UnmanagedType.I8)] long tStart, [In()] [MarshalAs(UnmanagedType.I8)] long tEnd, [In()] [MarshalAs(UnmanagedType.VariantBool)] bool bMoveFile);
        
        /// <summary>
        /// Takes the same I8 start and end pair as AddNew, keyed by a name string.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Modify([In()] [MarshalAs(UnmanagedType.BStr)] string bstrName, [In()] [MarshalAs(UnmanagedType.I8)] long tStart, [In()] [MarshalAs(UnmanagedType.I8)] long tEnd);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint RemoveMedia([In()] [MarshalAs(UnmanagedType.BStr)] string bstrName);
    }
}
