using System.Runtime.InteropServices;

// The native host's creatable classes that this project (TbxADM, TbxGroupFactory) and
// DordaVio.Toolbox (property factories, outing factory, shared UI state) create with new or by
// their CLSID. The CLSIDs are not known here: they come from the native type library, and the
// zero placeholders must be replaced by those (creating a zero CLSID fails: class not registered).
// The channel property factory and shared UI state are managed stand-ins here
// (stubs/DordaVio.Toolbox.Integration.Native, compiled into this assembly).
namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>The ADM (ITbxADM..ITbxADM10, ITbxNotifications, IPersistStorage).</summary>
    [ComImport, Guid("00000000-0000-0000-0000-000000000000")] // CLSID from the native type library
    internal class ADMClass
    {
    }

    /// <summary>The event property factory (ITbxEventPropertyFactory2, IPersistStorage).</summary>
    [ComImport, Guid("00000000-0000-0000-0000-000000000000")] // CLSID from the native type library
    internal class EventPropertyFactoryClass
    {
    }

    /// <summary>The group factory (ITbxGroupFactory3).</summary>
    [ComImport, Guid("00000000-0000-0000-0000-000000000000")] // CLSID from the native type library
    internal class GroupFactoryClass
    {
    }

    /// <summary>The outing factory (ITbxNewOutingFactory5).</summary>
    [ComImport, Guid("00000000-0000-0000-0000-000000000000")] // CLSID from the native type library
    internal class OutingFactoryClass
    {
    }

    /// <summary>Shared tree state (ITbxTreeState2).</summary>
    [ComImport, Guid("00000000-0000-0000-0000-000000000000")] // CLSID from the native type library
    internal class TreeState
    {
    }

    /// <summary>Shared list state (ITbxListState).</summary>
    [ComImport, Guid("00000000-0000-0000-0000-000000000000")] // CLSID from the native type library
    internal class ListState
    {
    }
}
