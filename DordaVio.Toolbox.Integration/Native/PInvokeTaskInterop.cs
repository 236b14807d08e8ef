/*
 * Declares managed views of two native COM interfaces for a task object, so managed code can call
 * them through a runtime-callable wrapper. Both are IUnknown-based, so the runtime calls methods
 * by vtable slot in declaration order, not by name. Every method returns the raw HRESULT as a
 * uint, with results coming back through out parameters. The second interface repeats the first
 * interface's members in the same order and then adds a getter/setter pair for a default time
 * region. Keeping the two declarations in the same order is what keeps the slot numbers right.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

namespace DordaVio.Toolbox.Integration.Native
{
    #region Interop Interfaces

    /// <summary>
    /// Because this is ComImport and InterfaceIsIUnknown, the order of the members below is the
    /// vtable layout: reordering, inserting or removing a method shifts every later slot and calls
    /// the wrong native function. The GUID is the interface ID used when an object is cast to this
    /// type, so it must match the native definition.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("1A3291F8-A86A-42f6-9E47-B66C4A7D4512")]
    [ComVisible(true)]
    internal interface ITbxTask
    {
        /// <summary>
        /// PreserveSig stops the marshaler from turning a failed HRESULT into an exception, so
        /// callers must check the returned value themselves. Zero means S_OK, and any value with
        /// the high bit set is a failure, in which case the out value should not be used.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ActiveDataSelection([MarshalAs(UnmanagedType.Interface)] out ITbxDataSelection activeDS);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_ActiveDataSelectionIndex([In, MarshalAs(UnmanagedType.I4)] int nActiveDS);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ADM([MarshalAs(UnmanagedType.Interface)] out ITbxADM adm);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Name([MarshalAs(UnmanagedType.BStr)] out string strName);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Colour([MarshalAs(UnmanagedType.U4)] out uint nColour);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_AutoMoveEnabled([MarshalAs(UnmanagedType.VariantBool)] out Boolean bAutoMoveEnabled);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_AutoMoveEnabled([In, MarshalAs(UnmanagedType.VariantBool)] Boolean bAutoMoveEnabled);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_AutoupdateAction(out TAutoupdateAction autoupdateAction);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_AutoupdateEnabled([MarshalAs(UnmanagedType.VariantBool)] out Boolean bAutoupdateEnabled);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_AutoupdateSource([MarshalAs(UnmanagedType.BStr)] out string strSource);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_AutoupdateTarget([MarshalAs(UnmanagedType.Interface)] out ITbxDataSelection targetDS);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Cursor([MarshalAs(UnmanagedType.I8)] out long nCursor);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Cursor([In, MarshalAs(UnmanagedType.I8)] long nCursor);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Description([MarshalAs(UnmanagedType.BStr)] out string strDescription);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DataSelections([MarshalAs(UnmanagedType.Interface)] out ITbxDataSelections dataSelections);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Datum([MarshalAs(UnmanagedType.I4)] out int nDatum);
        /// <summary>
        /// Applies many task settings in one call. Enum arguments are sent as 32-bit integers, and
        /// the strings are sent as BSTRs. anRemove is passed as a SAFEARRAY by reference, but
        /// because of [In] it is marshaled only toward the callee, so changes the callee makes are
        /// not copied back. The resulting selections come back as a SAFEARRAY of interface
        /// pointers, which becomes a managed array.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Configure(
            [In, MarshalAs(UnmanagedType.I4)] TConfigureFlags nFlags, 
            [In, MarshalAs(UnmanagedType.SafeArray)] ref int[] anRemove,
            [In, MarshalAs(UnmanagedType.I4)] int nNew, 
            [In, MarshalAs(UnmanagedType.I4)] int nDatum,
            [In, MarshalAs(UnmanagedType.BStr)] string strName, 
            [In, MarshalAs(UnmanagedType.BStr)] string strDescription, 
            [In, MarshalAs(UnmanagedType.U4)] uint nColour, 
            [In, MarshalAs(UnmanagedType.BStr)] string strAutoupdateSource, 
            [In, MarshalAs(UnmanagedType.I4)] int nAutoupdateTargetIndex, 
            [In, MarshalAs(UnmanagedType.VariantBool)] Boolean bAutoupdateEnabled, 
            [In, MarshalAs(UnmanagedType.I4)] TAutoupdateAction nAutoupdateAction,
            [MarshalAs(UnmanagedType.SafeArray)] out ITbxDataSelection[] dataSelections
            );
        /// <summary>
        /// The answer is in bCanAdd; the return value only says whether the query itself succeeded.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint QueryAddDataSelections([MarshalAs(UnmanagedType.VariantBool)] out Boolean bCanAdd);
        /// <summary>
        /// The same split applies here: nMax carries the result, and the HRESULT reports only
        /// whether the call succeeded.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint QueryMaxDataSelections([MarshalAs(UnmanagedType.I4)] out int nMax);
    }

    /// <summary>
    /// Casting a wrapper to this type issues QueryInterface with this GUID, which throws
    /// InvalidCastException if the native object does not implement it. COM interop builds this
    /// interface's vtable only from the members declared here, not from inherited ones, so every
    /// ITbxTask method is redeclared first.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("A8ED2B90-61C0-4f10-AF26-8E4708E9E034")]
    [ComVisible(true)]
    internal interface ITbxTask2 : ITbxTask
    {
        /// <summary>
        /// These redeclarations must stay identical in order and signature to ITbxTask, so that the
        /// new members below land in the slots after the inherited ones.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_ActiveDataSelection([MarshalAs(UnmanagedType.Interface)] out ITbxDataSelection activeDS);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint put_ActiveDataSelectionIndex([In, MarshalAs(UnmanagedType.I4)] int nActiveDS);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_ADM([MarshalAs(UnmanagedType.Interface)] out ITbxADM adm);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_Name([MarshalAs(UnmanagedType.BStr)] out string strName);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_Colour([MarshalAs(UnmanagedType.U4)] out uint nColour);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_AutoMoveEnabled([MarshalAs(UnmanagedType.VariantBool)] out Boolean bAutoMoveEnabled);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint put_AutoMoveEnabled([In, MarshalAs(UnmanagedType.VariantBool)] Boolean bAutoMoveEnabled);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_AutoupdateAction(out TAutoupdateAction autoupdateAction);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_AutoupdateEnabled([MarshalAs(UnmanagedType.VariantBool)] out Boolean bAutoupdateEnabled);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_AutoupdateSource([MarshalAs(UnmanagedType.BStr)] out string strSource);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_AutoupdateTarget([MarshalAs(UnmanagedType.Interface)] out ITbxDataSelection targetDS);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_Cursor([MarshalAs(UnmanagedType.I8)] out long nCursor);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint put_Cursor([In, MarshalAs(UnmanagedType.I8)] long nCursor);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_Description([MarshalAs(UnmanagedType.BStr)] out string strDescription);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_DataSelections([MarshalAs(UnmanagedType.Interface)] out ITbxDataSelections dataSelections);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_Datum([MarshalAs(UnmanagedType.I4)] out int nDatum);
        /// <summary>
        /// The signature and marshaling must match the ITbxTask declaration exactly, including the
        /// [In] ref remove array and the out selections array.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint Configure(
     [In, MarshalAs(UnmanagedType.I4)] TConfigureFlags nFlags,
     [In, MarshalAs(UnmanagedType.SafeArray)] ref int[] anRemove,
     [In, MarshalAs(UnmanagedType.I4)] int nNew,
     [In, MarshalAs(UnmanagedType.I4)] int nDatum,
     [In, MarshalAs(UnmanagedType.BStr)] string strName,
     [In, MarshalAs(UnmanagedType.BStr)] string strDescription,
     [In, MarshalAs(UnmanagedType.U4)] uint nColour,
     [In, MarshalAs(UnmanagedType.BStr)] string strAutoupdateSource,
     [In, MarshalAs(UnmanagedType.I4)] int nAutoupdateTargetIndex,
     [In, MarshalAs(UnmanagedType.VariantBool)] Boolean bAutoupdateEnabled,
     [In, MarshalAs(UnmanagedType.I4)] TAutoupdateAction nAutoupdateAction,
     [MarshalAs(UnmanagedType.SafeArray)] out ITbxDataSelection[] dataSelections
            );
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint QueryAddDataSelections([MarshalAs(UnmanagedType.VariantBool)] out Boolean bCanAdd);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint QueryMaxDataSelections([MarshalAs(UnmanagedType.I4)] out int nMax);
        /// <summary>
        /// The first member beyond the inherited slots. Like the enum parameters in Configure, the
        /// enum is marshaled as a 32-bit integer.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DefaultTimeRegion([MarshalAs(UnmanagedType.I4)] out TDefaultTimeRegion defaultRegion);
        /// <summary>
        /// This setter pairs with the getter above and uses the same I4 enum marshaling, so both
        /// stay consistent with the native 32-bit value.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_DefaultTimeRegion([In, MarshalAs(UnmanagedType.I4)] TDefaultTimeRegion defaultRegion);
    }

    #endregion
}
