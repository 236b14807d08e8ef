namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Defines values for alarm sources
    /// </summary>
    public enum AlarmSource
    {
        /// <summary>
        /// Alarm source is short alarm text
        /// </summary>
        ShortText,
        /// <summary>
        /// Alarm source is long alarm text.
        /// </summary>
        LongText,
        /// <summary>
        /// Alarm source is a channel
        /// </summary>
        Channel
    }
}
