/*
 * Attribute that attaches a fixed display name to a method parameter. At most one may be applied
 * per parameter, and the name cannot change after construction.
 */
using System;

namespace DordaVio
{
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    public class ParameterDisplayNameAttribute : Attribute
    {
        #region Constructors

        public ParameterDisplayNameAttribute(string displayName)
        {
            m_displayName = displayName;
        }

        #endregion

        #region Properties

        public string DisplayName
        {
            get
            {
                return m_displayName;
            }
        }

        #endregion

        #region Private fields

        private readonly string m_displayName;

        #endregion
    }
}
