/*
 * Enumerates alarm headline choices, labelled through the resources type named in the attribute.
 */
using System.Xml.Serialization;
using Qualefen.UI.Converters;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions
{
    [EnumResourceManagerForLabels(typeof(DefinitionsResources))]
    public enum AlarmHeadline
    {
        AlarmName,
        ConditionChannelName,
        CustomText,
    }
}
