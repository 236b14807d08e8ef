/*
 * Declares two COM interfaces. The first reads a single constant's name, state, comment and
 * numeric value. The second is a factory that looks up, adds and removes constants by name and
 * exposes name lists, a data selection, the ADM link and icons by name. Lookups flow from the
 * factory's GetConstant to ITbxConstant objects, and every call returns an HRESULT as uint instead
 * of throwing.
 */
using System;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
    [ComVisible(true)]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("7B0100AC-A0FF-4c0b-A823-1466C03B5E37")]
    internal interface ITbxConstant : ITbxData
    {
        [PreserveSig]
        uint get_Name([MarshalAs(UnmanagedType.BStr)] out string strName);
        [PreserveSig]
        uint get_DataState(out DataState state);
        [PreserveSig]
        uint get_Comment([MarshalAs(UnmanagedType.BStr)] out string strComment);
        /// <summary>
        /// R8 marshals the value as an 8-byte IEEE double, the same layout as the managed double.
        /// </summary>
        [PreserveSig]
        uint get_Data([MarshalAs(UnmanagedType.R8)] out double dValue);
    }

    // Constant factory (gets/creates constants).
    [ComVisible(true)]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("3A1B74BF-B162-49F6-8EDF-B2868ED8ACDE")]
    internal interface ITbxConstantFactory : ITbxDataFactory
    {
        [PreserveSig]
        uint get_Names([MarshalAs(UnmanagedType.Interface)] out ITbxDataNames names);
        [PreserveSig]
        uint get_DataSelection([MarshalAs(UnmanagedType.Interface)] out ITbxDataSelection ds);
        [PreserveSig]
        uint put_DataSelection([MarshalAs(UnmanagedType.Interface), In] ITbxDataSelection ds);
        [PreserveSig]
        uint get_ADM([MarshalAs(UnmanagedType.Interface)] out ITbxADM adm);
        [PreserveSig]
        uint put_ADM([MarshalAs(UnmanagedType.Interface), In] ITbxADM adm);
        [PreserveSig]
        uint GetIcon([MarshalAs(UnmanagedType.BStr), In] string strQuantifiedName, [MarshalAs(UnmanagedType.Interface)] out IPicture icon);
        /// <summary>
        /// Use the constant only after the returned HRESULT signals success, meaning the high bit
        /// is clear, as with 0.
        /// </summary>
        [PreserveSig]
        uint GetConstant([MarshalAs(UnmanagedType.BStr), In] string strName, [MarshalAs(UnmanagedType.Interface)] out ITbxConstant constant);
        /// <summary>
        /// Adding returns no object; fetch the new constant afterwards with GetConstant under the
        /// same name.
        /// </summary>
        [PreserveSig]
        uint AddConstant([MarshalAs(UnmanagedType.BStr), In] string strName, ConstantType type);
        [PreserveSig]
        uint RemoveConstant([MarshalAs(UnmanagedType.BStr), In] string strName);
    }
}
