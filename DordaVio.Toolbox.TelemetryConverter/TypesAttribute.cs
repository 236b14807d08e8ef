using System;
using System.Collections.Generic;
using System.Linq;

namespace DordaVio.Toolbox.TelemetryConverter
{
    /// <summary>
    /// Base of the assembly attributes that list the converter types a plug-in assembly offers.
    /// </summary>
    public abstract class TypesAttribute : Attribute
    {
        protected TypesAttribute(params Type[] types)
        {
            Types = types.Select(t => new ConverterType(t)).ToArray();
        }

        public IEnumerable<ConverterType> Types { get; }
    }
}
