using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    // The two task versions between ITbxTask4 and ITbxTask7. ITbxTask7 restates the whole task
    // vtable (IsComparisonTask came with version 5, ExternalLoadAction/TargetIndex with version 6),
    // and these two only type the callers of ITbxTaskNotifications6/7, so they declare no slots.
    // Their IIDs are not known here: they come from the native type library, and the zero
    // placeholders must be replaced by those.

    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxTask5 : ITbxTask4
    {
    }

    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxTask6 : ITbxTask5
    {
    }
}
