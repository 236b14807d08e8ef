/*
 * Startup and shutdown support for a module that mixes native and managed code: it holds
 * process-wide progress flags, declares native entry points, and wraps load failures in
 * module-load exceptions. InitializeLanguageSupport raises the shared counter n, runs bj, and on
 * failure undoes the count through Cleanup before throwing with the message stored in a GCHandle
 * slot. DomainUnload is registered with ModuleUninitializer, runs at most once per load, lowers n,
 * runs the exit callbacks, and calls bm when n reaches zero. The lock helpers keep a reference
 * count so the lock object is created by the first acquirer and released through cb by the last.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Security;
using System.Threading;

internal partial class Module1
{
    #region Fields

    /// <summary>
    /// Each static below carries FixedAddressValueType, so it keeps one address for its lifetime
    /// and native code can hold pointers to it.
    /// </summary>
    [FixedAddressValueType]
    internal static b.Progress perProcessProgress;

    [FixedAddressValueType]
    internal static int uninitialized;

    [FixedAddressValueType]
    internal static b.Progress perAppDomainProgress;

    /// <summary>
    /// DomainUnload does nothing while this is zero; ResetInitialized clears it.
    /// </summary>
    [FixedAddressValueType]
    internal static int initialized;

    [FixedAddressValueType]
    internal static b.Progress nativeProgress;

    [FixedAddressValueType]
    internal static bool isDefaultDomain;

    [FixedAddressValueType]
    internal static b.Progress vtablesProgress;

    /// <summary>
    /// The end of the encoded exit-list block set up by _initatexit_app_domain; it starts equal to
    /// the block's beginning.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* @__onexitend_app_domain;

    /// <summary>
    /// Raw value of the lock's GCHandle; null means no handle, and GetLockHandle returns null in
    /// that case.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* lockHandle;
    /// <summary>
    /// Counts AddLockReference calls not yet matched by RemoveLockReference; it is a plain field,
    /// not updated atomically.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockCount;
    [FixedAddressValueType]
    internal static uint @__exit_list_size_app_domain;
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* @__onexitbegin_app_domain;

    #endregion

    #region Methods

    /// <summary>
    /// Windows pointer decoding, the reverse of EncodePointer, used for the exit-list pointers
    /// stored encoded below.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe void* DecodePointer(void* _Ptr);

    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe void* EncodePointer(void* _Ptr);

    /// <summary>
    /// The entries marked Unmanaged are implemented in native code inside this module; most return
    /// an int status and hand back a buffer and its length through pointer arguments.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static unsafe int QueryInfo(char* p0, char* p1, sbyte** p2, int* p3);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static unsafe int GetKeyInfo(sbyte** p0, int* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static unsafe int QueryScope(char* p0, sbyte** p1, int* p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static unsafe int GetData(byte** p0, int* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static unsafe int TransformData(char* p0, char* p1, byte* p2, byte** p3, int* p4);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static unsafe int ProcessFeature(int p0, char* p1, byte* p2, int p3, byte** p4, int* p5);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static unsafe int ReadData(char* p0, char* p1, byte** p2, int* p3);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static unsafe int ApplyUpdate(byte* p0, byte** p1, int* p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static unsafe void FreeBuffer(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static unsafe int CheckFeature(char* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static unsafe int ConvertTime(ulong p0, uint* p1, uint* p2, uint* p3, uint* p4, uint* p5, uint* p6);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static unsafe void* _getFiberPtrId();

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void _cexit();

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void Sleep(uint p0);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void abort();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static void __security_init_cookie();

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    /// <summary>
    /// Used when cleanup fails after a load failure: the first failure becomes the inner exception
    /// and the cleanup failure the nested one.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
    {
        throw new b.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new b.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new b.ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterModuleUninitializer(EventHandler handler)
    {
        b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Copies a native GUID field by field: a 4-byte value at offset 0, 2-byte values at offsets 4
    /// and 6, then single bytes at offsets 8 through 15, 16 bytes in all.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Guid ToGuid(_GUID* guid)
    {
        Guid result = new Guid((uint)*(int*)guid, *(ushort*)((long)guid + 4L), *(ushort*)((long)guid + 6L), *(byte*)((long)guid + 8L), *(byte*)((long)guid + 9L), *(byte*)((long)guid + 10L), *(byte*)((long)guid + 11L), *(byte*)((long)guid + 12L), *(byte*)((long)guid + 13L), *(byte*)((long)guid + 14L), *(byte*)((long)guid + 15L));
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        uint reason = __scrt_native_dllmain_reason;
        // Reason values 0 and 1 give false; every other value gives true.
        switch ((int)reason)
        {
            case 0:
            case 1:
                {
                    return false;
                }
        }
        return true;
    }

    [SecuritySafeCritical]
    internal static unsafe int DoNothing(void* cookie)
    {
        global::System.GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsInitialization()
    {
        // && binds tighter than ||, so this reads (aq() && !m) || (ar() && !u && native startup
        // state is uninitialized).
        return Module1.aq() && !Module1.m || Module1.ar() && !Module1.u && Module1.__scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetInitializedFlag()
    {
        return Module1.k;
    }

    internal static void ResetInitialized()
    {
        Module1.initialized = 0;
    }

    internal static void ResetUninitialized()
    {
        Module1.uninitialized = 0;
    }

    internal static void ResetIsDefaultDomain()
    {
        Module1.isDefaultDomain = false;
    }

    internal static void ResetVtablesProgress()
    {
        Module1.vtablesProgress = b.Progress.NotStarted;
    }

    internal static void ResetNativeProgress()
    {
        Module1.nativeProgress = b.Progress.NotStarted;
    }

    internal static void ResetPerProcessProgress()
    {
        Module1.perProcessProgress = b.Progress.NotStarted;
    }

    internal static void ResetPerAppDomainProgress()
    {
        Module1.perAppDomainProgress = b.Progress.NotStarted;
    }

    [SecuritySafeCritical]
    internal static unsafe void InitializeDefaultAppDomain(b.LanguageSupport* t)
    {
        // The stage message is stored before av runs, so any handler that later reads this slot
        // after a failure, such as those in InitializeLanguageSupport, reports this stage.
        SetHandleString((c*)t, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        av();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void InitializeUninitializer(b.LanguageSupport* t)
    {
        SetHandleString((c*)t, "The C++ module failed to load during registration for the unload events.\n");
        // DomainUnload will run when ModuleUninitializer sees the domain unload or the process
        // exit.
        RegisterModuleUninitializer(new EventHandler(Module1.DomainUnload));
    }

    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    [SecurityCritical]
    internal static unsafe int ExitCallback(void* cookie)
    {
        // Clears m and u after the exit callback; _cexit runs, and the native startup state
        // returns to uninitialized, only when q was set.
        _exit_callback();
        Module1.m = false;
        if (Module1.q)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            Module1.q = false;
        }
        Module1.u = false;
        return 0;
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [PrePrepareMethod]
    internal static void DomainUnload(object sender, EventArgs e)
    {
        // Both conditions must hold: initialization happened, and this is the first call, because
        // Exchange returns the old value 0 just once. ModuleUninitializer subscribes to both
        // DomainUnload and ProcessExit, so without this guard the body could run twice.
        if (0 != initialized && 0 == Interlocked.Exchange(ref Module1.uninitialized, 1))
        {
            // The decrement result is captured before the exit callback runs; only the caller that
            // brings n to zero calls bm.
            bool flag = 0 == Interlocked.Decrement(ref Module1.n);
            RunAppExitCallback();
            if (flag)
            {
                bm();
            }
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void Cleanup(b.LanguageSupport* t, Exception innerException)
    {
        // Same teardown as DomainUnload, used after a failed load; innerException is the load
        // failure being reported.
        try
        {
            bool flag = 0 == Interlocked.Decrement(ref Module1.n);
            RunAppExitCallback();
            if (flag)
            {
                bm();
            }
        }
        catch (global::System.Exception exception)
        {
            // A cleanup failure replaces the original load exception with a nested one that
            // carries both.
            ThrowNestedModuleLoadException(innerException, exception);
        }
        catch 
        {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    /// <summary>
    /// Must run before SetHandleString or GetHandleString on t, since those read the handle that
    /// AllocHandle stores in t's first four bytes.
    /// </summary>
    [SecurityCritical]
    internal static unsafe b.LanguageSupport* CreateLanguageSupport(b.LanguageSupport* t)
    {
        Module1.AllocHandle((c*)t);
        return t;
    }

    [SecurityCritical]
    internal static unsafe void DestroyLanguageSupport(b.LanguageSupport* t)
    {
        Module1.FreeHandle((c*)t);
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void InitializeLanguageSupport(b.LanguageSupport* t)
    {
        // Records whether n was raised, so a failure calls Cleanup only when there is a count to
        // undo.
        bool flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetHandleString((c*)t, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The increment and the flag are set in the finally of an empty try inside a
            // constrained region, so they complete together and the flag matches the counter.
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref Module1.n);
                flag = true;
            }
            // If bj throws, the catch below reports whatever message is in the slot at that
            // moment, possibly one set by a later stage.
            bj(t);
        }
        catch (global::System.Exception exception)
        {
            if (flag)
            {
                // If Cleanup itself throws, its nested exception propagates and the
                // ThrowModuleLoadException call below is not reached.
                Cleanup(t, exception);
            }
            ThrowModuleLoadException(GetHandleString((c*)t), exception);
        }
        catch 
        {
            if (flag)
            {
                Cleanup(t, null);
            }
            ThrowModuleLoadException(GetHandleString((c*)t), null);
        }
    }

    [SecuritySafeCritical]
    internal static unsafe string GetHandleString(c* t)
    {
        // The first four bytes at t hold the handle value written by AllocHandle; the target must
        // be a string or null.
        IntPtr value = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)value;
        return (string)gCHandle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe c* SetHandleString(c* t, string value)
    {
        IntPtr value2 = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)value2;
        gCHandle.Target = value;
        return t;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeHandle(c* t)
    {
        // Frees the handle and zeroes the slot; AllocHandle must have run first.
        IntPtr value = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)value;
        gCHandle.Free();
        *(int*)t = 0;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe c* AllocHandle(c* t)
    {
        // Allocates a normal handle with no target; SetHandleString fills it later.
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(int*)t = (int)intPtr.ToPointer();
        return t;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe ValueType GetLockHandle()
    {
        // A null handle means no lock; otherwise the GCHandle is returned boxed.
        if (Module1.lockHandle != null)
        {
            IntPtr value = new IntPtr(Module1.lockHandle);
            return (ValueType)GCHandle.FromIntPtr(value);
        }
        return null;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void SetLockObject(object value)
    {
        // Clears the stored handle before bz receives the new object.
        Module1.lockHandle = null;
        Module1.bz(value);
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasLock()
    {
        return Module1.ca() != null;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void AddLockReference()
    {
        // The first reference creates a fresh lock object and restarts the count at 0, so after
        // the increment one holder gives a count of 1.
        if (!Module1.HasLock())
        {
            Module1.SetLockObject(new object());
            Module1.lockCount = 0;
        }
        Module1.lockCount = Module1.lockCount + 1;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void RemoveLockReference()
    {
        Module1.lockCount = Module1.lockCount - 1;
        // Example: two AddLockReference calls then two RemoveLockReference calls bring the count
        // 2, 1, 0, and cb runs only on the second removal.
        if (Module1.lockCount == 0)
        {
            Module1.cb();
        }
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AcquireLock()
    {
        // Adds a reference even when the result is false, so callers pair each call with
        // ReleaseLock.
        Module1.AddLockReference();
        return Module1.HasLock();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ReleaseLock()
    {
        Module1.RemoveLockReference();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        bool flag = true;
        int result = 0;
        // Only when the lock is held are 128 bytes of unmanaged memory allocated; the pointer is
        // stored encoded, the start and end fields begin equal, the size is set to 32, and 1 is
        // returned, otherwise 0.
        if (AcquireLock() == flag)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            ae = (delegate*<void>*)Module1.EncodePointer(intPtr.ToPointer());
            ai = ae;
            af = 32U;
            result = 1;
        }
        return result;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        bool flag = true;
        // Unlike _initatexit_m, this returns 1 even when the lock is not held and nothing is
        // allocated.
        if (AcquireLock() == flag)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            @__onexitbegin_app_domain = (delegate*<void>*)Module1.EncodePointer(intPtr.ToPointer());
            @__onexitend_app_domain = @__onexitbegin_app_domain;
            @__exit_list_size_app_domain = 32U;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        // The handle of the module that defines b.ThisModule, used to resolve method tokens.
        return typeof(b.ThisModule).Module.ModuleHandle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        // The pointer value is treated as a metadata token, resolved to a method in this module,
        // and turned into its native entry address.
        IntPtr functionPointer = Module1.GetThisModuleHandle().ResolveMethodHandle((int)methodToken).GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }

    #endregion
}
