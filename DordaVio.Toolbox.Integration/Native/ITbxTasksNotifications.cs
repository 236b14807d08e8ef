/*
 * A single-event callback for a change in a task collection's external load task index, passing
 * the collection as ITbxTasks2 and the new 64-bit index and returning an HRESULT as a uint.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport]
    [ComVisible(true)]
    [Guid("9F131500-51EE-421B-8666-E38D2A7912E9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxTasksNotifications
    {
        [return: MarshalAs(UnmanagedType.U4)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint ExternalLoadTaskIndexChanged([In][MarshalAs(UnmanagedType.Interface)] ITbxTasks2 caller, [In] long nIndex);
    }
}
