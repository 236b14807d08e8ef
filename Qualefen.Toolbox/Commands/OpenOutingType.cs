using Qualefen.UI.Converters;

namespace Qualefen.Toolbox.Commands
{
    /// <summary>
    /// Identifies the specific type of source data to be opened and considered.
    /// </summary>
    [EnumResourceManagerForLabels(typeof(Properties.Resources))]
    public enum OpenOutingType
    {
        /// <summary>
        /// The data is the current data, being compared to a datum data file,
        /// and has a native type of ".rrs".
        /// </summary>
        Current,
        /// <summary>
        /// The data is the datum data file, being compared to the current data
        /// for a refueling event, and has a native type of ".dat".
        /// </summary>
        Datum
    }
}
