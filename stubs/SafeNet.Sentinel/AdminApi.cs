// Stand-in for the administration API of the licence manager service (not served). There is no
// licence manager on this machine: connecting, reading and writing its configuration always answer
// that it cannot be reached, so no entitlement is ever listed or changed through it.
namespace SafeNet.Sentinel
{
    public enum AdminStatus
    {
        HASP_STATUS_OK = 0,
        /// <summary>The licence manager could not be reached.</summary>
        HASP_LOCAL_COMM_ERR = 0x21,
        HASP_CONFIG_INVALID_PASSWORD,
    }

    public class AdminApi
    {
        public AdminApi(string server)
        {
        }

        public AdminStatus connect() => AdminStatus.HASP_LOCAL_COMM_ERR;

        public AdminStatus adminGet(string scope, string format, ref string result) => AdminStatus.HASP_LOCAL_COMM_ERR;

        public AdminStatus adminSet(string action, ref string result) => AdminStatus.HASP_LOCAL_COMM_ERR;
    }
}
