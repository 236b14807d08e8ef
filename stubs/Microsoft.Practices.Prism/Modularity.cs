// Stand-in for Prism 4's modularity (Microsoft.Practices.Prism.Modularity, not served): modules and
// the catalog that lists them in the order they are initialised.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    public interface IModuleCatalog
    {
        IEnumerable<Type> Modules { get; }
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> m_modules = new List<Type>();

        public IEnumerable<Type> Modules { get { return m_modules; } }

        public ModuleCatalog AddModule(Type moduleType)
        {
            if (moduleType == null) throw new ArgumentNullException("moduleType");
            if (!typeof(IModule).IsAssignableFrom(moduleType)) throw new ArgumentException(moduleType + " is not an IModule", "moduleType");
            m_modules.Add(moduleType);
            return this;
        }
    }
}
