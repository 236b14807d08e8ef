/*
 * Supplies the names of four standard events. Each getter copies the null-terminated characters
 * that Module1 points to into a new string on every access.
 */
namespace DordaVio.DataAccess
{
    public sealed class EventNames
    {
        public static unsafe string LapMarker        { get { return new string(Module1.GetLapMarkerText()); } }
        public static unsafe string SplitMarker      { get { return new string(Module1.GetSplitMarkerText()); } }
        public static unsafe string LoggingEnabled   { get { return new string(Module1.GetLoggingEnabledText()); } }
        public static unsafe string CarHalt          { get { return new string(Module1.GetCarHaltText()); } }
    }
}
