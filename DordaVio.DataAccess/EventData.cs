/*
 * Exposes, as static read-only properties, the offset and size of the lap number in lap markers
 * and of the split code in split markers. Each value is fetched from Module1 on every access.
 */
namespace DordaVio.DataAccess
{
    public sealed class EventData
    {
        public static int LapMarkerLapNumberOffset
        {
            get { return Module1.GetLapMarkerLapNumberOffset(); }
        }

        public static int LapMarkerLapNumberSize
        {
            get { return Module1.GetLapMarkerLapNumberSize(); }
        }

        public static int SplitMarkerSplitCodeOffset
        {
            get { return Module1.GetSplitMarkerSplitCodeOffset(); }
        }

        public static int SplitMarkerSplitCodeSize
        {
            get { return Module1.GetSplitMarkerSplitCodeSize(); }
        }
    }
}
