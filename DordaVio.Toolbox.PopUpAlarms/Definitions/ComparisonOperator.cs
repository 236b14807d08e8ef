/*
 * Enumerates comparison operators, labelled through the resources type named in the attribute.
 */
using Qualefen.UI.Converters;
using System.Xml.Serialization;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions
{
    [EnumResourceManagerForLabels(typeof(DefinitionsResources))]
    public enum ComparisonOperator
    {        
        /// <summary>
        /// Members are numbered from zero in declaration order, so True is 0 and Equal is 2.
        /// </summary>
        True,
        False,
        Equal,
        NotEqual,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual
    }
}
