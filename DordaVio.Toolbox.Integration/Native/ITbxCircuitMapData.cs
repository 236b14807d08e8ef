/*
 * Declares an IUnknown-based COM interface for reading circuit map data: name, length, initial
 * angle, points, segments, split positions and the colour for a segment type. Every method is
 * PreserveSig and returns its HRESULT as a uint, delivering the value through an out parameter.
 */
namespace DordaVio.Toolbox.Integration.Native {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using DordaVio.DataAnalysis;
    
    
    [ComImport()]
    [Guid("25F1EB59-57DD-42cf-8762-BBEAE12048D1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    internal interface ITbxCircuitMapData
    {
        [PreserveSig]
        uint get_Name([MarshalAs(UnmanagedType.BStr)] out string strName);

        [PreserveSig]
        uint get_Length([MarshalAs(UnmanagedType.R4)] out float fLength);

        [PreserveSig]
        uint get_InitialAngle([MarshalAs(UnmanagedType.R4)] out float dAngle);

        /// <summary>
        /// Points and segments arrive as SAFEARRAYs of records, so OldMapPoint and MapSegment must
        /// match the native record layout field for field.
        /// </summary>
        [PreserveSig]
        uint get_Points([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_RECORD, SafeArrayUserDefinedSubType = typeof(OldMapPoint))] out OldMapPoint[] aPoints);

        [PreserveSig]
        uint get_Segments(
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD, SafeArrayUserDefinedSubType = typeof(MapSegment)),
            ] out MapSegment[] aSegments);

        [PreserveSig]
        uint get_Splits([MarshalAs(UnmanagedType.SafeArray)] out float[] aSplits);

        [PreserveSig]
        uint GetSegmentTypeColour([In]DordaVio.DataAnalysis.MapSegmentType type, out uint nColour);
    }
}
