/*
 * Lets native C++ objects hold .NET objects and drives the load and unload of this mixed-mode
 * module. Many of the managed methods work on a native struct whose first pointer-sized slot holds
 * the IntPtr of a GCHandle, and they come in sets of four. An allocator puts a Normal handle with
 * a null target in the slot, a setter replaces the handle's Target, getters cast the Target back,
 * and a freer releases the handle and zeroes the slot. A slot must be allocated before it is set
 * or read, and freed exactly once. Other methods forward native wrapper calls to .NET tool and
 * command objects, own a 32-byte data-factory wrapper, and run module startup and shutdown with
 * shared counters, progress flags, a lock object and exit lists.
 */
using std;
using ATL;
using b;
using DordaVio;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using DordaVio.Toolbox.Integration;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
    /// <summary>
    /// Starts at 0; aay swaps in 1 with Interlocked.Exchange, so only the first unload notification
    /// runs the shutdown work. aai puts it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int nc;

    /// <summary>
    /// Progress flag that aal puts back to Progress.NotStarted.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress ne;

    /// <summary>
    /// Progress flag that aan puts back to Progress.NotStarted.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress ng;

    /// <summary>
    /// aay does nothing while this is 0; aah clears it to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int nl;

    /// <summary>
    /// aaj sets this back to false.
    /// </summary>
    [FixedAddressValueType]
    internal static bool nn;

    /// <summary>
    /// Progress flag that aak puts back to Progress.NotStarted.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress no;

    /// <summary>
    /// Progress flag that aam puts back to Progress.NotStarted.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress nq;

    /// <summary>
    /// End of the app-domain exit list. _initatexit_app_domain sets it equal to the start, which
    /// marks the list as empty.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Raw GCHandle value for the lock object. abe turns it back into a GCHandle when it is
    /// non-null, and abf nulls it before passing a new object to abg.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static void* od;

    /// <summary>
    /// Nesting count kept by abk and abl. abk restarts it at 0 when it has to create the lock
    /// object and then adds 1; abl subtracts 1 and calls abi when it reaches 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int oe;

    /// <summary>
    /// Capacity of the app-domain exit list in entries. It is set to 32, which is the 256 bytes
    /// from AllocHGlobal divided by 8 bytes per function pointer.
    /// </summary>
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    /// <summary>
    /// Start of the app-domain exit list. It is stored in the encoded form EncodePointer returns,
    /// so it has to go through DecodePointer before it is dereferenced.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Reverses EncodePointer within the same process. The exit-list starts stored by the
    /// _initatexit methods are in encoded form.
    /// </summary>
    [DllImport("KERNEL32.dll")]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public unsafe static extern void* DecodePointer(void* _Ptr);

    /// <summary>
    /// Scrambles a pointer with a per-process value. _initatexit_m and _initatexit_app_domain store
    /// their list starts only in this encoded form.
    /// </summary>
    [DllImport("KERNEL32.dll")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern void* EncodePointer(void* _Ptr);

    /// <summary>
    /// Declarations marked MethodImplOptions.Unmanaged with PreserveSig have native bodies in this
    /// same module. They take and return raw native pointers, and the managed helpers below call
    /// them directly.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern CAtlComModule* abu(CAtlComModule* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern char** abv(o* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern ulong abw(n* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern o* abx(n* p0, o* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern m* aby(m* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern u* abz(q* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern IStream** aca(q* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void acb(q* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern m* acc(m* p0, CDotNetADM.CDotNetADMVersion* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern m* acd(m* p0, CDotNetADM.CDotNetADMVersion* p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int __CxxQueryExceptionSize();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int __CxxDetectRethrow(void* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void delete(void* p0, ulong p1);

    /// <summary>
    /// Native allocation of p0 bytes. rd uses it for blocks under 4096 bytes, and xa uses it for
    /// each 32-byte data-factory wrapper.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void* @new(ulong p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void ace(void* p0, ulong p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern ao* acf(ao* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern aq* acg(ap* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern IMalloc** ach(ap* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void aci(ap* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern an* acj(an* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern at* ack(ar* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern IEnumSTATSTG** acl(ar* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void acm(ar* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern IStream* acn(q* p0);

    /// <summary>
    /// COM call that returns the task memory allocator through p1.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int CoGetMalloc(uint p0, IMalloc** p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void* memset(void* p0, int p1, ulong p2);

    /// <summary>
    /// Raises a native C++ exception from the object at p0, described by the throw-information
    /// table at p1.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void* aco(ulong p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void acp(sbyte* p0);

    /// <summary>
    /// Copies p2 bytes, and is correct even when the source and destination ranges overlap.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void* memmove(void* p0, void* p1, ulong p2);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void __std_exception_destroy(__std_exception_data* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern CDotNetDataProviderWrapperBase* acq(CDotNetDataProviderWrapperManager* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void acr(ca* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void acs(ca* p0, CComBSTR* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void act(ca* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern ca* acu(ca* p0);

    /// <summary>
    /// Writes the path of module p0 into the buffer p1 of p2 characters and returns the number of
    /// characters written.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern uint GetModuleFileNameW(HINSTANCE__* p0, char* p1, uint p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void acv(CDotNetDataProviderWrapperBase* p0, CDotNetDataProviderParentCallback* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void delete(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int acw(_RTL_CRITICAL_SECTION* p0, uint p1, uint p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern CDotNetEventSetWrapperManager.DotNetEventInfo* acx(CDotNetEventSetWrapperManager.DotNetEventInfo* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void acy(CDotNetEventSetWrapperManager.DotNetEventInfo* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void free(void* p0);

    /// <summary>
    /// Frees a BSTR; a null pointer is accepted and does nothing. xm sends the CComBSTR's stored
    /// pointer here.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void SysFreeString(char* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint GetLastError();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern CToolId* acz(CToolId* p0, CComBSTR* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern CToolId* ada(CToolId* p0, CToolId* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern CToolDesc* adb(CToolDesc* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void adc(CToolId* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern CToolDescHolder* ade(CToolDescHolder* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void adf(CToolDescHolder* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static extern bool adg(CToolDescHolder* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void adh(CToolDescHolder* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern cr* adi(CToolDescHolder* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void adj(CToolDescHolder* p0, CToolDesc* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern CComBSTR* xk(CComBSTR* p0, char* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern char* adk(CComBSTR* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern char** adl(CComBSTR* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern cs* adm(cs* p0, IUnknown* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern cu* adn(ct* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern IFont* ado(ct* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void adp(ct* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void* _getFiberPtrId();

    /// <summary>
    /// Runs the C runtime's termination routines without ending the process. aaw calls it only
    /// while nm is set.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void abort();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void** __current_exception_context();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void** __current_exception();

    /// <summary>
    /// Passes the same address to acb, typed as q, and does no work of its own.
    /// </summary>
    internal unsafe static void os(m* e)
    {
        acb((q*)e);
    }

    /// <summary>
    /// Returns 0 without reading the wrapper or the new storage pointer.
    /// </summary>
    internal unsafe static int pe(CDotNetADMWrapper* e, IStorage* pStgNew)
    {
        return 0;
    }

    /// <summary>
    /// Returns 0 without reading the wrapper.
    /// </summary>
    internal unsafe static int pf(CDotNetADMWrapper* e)
    {
        return 0;
    }

    /// <summary>
    /// Forwards the same address, typed as ar, to the native acm.
    /// </summary>
    internal unsafe static void pi(an* e)
    {
        acm((ar*)e);
    }

    /// <summary>
    /// Forwards the same address, typed as ap, to the native aci.
    /// </summary>
    internal unsafe static void pj(ao* e)
    {
        aci((ap*)e);
    }

    /// <summary>
    /// Frees the GCHandle in the au slot and writes 0 into it. After this, a getter on the slot
    /// fails in GCHandle.FromIntPtr instead of reaching a released handle.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void pl(au* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Allocates a Normal GCHandle with no target and stores its IntPtr in the au slot. Whatever
    /// the slot held before is overwritten without being freed, so this runs once, before any use
    /// of the slot.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static au* pm(au* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Releases the av slot's handle and zeroes the slot, so calling it a second time fails in
    /// GCHandle.FromIntPtr instead of freeing twice.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void pn(av* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Gives the av slot a fresh, empty Normal handle; run it before anything reads the slot.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static av* po(av* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Returns the aw slot's target as a ReviewToolsDelegate. It returns null while no delegate is
    /// set, and the cast throws InvalidCastException if the target is some other type.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static TbxADMStandalone.ReviewToolsDelegate pp(aw* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (TbxADMStandalone.ReviewToolsDelegate)gCHandle.Target;
    }

    /// <summary>
    /// Points the existing aw handle at delegate t and keeps the same handle, so the slot value
    /// stays unchanged; passing null empties it.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static aw* pq(aw* e, TbxADMStandalone.ReviewToolsDelegate t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Releases the aw slot's handle and clears the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void pr(aw* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Returns the TbxADM held by the ax slot, or null while the handle has no target.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static TbxADM ps(ax* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (TbxADM)gCHandle.Target;
    }

    /// <summary>
    /// Copies the target of r's handle into e's handle. The two slots keep separate handles that
    /// point at the same TbxADM object, so freeing one leaves the other valid.
    /// </summary>
    internal unsafe static ax* pt(ax* e, ax* r)
    {
        TbxADM t = ps(r);
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Replaces the target of the ax slot's handle with t, keeping the handle itself.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static ax* pt(ax* e, TbxADM t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Frees the ax handle and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void pu(ax* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Returns the delegate_proxy_type held by the v slot.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static CDotNetADMWrapper.delegate_proxy_type px(v* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (CDotNetADMWrapper.delegate_proxy_type)gCHandle.Target;
    }

    /// <summary>
    /// Same read as px: the v slot's target cast to CDotNetADMWrapper.delegate_proxy_type.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static CDotNetADMWrapper.delegate_proxy_type py(v* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (CDotNetADMWrapper.delegate_proxy_type)gCHandle.Target;
    }

    /// <summary>
    /// Stores delegate t as the v slot's target.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static v* pz(v* e, CDotNetADMWrapper.delegate_proxy_type t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Frees the v slot's handle and resets the slot to 0.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void qa(v* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Creates the v slot's empty handle; it must run before pz, px or py.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static v* qb(v* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Returns the Channel held by the bc slot, or null if none has been set with tb.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static Channel ql(bc* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (Channel)gCHandle.Target;
    }

    /// <summary>
    /// Same read as ql for the bc slot.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static Channel qm(bc* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (Channel)gCHandle.Target;
    }

    /// <summary>
    /// Returns the QuantifiedName held by the bd slot.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static QuantifiedName qn(bd* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (QuantifiedName)gCHandle.Target;
    }

    /// <summary>
    /// Returns the channel data factory held by the be slot. The cast throws if the target does not
    /// implement this exact IDataFactory instantiation.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static IDataFactory<QuantifiedName, Channel, IDataBlocks> qo(be* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (IDataFactory<QuantifiedName, Channel, IDataBlocks>)gCHandle.Target;
    }

    /// <summary>
    /// Returns the largest element count whose size at 8 bytes per element still fits in a ulong:
    /// ulong.MaxValue / 8, rounded down. The argument is not read.
    /// </summary>
    internal unsafe static ulong qz(std.az* e)
    {
        return 2305843009213693951uL;
    }

    /// <summary>
    /// Allocates room for *_Count pointers at 8 bytes each, using the same limit that qz returns.
    /// For example, a count of 3 asks rd for 24 bytes, and a count of 0 yields null from rd.
    /// </summary>
    internal unsafe static CDotNetChannelWrapperManager.DotNetBlockInfo** ra(std.bg* _Al, ulong* _Count)
    {
        ulong num = *_Count;
        // Any count above the limit would make num * 8 wrap past ulong.MaxValue, so qg is called
        // before the multiplication is reached.
        if (num > 2305843009213693951uL)
        {
            qg();
        }
        return (CDotNetChannelWrapperManager.DotNetBlockInfo**)rd(num * 8);
    }

    internal unsafe static void* rd(ulong _Bytes)
    {
        if (_Bytes == 0)
        {
            return null;
        }
        if (_Bytes >= 4096)
        {
            return re(_Bytes);
        }
        return @new(_Bytes);
    }

    /// <summary>
    /// Gets the wrapper through acq on the manager (typed as its data-provider base), treats it as
    /// a CDotNetChannelWrapper, and returns qi's result for the time range.
    /// </summary>
    internal unsafe static int rf(CDotNetChannelWrapperManager* e, long nTimeStart, long nTimeEnd, std.az* vDotNetBlockInfo)
    {
        return qi((CDotNetChannelWrapper*)acq((CDotNetDataProviderWrapperManager*)e), nTimeStart, nTimeEnd, vDotNetBlockInfo);
    }

    /// <summary>
    /// Same lookup as rf, then qj fills pdData for times from nFirstTime to nLastTime in steps of
    /// nInterval.
    /// </summary>
    internal unsafe static int rg(CDotNetChannelWrapperManager* e, long nFirstTime, long nLastTime, long nInterval, double* pdData)
    {
        return qj((CDotNetChannelWrapper*)acq((CDotNetDataProviderWrapperManager*)e), nFirstTime, nLastTime, nInterval, pdData);
    }

    /// <summary>
    /// Same lookup as rf, then qj fills pdData for the index range lLBound to lUBound, using the
    /// times in ptTimes.
    /// </summary>
    internal unsafe static int rg(CDotNetChannelWrapperManager* e, int lLBound, int lUBound, tagCY* ptTimes, double* pdData)
    {
        return qj((CDotNetChannelWrapper*)acq((CDotNetDataProviderWrapperManager*)e), lLBound, lUBound, ptTimes, pdData);
    }

    /// <summary>
    /// Frees the bs slot's handle, which holds an EventSet, and zeroes the slot.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void rw(bs* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Frees the bt slot's string handle and zeroes the slot. abb reaches this for a
    /// LanguageSupport.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void rx(bt* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Frees the bu slot's event data factory handle and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void ry(bu* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Frees the bc slot's Channel handle and zeroes the slot.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void sf(bc* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Frees the bd slot's QuantifiedName handle and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void sg(bd* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Frees the be slot's channel factory handle and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void sh(be* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Returns the bv slot's target with no cast, so any object type, or null, comes back as it is.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static object si(bv* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return gCHandle.Target;
    }

    /// <summary>
    /// Returns the bx slot's target as bm.delegate_proxy_type.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static bm.delegate_proxy_type sk(bx* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (bm.delegate_proxy_type)gCHandle.Target;
    }

    /// <summary>
    /// Same read as sk.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static bm.delegate_proxy_type sl(bx* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (bm.delegate_proxy_type)gCHandle.Target;
    }

    /// <summary>
    /// Frees the bx handle and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void sm(bx* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Returns the EventSet held by the bs slot.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static EventSet sn(bs* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (EventSet)gCHandle.Target;
    }

    /// <summary>
    /// Same read as sn.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static EventSet so(bs* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (EventSet)gCHandle.Target;
    }

    /// <summary>
    /// Sets the EventSet that the bs handle refers to.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static bs* sp(bs* e, EventSet t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Allocates the empty bs handle before sp or sn is used.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static bs* sq(bs* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Returns the string held by the bt slot. abc reads the current load-failure message this way.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static string sr(bt* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (string)gCHandle.Target;
    }

    /// <summary>
    /// Replaces the string the bt handle refers to. Each load stage calls this to record its own
    /// failure text before it runs.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static bt* ss(bt* e, string t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Allocates the bt slot's empty handle. aba calls it when a LanguageSupport is constructed.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static bt* st(bt* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Returns the event data factory held by the bu slot.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static IDataFactory<string, EventSet, IList<Event>> su(bu* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (IDataFactory<string, EventSet, IList<Event>>)gCHandle.Target;
    }

    /// <summary>
    /// Sets the event data factory referred to by the bu handle.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static bu* sv(bu* e, IDataFactory<string, EventSet, IList<Event>> t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Creates the empty bu handle; it must run before sv or su.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static bu* sw(bu* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Returns the bf slot's target as ay.delegate_proxy_type.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static ay.delegate_proxy_type sy(bf* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (ay.delegate_proxy_type)gCHandle.Target;
    }

    /// <summary>
    /// Same read as sy.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static ay.delegate_proxy_type sz(bf* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (ay.delegate_proxy_type)gCHandle.Target;
    }

    /// <summary>
    /// Frees the bf handle and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void ta(bf* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Sets the Channel referred to by the bc handle; the handle itself is kept.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static bc* tb(bc* e, Channel t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Creates the empty bc handle.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static bc* tc(bc* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Sets the QuantifiedName referred to by the bd handle.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static bd* td(bd* e, QuantifiedName t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Creates the empty bd handle.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static bd* te(bd* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Sets the channel data factory referred to by the be handle.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static be* tf(be* e, IDataFactory<QuantifiedName, Channel, IDataBlocks> t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Creates the empty be handle.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static be* tg(be* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Sets the bx handle's delegate.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static bx* th(bx* e, bm.delegate_proxy_type t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Creates the empty bx handle.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static bx* ti(bx* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Sets the bf handle's delegate.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static bf* tm(bf* e, ay.delegate_proxy_type t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Creates the empty bf handle.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static bf* tn(bf* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Returns the ce slot's target as bn.delegate_proxy_type.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static bn.delegate_proxy_type uq(ce* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (bn.delegate_proxy_type)gCHandle.Target;
    }

    /// <summary>
    /// Same read as uq.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static bn.delegate_proxy_type ur(ce* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (bn.delegate_proxy_type)gCHandle.Target;
    }

    /// <summary>
    /// Frees the ce handle and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void us(ce* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Returns the cf slot's target as bo.delegate_proxy_type.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static bo.delegate_proxy_type ux(cf* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (bo.delegate_proxy_type)gCHandle.Target;
    }

    /// <summary>
    /// Same read as ux.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static bo.delegate_proxy_type uy(cf* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (bo.delegate_proxy_type)gCHandle.Target;
    }

    /// <summary>
    /// Frees the cf handle and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void uz(cf* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Returns the cg slot's target as bp.delegate_proxy_type.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static bp.delegate_proxy_type ve(cg* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (bp.delegate_proxy_type)gCHandle.Target;
    }

    /// <summary>
    /// Same read as ve.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static bp.delegate_proxy_type vf(cg* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (bp.delegate_proxy_type)gCHandle.Target;
    }

    /// <summary>
    /// Frees the cg handle and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void vg(cg* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Returns the icon-to-IconInfo dictionary held by the ch slot.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static System.Collections.Generic.Dictionary<Icon, DordaVio.Toolbox.Tools.IconInfo> vh(ch* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (System.Collections.Generic.Dictionary<Icon, DordaVio.Toolbox.Tools.IconInfo>)gCHandle.Target;
    }

    /// <summary>
    /// Sets the dictionary referred to by the ch handle.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static ch* vi(ch* e, System.Collections.Generic.Dictionary<Icon, DordaVio.Toolbox.Tools.IconInfo> t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Frees the ch handle and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void vj(ch* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Creates the empty ch handle.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static ch* vk(ch* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Stores any object, or null, as the bv slot's target.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static bv* vl(bv* e, object t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Frees the bv handle and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void vm(bv* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Creates the empty bv handle.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static bv* vn(bv* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Sets the ce handle's delegate.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static ce* vs(ce* e, bn.delegate_proxy_type t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Creates the empty ce handle.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static ce* vt(ce* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Sets the cf handle's delegate.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static cf* vy(cf* e, bo.delegate_proxy_type t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Creates the empty cf handle.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static cf* vz(cf* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Sets the cg handle's delegate.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static cg* we(cg* e, bp.delegate_proxy_type t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Creates the empty cg handle.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static cg* wf(cg* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Returns the string-keyed dictionary held by the cp slot.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static System.Collections.Generic.Dictionary<string, object> wn(cp* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (System.Collections.Generic.Dictionary<string, object>)gCHandle.Target;
    }

    /// <summary>
    /// Sets the dictionary referred to by the cp handle.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static cp* wo(cp* e, System.Collections.Generic.Dictionary<string, object> t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Frees the cp handle and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void wp(cp* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Creates the empty cp handle.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static cp* wq(cp* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Returns the bz slot's target as CDotNetDataFactoryWrapper.delegate_proxy_type.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static CDotNetDataFactoryWrapper.delegate_proxy_type wt(bz* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (CDotNetDataFactoryWrapper.delegate_proxy_type)gCHandle.Target;
    }

    /// <summary>
    /// Same read as wt.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static CDotNetDataFactoryWrapper.delegate_proxy_type wu(bz* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (CDotNetDataFactoryWrapper.delegate_proxy_type)gCHandle.Target;
    }

    /// <summary>
    /// Sets the bz handle's delegate.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static bz* wv(bz* e, CDotNetDataFactoryWrapper.delegate_proxy_type t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Frees the bz handle and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void ww(bz* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Creates the empty bz handle.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static bz* wx(bz* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Puts the manager in its empty state: the 8-byte slot that xa and wz use as the owned wrapper
    /// pointer is set to 0.
    /// </summary>
    internal unsafe static CDotNetDataFactoryWrapperManager* wy(CDotNetDataFactoryWrapperManager* e)
    {
        *(long*)e = 0L;
        return e;
    }

    internal unsafe static void wz(CDotNetDataFactoryWrapperManager* e)
    {
        ulong num = *(ulong*)e;
        if (num != 0uL)
        {
            CDotNetDataFactoryWrapper* ptr = (CDotNetDataFactoryWrapper*)num;
            wk(ptr);
            delete(ptr, 32uL);
        }
    }

    /// <summary>
    /// Creates and loads the wrapper for lpszType only when the manager holds none. If a wrapper is
    /// already present, it returns false without touching it.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool xa(CDotNetDataFactoryWrapperManager* e, char* lpszType)
    {
        bool result = false;
        if (*(long*)e == 0L)
        {
            CDotNetDataFactoryWrapper* ptr = (CDotNetDataFactoryWrapper*)@new(32uL);
            CDotNetDataFactoryWrapper* ptr2;
            // If wj throws, the raw 32-byte block is freed before the exception is rethrown, so a
            // failed setup leaves nothing allocated.
            try
            {
                if (ptr != null)
                {
                    ptr2 = wj(ptr);
                }
                else
                {
                    ptr2 = null;
                }
            }
            catch
            {
                delete(ptr, 32uL);
                throw;
            }
            *(nint*)e = (nint)ptr2;
            // The wrapper is stored before wl runs, so the failure path below can read it back
            // from the slot.
            result = wl(ptr2, lpszType);
            // When wl reports failure, the wrapper is torn down like in wz and the slot is zeroed,
            // so a later call to xa can try again.
            if (!result)
            {
                CDotNetDataFactoryWrapper* ptr3 = *(CDotNetDataFactoryWrapper**)e;
                if (ptr3 != null)
                {
                    wk(ptr3);
                    delete(ptr3, 32uL);
                }
                *(nint*)e = 0;
            }
        }
        return result;
    }

    /// <summary>
    /// Sets the CComBSTR's string pointer to null, the empty state that xm handles without error.
    /// </summary>
    internal unsafe static CComBSTR* xk(CComBSTR* e)
    {
        *(nint*)e = 0;
        return e;
    }

    /// <summary>
    /// Frees the BSTR this CComBSTR owns; SysFreeString ignores a null pointer.
    /// </summary>
    internal unsafe static void xm(CComBSTR* e)
    {
        SysFreeString(*(char**)e);
    }

    /// <summary>
    /// Looks up the wrapper through acq, treats it as a CDotNetEventSetWrapper, and returns xn's
    /// result.
    /// </summary>
    internal unsafe static int xo(CDotNetEventSetWrapperManager* e)
    {
        return xn((CDotNetEventSetWrapper*)acq((CDotNetDataProviderWrapperManager*)e));
    }

    /// <summary>
    /// Executes command number index for the window. It returns false if yd finds no command;
    /// otherwise it returns Execute's result, which relies on yd leaving command non-null when it
    /// reports success.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool ye(CDotNetToolWrapper* e, int index, HWND__* hWnd)
    {
        bool result = false;
        ICommand command = null;
        if (yd(e, index, hWnd, ref command))
        {
            result = command.Execute();
        }
        return result;
    }

    /// <summary>
    /// Runs a data-selection command against one data selection of one task of the tool's ADM. Both
    /// indices are 1-based: nTaskIndex 2 with three tasks reads Tasks[1].
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool yf(CDotNetToolWrapper* e, int index, HWND__* hWnd, int nTaskIndex, int nDataSelectionIndex)
    {
        bool result = false;
        ICommand command = null;
        if (yd(e, index, hWnd, ref command))
        {
            // The cast throws InvalidCastException when the command yd found does not implement
            // IDataSelectionCommand.
            IDataSelectionCommand dataSelectionCommand = (IDataSelectionCommand)command;
            // Only the upper bound is checked, so callers must pass an index of at least 1. An
            // index of 0 would read Tasks[-1] and throw.
            if (nTaskIndex <= zj((da*)e).ADM.Tasks.Count)
            {
                Task task = zj((da*)e).ADM.Tasks[nTaskIndex - 1];
                // The same 1-based rule applies. If either index is past its count, the method
                // returns false without executing anything.
                if (nDataSelectionIndex <= task.DataSelections.Count)
                {
                    DataSelection p2 = task.DataSelections[nDataSelectionIndex - 1];
                    result = dataSelectionCommand.Execute(p2);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Sets the tool's background colour from an OLE colour value. The uint-to-int cast keeps all
    /// 32 bits, so 0x000000FF becomes red. Tools that do not implement IToolAppearance ignore the
    /// call.
    /// </summary>
    internal unsafe static void yi(CDotNetToolWrapper* e, uint clr)
    {
        IToolAppearance appearance = zk((da*)e) as IToolAppearance;
        if (appearance != null)
        {
            appearance.BackgroundColor = ColorTranslator.FromOle((int)clr);
        }
    }

    /// <summary>
    /// Sets the foreground colour, converted like yi; tools without IToolAppearance are left
    /// unchanged.
    /// </summary>
    internal unsafe static void yj(CDotNetToolWrapper* e, uint clr)
    {
        IToolAppearance appearance = zk((da*)e) as IToolAppearance;
        if (appearance != null)
        {
            appearance.ForegroundColor = ColorTranslator.FromOle((int)clr);
        }
    }

    /// <summary>
    /// Sets the grid colour, converted like yi; tools without IToolAppearance are left unchanged.
    /// </summary>
    internal unsafe static void yk(CDotNetToolWrapper* e, uint clr)
    {
        IToolAppearance appearance = zk((da*)e) as IToolAppearance;
        if (appearance != null)
        {
            appearance.GridColor = ColorTranslator.FromOle((int)clr);
        }
    }

    /// <summary>
    /// Forwards the same address, typed as ct, to the native adp.
    /// </summary>
    internal unsafe static void ym(cs* e)
    {
        adp((ct*)e);
    }

    /// <summary>
    /// Returns the icon list held by the cw slot.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static List<Icon> yp(cw* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (List<Icon>)gCHandle.Target;
    }

    /// <summary>
    /// Same read as yp.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static List<Icon> yq(cw* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (List<Icon>)gCHandle.Target;
    }

    /// <summary>
    /// Sets the list referred to by the cw handle.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static cw* yr(cw* e, List<Icon> t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Frees the cw handle and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void ys(cw* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Creates the empty cw handle.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static cw* yt(cw* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Returns the command-group list held by the cx slot.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static List<ICommandGroup> yu(cx* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (List<ICommandGroup>)gCHandle.Target;
    }

    /// <summary>
    /// Same read as yu.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static List<ICommandGroup> yv(cx* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (List<ICommandGroup>)gCHandle.Target;
    }

    /// <summary>
    /// Sets the list referred to by the cx handle.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static cx* yw(cx* e, List<ICommandGroup> t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Frees the cx handle and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void yx(cx* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Creates the empty cx handle.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static cx* yy(cx* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Returns the sub-command list held by the cy slot.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static List<ISubCommands> yz(cy* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (List<ISubCommands>)gCHandle.Target;
    }

    /// <summary>
    /// Same read as yz.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static List<ISubCommands> za(cy* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (List<ISubCommands>)gCHandle.Target;
    }

    /// <summary>
    /// Sets the list referred to by the cy handle.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static cy* zb(cy* e, List<ISubCommands> t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Frees the cy handle and zeroes the slot.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void zc(cy* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Creates the empty cy handle.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static cy* zd(cy* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Returns the command list held by the cz slot.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static List<ICommand> ze(cz* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (List<ICommand>)gCHandle.Target;
    }

    /// <summary>
    /// Same read as ze.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static List<ICommand> zf(cz* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (List<ICommand>)gCHandle.Target;
    }

    /// <summary>
    /// Sets the list referred to by the cz handle.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static cz* zg(cz* e, List<ICommand> t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Frees the cz handle and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void zh(cz* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Creates the empty cz handle.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static cz* zi(cz* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Returns the ITool held by the da slot. yf casts a CDotNetToolWrapper to da here, so the
    /// tool's handle sits at the start of that wrapper.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static DordaVio.Toolbox.Tools.ITool zj(da* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (DordaVio.Toolbox.Tools.ITool)gCHandle.Target;
    }

    /// <summary>
    /// Same read as zj; yi, yj and yk use it to reach the tool's appearance.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static DordaVio.Toolbox.Tools.ITool zk(da* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (DordaVio.Toolbox.Tools.ITool)gCHandle.Target;
    }

    /// <summary>
    /// Sets the ITool referred to by the da handle.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static da* zl(da* e, DordaVio.Toolbox.Tools.ITool t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Frees the da handle and zeroes the slot.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void zm(da* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Creates the empty da handle.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static da* zn(da* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Returns the db slot's target as CDotNetToolWrapper.delegate_proxy_type.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static CDotNetToolWrapper.delegate_proxy_type zo(db* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (CDotNetToolWrapper.delegate_proxy_type)gCHandle.Target;
    }

    /// <summary>
    /// Same read as zo.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static CDotNetToolWrapper.delegate_proxy_type zp(db* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        return (CDotNetToolWrapper.delegate_proxy_type)gCHandle.Target;
    }

    /// <summary>
    /// Sets the db handle's delegate.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static db* zq(db* e, CDotNetToolWrapper.delegate_proxy_type t)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Target = t;
        return e;
    }

    /// <summary>
    /// Frees the db handle and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void zr(db* e)
    {
        nint value = *(nint*)e;
        GCHandle gCHandle = GCHandle.FromIntPtr(value);
        gCHandle.Free();
        *(nint*)e = 0;
    }

    /// <summary>
    /// Creates the empty db handle.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static db* zs(db* e)
    {
        GCHandle value = GCHandle.Alloc(null);
        *(nint*)e = GCHandle.ToIntPtr(value);
        return e;
    }

    /// <summary>
    /// Always throws. It reports that cleanup after a load failure itself failed, and carries both
    /// the first exception and the cleanup exception, which may be null.
    /// </summary>
    internal static void zv(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    /// <summary>
    /// Always throws a ModuleLoadException carrying errorMessage.
    /// </summary>
    internal static void zw(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    /// <summary>
    /// Always throws, keeping innerException, which may be null, as the cause.
    /// </summary>
    internal static void zw(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Adds handler to the list that ModuleUninitializer runs at unload; aat registers aay this
    /// way.
    /// </summary>
    internal static void zx(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Returns false while the recorded reason is 0 or 1 and true for any other value.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        uint reason = __scrt_native_dllmain_reason;
        switch (reason)
        {
            case 0:
            case 1:
                return false;
        }
        return true;
    }

    /// <summary>
    /// Returns 0 without reading the cookie.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static int aab(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True when aac holds and nj is clear, or when aad holds, np is clear and native startup is
    /// still uninitialized.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool aae()
    {
        int result;
        if ((aac() && !nj) || (aad() && !np && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized))
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return (byte)result != 0;
    }

    /// <summary>
    /// Returns nh as it is.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool aaf()
    {
        return nh;
    }

    internal static void aah()
    {
        nl = 0;
    }

    internal static void aai()
    {
        nc = 0;
    }

    internal static void aaj()
    {
        nn = false;
    }

    internal static void aak()
    {
        no = Progress.NotStarted;
    }

    internal static void aal()
    {
        ne = Progress.NotStarted;
    }

    internal static void aam()
    {
        nq = Progress.NotStarted;
    }

    internal static void aan()
    {
        ng = Progress.NotStarted;
    }

    /// <summary>
    /// Records the default-appdomain failure text before aag runs, so if aag throws, abc reports
    /// this message.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static void aap(LanguageSupport* e)
    {
        ss((bt*)e, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        aag();
    }

    /// <summary>
    /// Records the unload-registration failure text, then registers aay as an unload handler.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void aat(LanguageSupport* e)
    {
        ss((bt*)e, "The C++ module failed to load during registration for the unload events.\n");
        zx(aay);
    }

    /// <summary>
    /// Runs _app_exit_callback. aay and aaz call it before deciding whether aax also runs.
    /// </summary>
    [SecurityCritical]
    internal static void aav()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs _exit_callback and clears nj. If nm is set, it also runs _cexit, returns native startup
    /// to uninitialized and clears nm. np is cleared last, and the cookie is not read.
    /// </summary>
    [SecurityCritical]
    internal unsafe static int aaw(void* cookie)
    {
        _exit_callback();
        nj = false;
        if (nm)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            nm = false;
        }
        np = false;
        return 0;
    }

    /// <summary>
    /// Unload handler that runs at most once: it needs nl non-zero and must be first to swap nc
    /// from 0 to 1.
    /// </summary>
    [SecurityCritical]
    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void aay(object A_0, EventArgs A_1)
    {
        if (nl != 0 && Interlocked.Exchange(ref nc, 1) == 0)
        {
            // The result of the decrement is taken before aav runs. With nk at 2 only aav runs;
            // with nk at 1 the count reaches 0 and aax runs too.
            bool num = Interlocked.Decrement(ref nk) == 0;
            aav();
            if (num)
            {
                aax();
            }
        }
    }

    /// <summary>
    /// Undoes abc's increment of nk after a failed load, with the same decrement and callback order
    /// as aay. Any exception from that cleanup is rethrown by zv together with innerException.
    /// </summary>
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal unsafe static void aaz(LanguageSupport* e, Exception innerException)
    {
        try
        {
            bool num = Interlocked.Decrement(ref nk) == 0;
            aav();
            if (num)
            {
                aax();
            }
        }
        catch (Exception ex)
        {
            zv(innerException, ex);
        }
        catch
        {
            zv(innerException, null);
        }
    }

    /// <summary>
    /// Gives the LanguageSupport its string handle, which holds the current failure message,
    /// through st.
    /// </summary>
    [SecurityCritical]
    internal unsafe static LanguageSupport* aba(LanguageSupport* e)
    {
        st((bt*)e);
        return e;
    }

    /// <summary>
    /// Frees the LanguageSupport's message handle through rx.
    /// </summary>
    [SecurityCritical]
    internal unsafe static void abb(LanguageSupport* e)
    {
        rx((bt*)e);
    }

    /// <summary>
    /// Loads the module. It sets a default failure message, counts this load in nk, then runs aau,
    /// which may replace the message stage by stage. Any failure becomes a ModuleLoadException with
    /// the latest message.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal unsafe static void abc(LanguageSupport* e)
    {
        bool flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            ss((bt*)e, "The C++ module failed to load.\n");
            // The increment sits in a finally block of a constrained region, so it cannot be
            // interrupted halfway, and flag is true exactly when nk was raised.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref nk);
                flag = true;
            }
            aau(e);
        }
        catch (Exception ex)
        {
            // The count is undone only if it was actually raised, keeping nk balanced.
            if (flag)
            {
                aaz(e, ex);
            }
            // sr reads the message recorded by the last stage that started, so the exception names
            // where loading stopped.
            zw(sr((bt*)e), ex);
        }
        catch
        {
            // Catches thrown values that are not Exception objects and handles them the same way,
            // with no inner exception.
            if (flag)
            {
                aaz(e, null);
            }
            zw(sr((bt*)e), null);
        }
    }

    /// <summary>
    /// Returns the lock object's GCHandle boxed as a ValueType, or null when od is null.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static ValueType abe()
    {
        if (od != null)
        {
            nint value = (nint)od;
            return (ValueType)GCHandle.FromIntPtr(value);
        }
        return null;
    }

    /// <summary>
    /// Clears od before passing the new object to abg.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void abf(object value)
    {
        od = null;
        abg(value);
    }

    /// <summary>
    /// True when abh reports a lock object.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool abj()
    {
        int result;
        if (abh() == null)
        {
            result = 0;
        }
        else
        {
            result = 1;
        }
        return (byte)result != 0;
    }

    /// <summary>
    /// Makes sure a lock object exists and adds one use. The first call creates the object and
    /// leaves oe at 1, and the next call raises it to 2.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void abk()
    {
        if (!abj())
        {
            abf(new object());
            oe = 0;
        }
        oe = oe + 1;
    }

    /// <summary>
    /// Drops one use. When oe reaches 0, abi runs, so each abk needs exactly one matching abl.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void abl()
    {
        oe = oe - 1;
        if (oe == 0)
        {
            abi();
        }
    }

    /// <summary>
    /// Takes the monitor on the lock object from abh.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void abm()
    {
        Monitor.Enter(abh());
    }

    /// <summary>
    /// Releases the monitor on the lock object; it pairs with abm on the same thread.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void abn()
    {
        Monitor.Exit(abh());
    }

    /// <summary>
    /// Enters the lock only if the lock object exists, and returns whether it did, so the caller
    /// knows whether to exit later.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool abo()
    {
        bool result = false;
        if (abj())
        {
            abm();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Exits the lock only if the lock object exists, and returns whether it did.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool abp()
    {
        bool result = false;
        if (abj())
        {
            abn();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Adds a use through abk, then confirms that a lock object now exists.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool abq()
    {
        abk();
        return abj();
    }

    /// <summary>
    /// Releases the use added by abq.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void abr()
    {
        abl();
    }

    /// <summary>
    /// Sets up the module's exit list. It returns 1 when abq succeeds and 0 otherwise.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static int _initatexit_m()
    {
        bool flag = true;
        int result = 0;
        if (abq() == flag)
        {
            // 256 bytes give 32 entries of 8 bytes. Both ob and of receive the encoded start,
            // which marks the list as empty, and oc receives 32.
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            ob = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            of = ob;
            oc = 32uL;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Sets up the app-domain exit list the same way as _initatexit_m.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_app_domain()
    {
        bool flag = true;
        if (abq() == flag)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32uL;
        }
        // Returns 1 even when abq fails and the list fields are left as they were.
        return 1;
    }

    /// <summary>
    /// Handle of the module that contains ThisModule; abt resolves method tokens against it.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle abs()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Turns a metadata method token into a callable native entry point. The parameter carries the
    /// token value, not an address.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static delegate*<void*> abt(delegate*<void*> methodToken)
    {
        ModuleHandle moduleHandle = abs();
        // Only the low 32 bits of the token value are passed to ResolveMethodHandle.
        RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)(nint)methodToken);
        nint functionPointer = runtimeMethodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
