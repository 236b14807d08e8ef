using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;

namespace DordaVio.Forms
{
    /// <summary>
    /// Names new designer components after their type, lower-cased first letter and a number that
    /// is free in the container: button1, button2, ...
    /// </summary>
    public class NameCreationService : INameCreationService
    {
        public string CreateName(IContainer container, Type dataType)
        {
            string baseName = char.ToLower(dataType.Name[0], CultureInfo.InvariantCulture) + dataType.Name.Substring(1);
            int number = 1;
            while (container != null && container.Components[baseName + number.ToString(CultureInfo.InvariantCulture)] != null)
            {
                number++;
            }

            return baseName + number.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A valid name is an identifier: a letter or underscore, then letters, digits or underscores.
        /// </summary>
        public bool IsValidName(string name)
        {
            if (string.IsNullOrEmpty(name) || !(char.IsLetter(name[0]) || name[0] == '_'))
            {
                return false;
            }

            foreach (char c in name)
            {
                if (!char.IsLetterOrDigit(c) && c != '_')
                {
                    return false;
                }
            }

            return true;
        }

        public void ValidateName(string name)
        {
            if (!IsValidName(name))
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "'{0}' is not a valid name.", name), "name");
            }
        }
    }
}
