// Stand-in for the native licensing runtime of Qualefen. Its C++ code, declared in Qualefen's Module1.cs
// as the unmanaged entry points QueryInfo, GetKeyInfo, QueryScope, GetData, TransformData,
// ApplyUpdate and FreeBuffer, is lost. This stand-in finds no licence key on this machine: every
// entry point answers status 7 (key not found) and hands back no buffer, so nothing is ever
// queried, activated, detached or updated through it.
namespace Qualefen.SoftwareLicensing.Runtime
{
    public static unsafe class LicensingRuntime
    {
        /// <summary>Status code of the runtime: no licence key was found.</summary>
        public const int KeyNotFound = 7;

        public static int QueryInfo(char* scope, char* format, sbyte** info, int* length) => Refuse((void**)info, length);

        public static int GetKeyInfo(sbyte** info, int* length) => Refuse((void**)info, length);

        public static int QueryScope(char* id, sbyte** info, int* length) => Refuse((void**)info, length);

        public static int GetData(byte** data, int* length) => Refuse((void**)data, length);

        public static int TransformData(char* scope, char* action, byte* recipient, byte** data, int* length) => Refuse((void**)data, length);

        public static int ApplyUpdate(byte* update, byte** acknowledgement, int* length) => Refuse((void**)acknowledgement, length);

        public static void FreeBuffer(void* buffer)
        {
            // No buffer is ever handed out, so there is nothing to release.
        }

        static int Refuse(void** buffer, int* length)
        {
            *buffer = null;
            *length = 0;
            return KeyNotFound;
        }
    }
}
