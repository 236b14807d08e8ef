/*
 * Declares a COM interface that extends the circuit map reader with writing and creation. The
 * seven methods of ITbxCircuitMapData are declared again first, in their original order, so their
 * slots line up; then come setters for name, length, segments and splits, a second get_Points
 * returning TbxMapPoint records, a type getter, Create and PutSegmentTypeColour. All methods are
 * PreserveSig and return a uint HRESULT.
 */
namespace DordaVio.Toolbox.Integration.Native {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using DordaVio.DataAnalysis;
    
    
    [ComImport()]
    [Guid("F934E07B-D31E-4ddd-8FB6-0B783C994BA2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    internal interface ITbxCircuitMapData2 : ITbxCircuitMapData
    {
        #region Additions

            #region Get
            [PreserveSig]
            uint get_Name([MarshalAs(UnmanagedType.BStr)] out string strName);

            [PreserveSig]
            uint get_Length([MarshalAs(UnmanagedType.R4)] out float fLength);

            [PreserveSig]
            uint get_InitialAngle([MarshalAs(UnmanagedType.R4)] out float dAngle);

            [PreserveSig]
            uint get_Points([
                MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD)] out OldMapPoint[] aPoints);

            [PreserveSig]
            uint get_Segments(
                [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD, SafeArrayUserDefinedSubType = typeof(MapSegment))] 
                out MapSegment[] aSegments);

            [PreserveSig]
            uint get_Splits([MarshalAs(UnmanagedType.SafeArray)] out float[] aSplits);

            [PreserveSig]
            uint GetSegmentTypeColour([In]DordaVio.DataAnalysis.MapSegmentType type, out uint nColour);

            #endregion // Get

            #region ReadWrite

            [PreserveSig]
            uint put_Name([In, MarshalAs(UnmanagedType.BStr)] string strName);

            [PreserveSig]
            uint put_Length([In, MarshalAs(UnmanagedType.R4)] float fLength);

            /// <summary>
            /// A second get_Points with its own slot; C# picks between the two by the out
            /// variable's type, so an OldMapPoint[] reaches the earlier slot and a TbxMapPoint[]
            /// this one.
            /// </summary>
            [PreserveSig]
            uint get_Points([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD, SafeArrayUserDefinedSubType = typeof(TbxMapPoint))] out TbxMapPoint[] aPoints);
        
            /// <summary>
            /// Passed by reference with In and Out, so the array is marshalled to native code and
            /// whatever the native side leaves in it is marshalled back into nativeSegments.
            /// </summary>
            [PreserveSig]
            uint put_Segments([In, Out][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD, SafeArrayUserDefinedSubType = typeof(MapSegment))] ref MapSegment[] nativeSegments);

            [PreserveSig]
            uint put_Splits([In, MarshalAs(UnmanagedType.SafeArray)] float[] aSplits);

            [PreserveSig]
            uint get_Type([MarshalAs(UnmanagedType.BStr)] out string strType);
            #endregion // ReadWrite

            #region Methods

            /// <summary>
            /// Takes an ITbxDataSelection interface pointer and hwndParent passed as a 32-bit
            /// signed integer.
            /// </summary>
            [PreserveSig]
            uint Create([In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection dataSelection, [In, MarshalAs(UnmanagedType.I4)] Int32 hwndParent);

            [PreserveSig]
            uint PutSegmentTypeColour([In]DordaVio.DataAnalysis.MapSegmentType eType, [In]uint colSegment);

            #endregion // Methods

        #endregion // Additions

    }
}
