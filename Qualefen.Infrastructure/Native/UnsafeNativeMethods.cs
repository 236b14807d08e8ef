/*
 * Declares Windows kernel32 bindings for geographic locations: one enumerates geo IDs through a
 * callback, the other copies a single ID's information into a caller-supplied buffer.
 */
namespace Qualefen.Infrastructure.Native
{
    using System.Runtime.InteropServices;
    using System.Text;

    internal static class UnsafeNativeMethods
    {
        /// <summary>
        /// Called once per enumerated ID; Windows keeps enumerating while it returns nonzero.
        /// </summary>
        internal delegate uint GeoEnumProc([In] int geoId);

        [DllImport("kernel32.dll", EntryPoint = "EnumSystemGeoID", SetLastError = true)]
        internal static extern int EnumSystemGeoID(
            [In]SYSGEOCLASS geoClass,
            [In]int parentGeoId,
            [In]GeoEnumProc lpGeoEnumProc);

        /// <summary>
        /// cchData counts UTF-16 characters and must not exceed the StringBuilder's capacity; a
        /// zero result means failure, readable through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetGeoInfo", SetLastError = true)]
        internal static extern int GetGeoInfo(
            [In] int geoId, 
            [In] SYSGEOTYPE geoType, 
            [Out] StringBuilder lpGeoData, 
            [In] int cchData, 
            [In] int langId);
    }
}
