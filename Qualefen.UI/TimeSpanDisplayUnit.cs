/*
 * How finely a time span is shown: seconds only, minutes and seconds, or hours too.
 */
namespace Qualefen.UI
{
    public enum TimeSpanDisplayUnit
    {
        Seconds,
        MinutesAndSeconds,
        HoursMinutesAndSeconds
    }
}
