using System;
using System.Reflection;
using System.Resources;

namespace Qualefen.UI.Converters
{
    /// <summary>
    /// Names the generated resources class whose ResourceManager holds the labels of an enum's
    /// members, under the keys "EnumName_MemberName".
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public sealed class EnumResourceManagerForLabelsAttribute : Attribute
    {
        public EnumResourceManagerForLabelsAttribute(Type resourcesType)
        {
            ResourcesType = resourcesType;
        }

        public Type ResourcesType { get; }

        /// <summary>
        /// The static ResourceManager property of the resources class, which is internal when the
        /// class is generated.
        /// </summary>
        public ResourceManager ResourceManager
            => (ResourceManager)ResourcesType.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null, null);
    }
}
