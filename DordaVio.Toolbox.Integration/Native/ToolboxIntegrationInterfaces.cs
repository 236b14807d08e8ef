/*
 * Declares two COM interfaces through which managed code calls a native task object. Each method
 * returns the native status code as a uint and passes its results back through out parameters.
 * Both interfaces are IUnknown-based imports, so the runtime builds each vtable only from the
 * members written inside that interface, in the order written. That is why each interface restates
 * its inherited methods with new. ITbxTask4 repeats ITbxTask3's 22 methods in the same order and
 * then adds three, so slots 3 through 24 agree between the two views. Casting a runtime callable
 * wrapper to either interface issues QueryInterface for that interface's GUID and throws
 * InvalidCastException if the native object does not support it.
 */
namespace DordaVio.Toolbox.Integration.Native {

    #region ITbxTask3 interface

    /// <summary>
    /// Extends the functionality of the ITbxTask2 with support for the DataSelectionsSortOrder
    /// property.
    /// </summary>
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("78E05D7C-FFB1-44b0-BA67-8B00D363E80F")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    internal interface ITbxTask3 : ITbxTask2 {

        /// <summary>
        /// This is vtable slot 3, the first slot after IUnknown's QueryInterface, AddRef and
        /// Release. Moving, deleting or inserting any declaration in this interface shifts every
        /// later slot, and calls then land on the wrong native method with no compile-time error.
        /// PreserveSig hands the native return value back as the result instead of turning a
        /// failure into an exception.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_ActiveDataSelection(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out ITbxDataSelection activeDS);

        /// <summary>
        /// Slot 4. The index goes in as a signed 32-bit value, and nothing in this declaration
        /// checks its range. Any rejection of a negative or too-large index can surface only
        /// through the returned code, which the caller must read because PreserveSig suppresses
        /// exceptions.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint put_ActiveDataSelectionIndex(
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)] int nActiveDS);

        /// <summary>
        /// Slot 5. The returned interface pointer is wrapped in a runtime callable wrapper. The
        /// managed side holds a COM reference through that wrapper until it is collected or
        /// released with Marshal.ReleaseComObject.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_ADM(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out ITbxADM adm);

        /// <summary>
        /// Slot 6. The marshaler copies the BSTR into a managed string and frees the native BSTR,
        /// so the caller has nothing to release. A null BSTR comes back as a null string, not an
        /// empty one.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_Name(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string strName);

        /// <summary>
        /// Slot 7. The value is read as an unsigned 32-bit integer with no conversion; for example,
        /// 0x00FF0000 arrives as 16711680. How its bits are grouped is not described here.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_Colour(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] out uint nColour);

        /// <summary>
        /// Slot 8. VariantBool marshals a 16-bit VARIANT_BOOL, in which the native side writes -1
        /// for true and 0 for false. The marshaler maps any non-zero value to true. Default bool
        /// marshaling uses a 4-byte Win32 BOOL, which is why the attribute is needed to read the
        /// correct width.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_AutoMoveEnabled(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VariantBool)] out bool bAutoMoveEnabled);

        /// <summary>
        /// Slot 9 is the setter paired with slot 8. The managed bool is sent as a 16-bit
        /// VARIANT_BOOL, -1 for true and 0 for false.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint put_AutoMoveEnabled(
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VariantBool)] bool bAutoMoveEnabled);

        /// <summary>
        /// Slot 10. Unlike its neighbours, this enum out parameter has no MarshalAs, so it is
        /// marshaled as the enum's underlying integer type. Changing that underlying type in the
        /// enum declaration changes how many bytes are read from native memory.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_AutoupdateAction(
            [System.Runtime.InteropServices.Out()] out TAutoupdateAction autoupdateAction);

        /// <summary>
        /// Slot 11. This uses the same 16-bit VARIANT_BOOL out conversion as slot 8, where any
        /// non-zero value becomes true.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_AutoupdateEnabled(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VariantBool)] out bool bAutoupdateEnabled);

        /// <summary>
        /// Slot 12. As in slot 6, the BSTR is copied into a managed string and freed, and a null
        /// BSTR yields null.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_AutoupdateSource(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string strSource);

        /// <summary>
        /// Slot 13. This returns a data selection interface, as slot 3 does. The runtime keeps one
        /// runtime callable wrapper per native IUnknown identity, so if both slots return the same
        /// native object, the two managed references compare equal with ==.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_AutoupdateTarget(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out ITbxDataSelection targetDS);

        /// <summary>
        /// Slot 14. The value is marshaled as a signed 64-bit integer. Narrowing it to int with an
        /// unchecked cast drops the top 32 bits, so 4294967296 becomes 0 and 4294967297 becomes 1.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_Cursor(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I8)] out long nCursor);

        /// <summary>
        /// Slot 15 is the setter for slot 14. The full 64-bit value is passed by value, negative
        /// numbers included, and this declaration places no bound on it.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint put_Cursor(
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I8)] long nCursor);

        /// <summary>
        /// Slot 16. Same BSTR handling as slot 6: the string is copied, the native BSTR is freed,
        /// and null maps to null.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_Description(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string strDescription);

        /// <summary>
        /// Slot 17. This yields the collection interface as a single wrapped pointer. In contrast,
        /// slot 19's last parameter returns the individual selections as a SAFEARRAY of interface
        /// pointers.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_DataSelections(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out ITbxDataSelections dataSelections);

        /// <summary>
        /// Slot 18. The value is read as a signed 32-bit integer.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_Datum(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)] out int nDatum);

        /// <summary>
        /// Slot 19 has the longest signature. All twelve parameters must match the native method in
        /// order and marshaled width, because arguments are bound by position, not by name. Both
        /// enums are forced to 4-byte I4 here, unlike the unattributed enum in slot 10. The int
        /// array is passed by reference as a SAFEARRAY of 32-bit integers. The last parameter comes
        /// back as a SAFEARRAY of interface pointers, and each element gets its own runtime
        /// callable wrapper.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint Configure(
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]                                 TConfigureFlags nFlags,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray)]                        ref int[] anRemove,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]                                 int nNew,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]                                 int nDatum,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]                               string strName,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]                               string strDescription,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]                                 uint nColour,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]                               string strAutoupdateSource,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]                                 int nAutoupdateTargetIndex,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VariantBool)]                        bool bAutoupdateEnabled,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]                                 TAutoupdateAction nAutoupdateAction,
            [System.Runtime.InteropServices.Out] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray)] out ITbxDataSelection[] dataSelections);

        /// <summary>
        /// Slot 20. The result is a VARIANT_BOOL read as in slot 8, so -1 becomes true and 0
        /// becomes false.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint QueryAddDataSelections(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VariantBool)] out bool bCanAdd);

        /// <summary>
        /// Slot 21. The value is read as a signed 32-bit integer, and nothing here rules out
        /// negative values.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint QueryMaxDataSelections(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)] out int nMax);

        /// <summary>
        /// Slot 22. The enum out value is forced to I4, so exactly 4 bytes are read whatever the
        /// enum's declared underlying type is.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_DefaultTimeRegion(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)] out TDefaultTimeRegion defaultRegion);

        /// <summary>
        /// Slot 23 is the setter for slot 22 and sends the enum as a 4-byte signed integer. It is
        /// the last method restated from ITbxTask2, so the first method new to ITbxTask3 follows at
        /// slot 24.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint put_DefaultTimeRegion(
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)] TDefaultTimeRegion defaultRegion);

        /// <summary>
        /// This method retrieves the sort order of the data selections available to this task.
        /// </summary>
        /// <param name="aSortOrder">The data selection indices used to sort this task's data selections.</param>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        uint get_DataSelectionsSortOrder(
            [System.Runtime.InteropServices.Out] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray)] out int[] aSortOrder);
    }

    #endregion

    #region ITbxTask4 interface

    /// <summary>
    /// Extends the functionality of the ITbxTask3 with support for the PlaybackController and
    /// RegionFinder properties.
    /// </summary>
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.GuidAttribute("F954E340-36F2-4a9a-B489-54E09F990002")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    internal interface ITbxTask4 : ITbxTask3 {

        /// <summary>
        /// From here through slot 24, the list restates ITbxTask3 in the same order. Without it,
        /// this IUnknown-based import would start its own vtable at slot 3 with whichever method it
        /// declared first. The parameter name differs from ITbxTask3's, but binding is by position,
        /// so names can change freely while types and order cannot.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_ActiveDataSelection(
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.Interface)] out ITbxDataSelection ppActiveDS);

        /// <summary>
        /// Slot 4, the same 32-bit index setter as in ITbxTask3. Under PreserveSig, a failure code
        /// with the top bit set, such as 0x80004005, arrives as a uint above int.MaxValue. Code
        /// that tests for a negative status must therefore cast to int first.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint put_ActiveDataSelectionIndex(
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.I4)] int nActiveDS);

        /// <summary>
        /// Slot 5. The returned pointer is wrapped in a runtime callable wrapper. Calling
        /// Marshal.ReleaseComObject on it ends the managed reference early, after which any further
        /// use of that wrapper throws.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_ADM(
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.Interface)] out ITbxADM adm
        );

        /// <summary>
        /// Slot 6. The BSTR is copied into a managed string and freed by the marshaler, and null
        /// maps to null.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_Name(
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] out string strName);

        /// <summary>
        /// Slot 7. An unsigned 32-bit out value, with the same width as in ITbxTask3 so both views
        /// read the same four bytes.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_Colour(
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.U4)] out uint nColour);

        /// <summary>
        /// Slot 8. A 16-bit VARIANT_BOOL out value; any non-zero value becomes true.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_AutoMoveEnabled(
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.VariantBool)] out bool bAutoMoveEnabled);

        /// <summary>
        /// Slot 9. The bool is sent as a 16-bit VARIANT_BOOL, -1 for true and 0 for false.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint put_AutoMoveEnabled(
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.VariantBool)] bool bAutoMoveEnabled);

        /// <summary>
        /// Slot 10. Like ITbxTask3, this leaves the enum without MarshalAs, so both interfaces read
        /// the same width for this slot.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_AutoupdateAction(
            [System.Runtime.InteropServices.Out()] out TAutoupdateAction autoupdateAction);

        /// <summary>
        /// Slot 11. A VARIANT_BOOL out value, converted as in slot 8.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_AutoupdateEnabled(
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.VariantBool)] out bool bAutoupdateEnabled);

        /// <summary>
        /// Slot 12. The BSTR is copied out and freed, and a null BSTR gives a null string.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_AutoupdateSource(
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] out string strSource);

        /// <summary>
        /// Slot 13. A data selection interface pointer, wrapped in a runtime callable wrapper like
        /// slot 3.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_AutoupdateTarget(
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.Interface)] out ITbxDataSelection targetDS);

        /// <summary>
        /// Slot 14. A signed 64-bit out value, so the full range of long arrives without
        /// truncation.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_Cursor(
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.I8)] out long nCursor);

        /// <summary>
        /// Slot 15. The 64-bit setter paired with slot 14, passed by value.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint put_Cursor(
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.I8)] long nCursor);

        /// <summary>
        /// Slot 16. The BSTR is copied into a managed string, and the native copy is freed by the
        /// marshaler.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_Description(
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] out string strDescription);

        /// <summary>
        /// Slot 17. Returns the collection interface rather than an array of selections.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_DataSelections(
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.Interface)] out ITbxDataSelections dataSelections);

        /// <summary>
        /// Slot 18. A signed 32-bit out value.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_Datum(
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.I4)] out int nDatum);

        /// <summary>
        /// Slot 19. Every MarshalAs on these twelve parameters must stay identical to ITbxTask3's
        /// version. Otherwise the two interfaces would describe the same native slot differently,
        /// and calls through one of them would pass arguments of the wrong width.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint Configure(
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.I4)]                                 TConfigureFlags nFlags,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.SafeArray)]                        ref int[] anRemove,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.I4)]                                 int nNew,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.I4)]                                 int nDatum,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)]                               string strName,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)]                               string strDescription,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.U4)]                                 uint nColour,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)]                               string strAutoupdateSource,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.I4)]                                 int nAutoupdateTargetIndex,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.VariantBool)]                        bool bAutoupdateEnabled,
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.I4)]                                 TAutoupdateAction nAutoupdateAction,
            [System.Runtime.InteropServices.Out] [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.SafeArray)] out ITbxDataSelection[] dataSelections);

        /// <summary>
        /// Slot 20. A VARIANT_BOOL out value, as in slot 8.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint QueryAddDataSelections(
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.VariantBool)] out bool bCanAdd);

        /// <summary>
        /// Slot 21. A signed 32-bit out value.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint QueryMaxDataSelections(
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.I4)] out int nMax);

        /// <summary>
        /// Slot 22. The enum out value is forced to 4 bytes, matching ITbxTask3.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_DefaultTimeRegion(
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.I4)] out TDefaultTimeRegion defaultRegion);

        /// <summary>
        /// Slot 23. The enum is sent as a 4-byte signed integer, matching ITbxTask3's setter.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint put_DefaultTimeRegion(
            [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.I4)] TDefaultTimeRegion defaultRegion);

        /// <summary>
        /// Slot 24 restates the method ITbxTask3 added. The marshaler copies the SAFEARRAY of
        /// 32-bit integers into a new managed int array and frees the native array. This is the
        /// last restated slot, so the three methods added by this interface take slots 25, 26 and
        /// 27 in declaration order.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        new uint get_DataSelectionsSortOrder(
            [System.Runtime.InteropServices.Out] [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.SafeArray)] out int[] aSortOrder);

        /// <summary>
        /// This method retrieves a reference to the playback controller for this task's data.  If
        /// the task is unable to play back its data, or there is no source of data for playback,
        /// then the returned interface is null.  In the case where no interface is returned, the
        /// return value will also indicate failure.
        /// </summary>
        /// <param name="pPlaybackController">A reference to the playback controller (or null on
        /// failure).</param>
        /// <returns>Zero on success, or a non-zero error code.</returns>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        uint get_PlaybackController(
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.InteropServices.Out] out ITbxPlaybackController pPlaybackController);

        /// <summary>
        /// This method retrieves the identifier of the region finder currently associated with this
        /// task.  The default region finder for a task is GUID_TBX_DEF_RFINDR.  Note that if a task
        /// does not implement support for region finder selection, then the identified of the
        /// task's fixed region finder is always returned.
        /// </summary>
        /// <param name="idRegionFinder">The unique identifier of the region finder currently
        /// associated with this task.</param>
        /// <returns>Zero on success, or a non-zero error code.</returns>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        uint get_RegionFinder(
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.Struct)]
            [System.Runtime.InteropServices.Out] out System.Guid idRegionFinder);

        /// <summary>
        /// This method assigns the region finder to be used by this task.  To assign the default
        /// region finder to a task, use GUID_TBX_DEF_RFINDR.  If a task does not implement support
        /// for region finder selection, then calling this method does nothing.
        /// </summary>
        /// <param name="idRegionFinder">The unique identifier of the region finder to use.</param>
        /// <returns>Zero on success, or a non-zero error code.</returns>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        uint put_RegionFinder(
            [System.Runtime.InteropServices.In]
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.Struct)] System.Guid idRegionFinder);
    }

    #endregion
}
