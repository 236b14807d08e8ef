namespace DordaVio.Calibration
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// This enum specifies the fit type for this calibration point
    /// </summary>
    [Serializable()]
    public enum FitType
    {
        /// <summary>
        /// The names are persisted in XML, and the explicit values keep the numeric order fixed.
        /// </summary>
        [XmlEnum("linear")]
        Linear = 0,
        [XmlEnum("quadratic")]
        Quadratic = 1,
    }

}
