/*
 * Declares two IUnknown-based COM interfaces for getting outings from a native factory, each with
 * its own GUID. ITbxNewOutingFactory offers GetOuting and GetSupportedFileTypes.
 * ITbxNewOutingFactory4 repeats those two in its first slots, then adds a fast-lap filter switch,
 * a fast-lap minimum time, GetOuting2 with one extra flag, and ConfigureFactories. Outing names go
 * in and outings come out as SAFEARRAYs.
 */
namespace DordaVio.Toolbox.Integration.Native {
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using DordaVio.DataAnalysis;
    
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    [GuidAttribute("6179BD6A-1E96-42fc-998E-D1D6C94DE84D")]
    [ComVisibleAttribute(true)]
    internal interface ITbxNewOutingFactory {
        
        /// <summary>
        /// The type GUID is passed as a BSTR string, not a Guid, so callers must format it as text.
        /// The names go in as a SAFEARRAY limited to the inbound direction, and the outings come
        /// back as a SAFEARRAY of ITbxOuting2 interface pointers.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetOuting([In()] [MarshalAs(UnmanagedType.VariantBool)] bool bCreateIfNotExist, [In()] [MarshalAs(UnmanagedType.BStr)] string strTypeGUID, [In()] [MarshalAs(UnmanagedType.SafeArray)] ref string[] aOutingNames, [MarshalAs(UnmanagedType.SafeArray)] out ITbxOuting2[] aOutings);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetSupportedFileTypes([MarshalAs(UnmanagedType.SafeArray)] out TbxFileType[] aFileType);
    }
    
    
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    [GuidAttribute("0DDD68F5-14F2-45FF-8062-00A1474111ED")]
    [ComVisibleAttribute(true)]
    internal interface ITbxNewOutingFactory4 {
        
        /// <summary>
        /// This interface does not inherit ITbxNewOutingFactory, so both methods are declared again
        /// with identical signatures. Their first two slots must stay in this order.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetOuting([In()] [MarshalAs(UnmanagedType.VariantBool)] bool bCreateIfNotExist, [In()] [MarshalAs(UnmanagedType.BStr)] string strTypeGUID, [In()] [MarshalAs(UnmanagedType.SafeArray)] ref string[] aOutingNames, [MarshalAs(UnmanagedType.SafeArray)] out ITbxOuting2[] aOutings);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetSupportedFileTypes([MarshalAs(UnmanagedType.SafeArray)] out TbxFileType[] aFileType);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_FastLapFilterEnabled([MarshalAs(UnmanagedType.VariantBool)] out bool bEnabled);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint set_FastLapFilterEnabled([In()] [MarshalAs(UnmanagedType.VariantBool)] bool bEnabled);
        
        /// <summary>
        /// The minimum time crosses as a signed 64-bit I8, the same type the media methods use for
        /// their times.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_FastLapMinimumTime([MarshalAs(UnmanagedType.I8)] out long fastTime);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint set_FastLapMinimumTime([In()] [MarshalAs(UnmanagedType.I8)] long fastTime);
        
        /// <summary>
        /// Matches GetOuting apart from bReplaceProperties, which sits second, between
        /// bCreateIfNotExist and the type GUID. Because the two flags are adjacent booleans,
        /// swapping them at a call site would still compile.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetOuting2([In()] [MarshalAs(UnmanagedType.VariantBool)] bool bCreateIfNotExist, [In()] [MarshalAs(UnmanagedType.VariantBool)] bool bReplaceProperties, [In()] [MarshalAs(UnmanagedType.BStr)] string strTypeGUID, [In()] [MarshalAs(UnmanagedType.SafeArray)] ref string[] aOutingNames, [MarshalAs(UnmanagedType.SafeArray)] out ITbxOuting2[] aOutings);
        
        /// <summary>
        /// The GUIDs are passed as strings in a SAFEARRAY by value, not by ref as in the GetOuting
        /// methods.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ConfigureFactories([In()] [MarshalAs(UnmanagedType.SafeArray)] string[] aGuids);
    }
}
