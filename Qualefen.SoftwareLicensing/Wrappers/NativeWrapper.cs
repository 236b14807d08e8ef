/*
 * Forwards update-information and update calls unchanged to the static Native class, so callers
 * can depend on INativeWrapper instead.
 */
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Wrappers
{
    public class NativeWrapper : INativeWrapper
    {
        public string GetUpdateInformation(string entitlementId)
        {
            return Native.GetUpdateInformation(entitlementId);
        }

        public string Update(string updateInfo)
        {
            return Native.Update(updateInfo);
        }
    }
}
