namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs
{
    /// <summary>
    /// Defines values for Alarm Lights location
    /// </summary>
    public enum AlarmLightLocation
    {
        /// <summary>
        /// Alarm Lights on Left side of control.
        /// </summary>
        Left,
        /// <summary>
        /// Alarm Lights on Right side of control.
        /// </summary>
        Right
    }

    /// <summary>
    /// Defines the mode values for the AlarmLights control.
    /// </summary>
    public enum AlarmLightsMode
    {
        /// <summary>
        /// Config match mode (LED config data)
        /// </summary>
        LEDConfig,
        /// <summary>
        /// Custom mode (User selected colours)
        /// </summary>
        Custom,
    }

}
