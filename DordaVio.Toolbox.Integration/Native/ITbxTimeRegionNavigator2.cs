/*
 * Declares the COM vtable contracts through which managed code reads time regions from a native
 * component and steps a navigator through them. Every method keeps its HRESULT as a uint return
 * ([PreserveSig]) instead of throwing, so callers must check that value before trusting any out
 * parameter. Because the interfaces derive from IUnknown, the runtime maps methods to vtable slots
 * by declaration order, so members must not be reordered, inserted or removed. A separate
 * interface at the end carries a notification about a changed region finder.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace DordaVio.Toolbox.Integration.Native {
     /// <summary>
     /// The GUID must match the native interface ID exactly, because QueryInterface finds the
     /// interface by it.
     /// </summary>
     [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), 
     Guid("E0D0B49D-FDF3-41e0-B7AE-E79B66705A1A")]
    internal interface ITbxTimeRegions {
        /// <summary>
        /// The count comes back through the out parameter, since the return value carries only the
        /// HRESULT.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Count(
            [MarshalAs(UnmanagedType.I4)] out int nCount);
        /// <summary>
        /// Takes a start and an end index rather than one, so a single description string covers a
        /// span of regions; the marshaller turns the returned BSTR into a managed string.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Description( 
            [MarshalAs(UnmanagedType.I4),In] int nIndexStart,
            [MarshalAs(UnmanagedType.I4),In] int nIndexEnd,
            [MarshalAs(UnmanagedType.BStr)] out string strDescription);
        /// <summary>
        /// Start and End are 64-bit integers (I8), unlike the double-valued distance getters in
        /// ITbxTimeRegions2, so the two kinds of position are not interchangeable.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Start( 
            [In, MarshalAs(UnmanagedType.I4)] int nIndex,
            [MarshalAs(UnmanagedType.I8)] out long nStart);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_End( 
            [In, MarshalAs(UnmanagedType.I4)] int nIndex,
            [MarshalAs(UnmanagedType.I8)] out long nEnd);
        /// <summary>
        /// VariantBool marshals a 16-bit VARIANT_BOOL, where -1 is true and 0 false; default bool
        /// marshalling would read a different width.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Hidden( 
            [In, MarshalAs(UnmanagedType.I4)] int nIndex,
            [MarshalAs(UnmanagedType.VariantBool)] out bool bHidden);
    }    
    /// <summary>
    /// Extends ITbxTimeRegions but repeats its five members with new, in the same order, because
    /// COM interop does not place inherited members in a derived vtable; dropping them would shift
    /// every later slot so calls reach the wrong native method.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), 
     Guid("02C58A94-65F6-4DD9-A605-A1DFF9E2B8B0")]
    internal interface ITbxTimeRegions2 : ITbxTimeRegions {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_Count(
            [MarshalAs(UnmanagedType.I4)] out int nCount);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_Description( 
            [MarshalAs(UnmanagedType.I4),In] int nIndexStart,
            [MarshalAs(UnmanagedType.I4),In] int nIndexEnd,
            [MarshalAs(UnmanagedType.BStr)] out string strDescription);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_Start( 
            [In, MarshalAs(UnmanagedType.I4)] int nIndex,
            [MarshalAs(UnmanagedType.I8)] out long nStart);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_End( 
            [In, MarshalAs(UnmanagedType.I4)] int nIndex,
            [MarshalAs(UnmanagedType.I8)] out long nEnd);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_Hidden( 
            [In, MarshalAs(UnmanagedType.I4)] int nIndex,
            [MarshalAs(UnmanagedType.VariantBool)] out bool bHidden);
        /// <summary>
        /// Members from here on are the ones the base interface lacks, and they must stay after the
        /// repeated block.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Identifier(
            [In, MarshalAs(UnmanagedType.I4)] int nIndex,
            [MarshalAs(UnmanagedType.I4)] out int nIdentifier);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint  get_ExtendedPropertiesSet( 
            [In, MarshalAs(UnmanagedType.I4)] int nIndex,
            [MarshalAs(UnmanagedType.VariantBool)] out bool bSet);
        /// <summary>
        /// Distances are doubles (R8), looked up per region index like the integer Start and End.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_StartDistance(
            [In,MarshalAs(UnmanagedType.I4)] int nIndex,
            [MarshalAs(UnmanagedType.R8)]out double dStart);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_EndDistance(
            [In,MarshalAs(UnmanagedType.I4)] int nIndex,
            [MarshalAs(UnmanagedType.R8)]out double dEnd);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_AverageSpeed(
            [In,MarshalAs(UnmanagedType.I4)] int nIndex,
            [MarshalAs(UnmanagedType.R8)]out double dAverageSpeed);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_IsSlow(
            [In,MarshalAs(UnmanagedType.I4)]int nIndex,
            [MarshalAs(UnmanagedType.VariantBool)]out bool bIsSlow);
    }

    /// <summary>
    /// Declares every ITbxTimeRegionNavigator member again first, in the same order, because
    /// interop does not lay out inherited members; the last two are new.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), 
     Guid("A2DD1488-DAC8-4bae-AE82-D14D87CAABD7")]
    internal interface ITbxTimeRegionNavigator2 : ITbxTimeRegionNavigator {
        /// <summary>
        /// The finder travels as an interface pointer in both directions, as a get_/put_ pair in
        /// the COM property convention.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_TimeRegionFinder(
            [MarshalAs(UnmanagedType.Interface)] out ITbxTimeRegionFinder finder);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_TimeRegionFinder(
            [In,MarshalAs(UnmanagedType.Interface)]ITbxTimeRegionFinder finder);
        /// <summary>
        /// Each CanMove query takes the data selection to test and reports through an out
        /// VARIANT_BOOL, so a caller can check before calling the matching move method below.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_CanMovePrevious(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds,
            [MarshalAs(UnmanagedType.VariantBool)] out bool bCanMove);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_CanMoveNext(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds,
            [MarshalAs(UnmanagedType.VariantBool)] out bool bCanMove);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_CanMoveFirst(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds,
            [MarshalAs(UnmanagedType.VariantBool)] out bool bCanMove);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_CanMoveLast(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds,
            [MarshalAs(UnmanagedType.VariantBool)] out bool bCanMove);
        /// <summary>
        /// The move and initialise methods have no out value, so a caller learns of failure only
        /// from the returned HRESULT.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint First(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Last(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Next(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Previous(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint InitialiseToDefault(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint InitialiseToLastCompleted(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint InitialiseToEntireOuting(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds);
    }
    /// <summary>
    /// Holds a single notification that passes the new finder; its uint return must stay to match
    /// the native signature.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), 
     Guid("55262779-FDE7-4530-A65F-2F246FAB2EAA")]
    internal interface ITbxTimeRegionNavigatorNotifications {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint TimeRegionFinderChanged(
            [In, MarshalAs(UnmanagedType.Interface)] ITbxTimeRegionFinder timeRegionFinder);
    }
}
