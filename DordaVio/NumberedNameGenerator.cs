using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DordaVio
{
    /// <summary>
    /// Makes names for new items: the prefix followed by the lowest number from 1 up that no
    /// existing name uses, e.g. "Pop-Up Alarm 2" when "Pop-Up Alarm 1" exists.
    /// </summary>
    public static class NumberedNameGenerator
    {
        public static string Generate(string prefix, IEnumerable<string> existingNames)
        {
            HashSet<string> names = new HashSet<string>(existingNames ?? Enumerable.Empty<string>());
            for (int number = 1; ; number++)
            {
                string name = string.Format(CultureInfo.CurrentCulture, "{0} {1}", prefix, number);
                if (!names.Contains(name))
                {
                    return name;
                }
            }
        }
    }
}
