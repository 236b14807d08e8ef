/*
 * Extends the circuit-map COM interface of ITbxCircuitMapData3 with one more call, Terminate,
 * which takes no arguments and returns only an HRESULT. The first seventeen methods repeat
 * ITbxCircuitMapData3 in exactly the same order, because a ComImport interface gets no vtable
 * slots from its bases and the order of declaration is the slot order. Terminate is therefore the
 * eighteenth slot, directly after put_TypicalDuration. As in the earlier version, every call keeps
 * its HRESULT as a uint, and the caller must check it.
 */
using DordaVio.DataAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// This version has its own GUID, so an object that offers only ITbxCircuitMapData3 fails the
    /// QueryInterface for it, and a cast to this type then throws InvalidCastException.
    /// </summary>
    [ComImport, Guid("D58E7FBE-DA8E-48CA-A087-D2D11364B282"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    internal interface ITbxCircuitMapData4 : ITbxCircuitMapData3, ITbxCircuitMapData2, ITbxCircuitMapData
    {
        /// <summary>
        /// Keeping the same order as ITbxCircuitMapData3 puts each shared method in the same slot
        /// in both views. Adding, removing or reordering any line here moves every later call,
        /// Terminate included, to a different slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Name(
            [MarshalAs(UnmanagedType.BStr)] out string strName
            );

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Length(
            [MarshalAs(UnmanagedType.R4)] out float fLength
            );

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_InitialAngle(
            [MarshalAs(UnmanagedType.R4)] out float dAngle
            );

        /// <summary>
        /// This get_Points takes the fourth slot and returns OldMapPoint records, while the
        /// overload further down takes the tenth and returns TbxMapPoint records.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Points(
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD)] out OldMapPoint[] aPoints
            );

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Segments(
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD, SafeArrayUserDefinedSubType = typeof(MapSegment))] out MapSegment[] aSegments
            );

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Splits(
            [MarshalAs(UnmanagedType.SafeArray)] out float[] aSplits
            );

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetSegmentTypeColour(
            [In] MapSegmentType type,
            [Out] out uint nColour
            );

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Name(
            [In][MarshalAs(UnmanagedType.BStr)] string strName
            );

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Length(
            [In][MarshalAs(UnmanagedType.R4)] float fLength
            );

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Points(
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD, SafeArrayUserDefinedSubType = typeof(TbxMapPoint))] out TbxMapPoint[] aPoints
            );


        /// <summary>
        /// The ref array is marshalled in both directions, so the array the caller passed can be
        /// replaced by the one native code returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Segments(
            [In, Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD, SafeArrayUserDefinedSubType = typeof(MapSegment))] ref MapSegment[] nativeSegments
            );

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Splits(
            [In, MarshalAs(UnmanagedType.SafeArray)] float[] aSplits
            );

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Type(
            [MarshalAs(UnmanagedType.BStr)] out string strType
            );
        /// <summary>
        /// hwndParent is declared as a 32-bit integer, so a window handle must be converted to int
        /// before it is passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Create(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection dataSelection,
            [In, MarshalAs(UnmanagedType.I4)] int hwndParent
            );
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint PutSegmentTypeColour(
            [In] MapSegmentType eType,
            [In] uint colSegment
            );

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_TypicalDuration(
            [MarshalAs(UnmanagedType.I8)] out long duration
            );

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_TypicalDuration(
            [In, MarshalAs(UnmanagedType.I8)] long duration
            );

        /// <summary>
        /// Terminate has no out values, so the returned code is its only result.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Terminate();
    }
}
