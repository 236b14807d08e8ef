namespace DordaVio.Calibration
{
    using System.Xml.Serialization;

    /// <summary>
    /// This enum specifies how values are interpolated
    /// </summary>
    public enum InterpolationType
    {
        /// <summary>
        /// These names are stored in XML and must stay as they are to read existing files; the
        /// explicit values also fix the numeric form.
        /// </summary>
        [XmlEnum("hold")]
        Hold = 0,
        [XmlEnum("interpolate")]
        Interpolate = 1,
        [XmlEnum("extrapolate")]
        Extrapolate = 2,
        [XmlEnum("fit")]
        Fit = 3,
    }

}
