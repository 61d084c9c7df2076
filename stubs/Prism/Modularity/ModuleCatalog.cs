// Stand-in for Prism 6's Prism.Modularity (IModule, ModuleCatalog): the modules a bootstrapper starts.
using System;
using System.Collections.Generic;

namespace Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    public class ModuleCatalog
    {
        private readonly List<Type> _modules = new List<Type>();

        /// <summary>The module types, in the order they were added.</summary>
        public IEnumerable<Type> Modules => _modules;

        /// <summary>
        /// Unlike Prism's, takes no dependencies and keeps types, not ModuleInfo entries.
        /// </summary>
        public ModuleCatalog AddModule(Type moduleType)
        {
            if (!typeof(IModule).IsAssignableFrom(moduleType))
                throw new ArgumentException($"{moduleType} is not an IModule.", nameof(moduleType));
            _modules.Add(moduleType);
            return this;
        }
    }
}
