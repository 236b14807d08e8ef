/*
 * Declares the managed view of a native COM interface for reading and writing a circuit map: its
 * name, length, initial angle, points, segments, splits, per-segment-type colours and typical
 * duration. It also has a Create call that takes a data selection and a parent window. Every
 * method hands back its HRESULT as a uint instead of throwing, so callers must test the returned
 * code themselves. The runtime binds calls by declaration order, so this list of methods is the
 * vtable layout and must match the native one slot for slot.
 */
using DordaVio.DataAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// The GUID is what QueryInterface is asked for when an object is cast to this type, and being
    /// IUnknown-based means calls go straight through the vtable with no IDispatch lookup. The base
    /// interfaces give this type no slots of their own, since a ComImport interface does not
    /// inherit its bases' vtable entries. They only allow casting, which is why the base members
    /// are declared again here.
    /// </summary>
    [ComImport, Guid("85EE3139-3CFC-4125-BECA-391E8A18286D"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    internal interface ITbxCircuitMapData3 : ITbxCircuitMapData2, ITbxCircuitMapData
    {
        /// <summary>
        /// Because of PreserveSig, a failure comes back as a uint with its top bit set rather than
        /// as an exception; for example, E_FAIL reads as 2147500037.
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
        /// This is the first of two get_Points slots. It fills OldMapPoint records, the later one
        /// fills TbxMapPoint records, and C# tells the two apart only by parameter type while COM
        /// uses their slot positions.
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

        /// <summary>
        /// The SafeArray here is a plain array of float with no record subtype, so no user-defined
        /// type has to be matched.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Splits(
            [MarshalAs(UnmanagedType.SafeArray)] out float[] aSplits
            );

        /// <summary>
        /// Each MapSegmentType has one uint colour, and PutSegmentTypeColour further down writes
        /// the same value in the same form.
        /// </summary>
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
        /// Marking the ref array In and Out sends the caller's array to native code and marshals
        /// back whatever SafeArray is returned in its place. The caller's variable may therefore
        /// hold a different array after the call.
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
        /// The parent window is passed as a 32-bit integer, so a window handle has to be converted
        /// to int before this call.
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

        /// <summary>
        /// Both get and put use a signed 64-bit integer, so a value read here can be written back
        /// unchanged through put_TypicalDuration.
        /// </summary>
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

    }
}
