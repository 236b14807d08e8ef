/*
 * Declares an attribute that tags a class, method or field with a named display color and an
 * integer priority. A target can carry only one, subclasses inherit it, and both values are fixed
 * at construction.
 */
using System;
using System.Drawing;

namespace DordaVio.DataAnalysis
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class EventSetDisplayPropertiesAttribute : Attribute
    {
        public EventSetDisplayPropertiesAttribute(KnownColor color, int priority)
        {
            Color = color;
            Priority = priority;
        }
        public KnownColor Color { get; }

        public int Priority { get; }
    }
}
