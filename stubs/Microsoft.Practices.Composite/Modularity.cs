// Stand-in for the module catalog of the Composite Application Library (Prism 2): just the
// module types the project and the stand-in host use.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Composite.Modularity
{
    /// <summary>A module; the host creates it through the container and calls Initialize.</summary>
    public interface IModule
    {
        void Initialize();
    }

    /// <summary>The modules a host loads.</summary>
    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }

        void AddModule(ModuleInfo moduleInfo);

        /// <summary>Loads the catalog if it has not been loaded yet.</summary>
        void Initialize();
    }

    /// <summary>A module's name and its type as an assembly-qualified type name.</summary>
    public class ModuleInfo
    {
        public ModuleInfo() { }

        public ModuleInfo(string name, string type)
        {
            ModuleName = name;
            ModuleType = type;
        }

        public string ModuleName { get; set; }

        public string ModuleType { get; set; }
    }

    /// <summary>A list of modules, filled once by InnerLoad when the catalog is loaded.</summary>
    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> modules = new List<ModuleInfo>();

        public IEnumerable<ModuleInfo> Modules => modules;

        protected bool IsLoaded { get; private set; }

        public virtual void AddModule(ModuleInfo moduleInfo) =>
            modules.Add(moduleInfo ?? throw new ArgumentNullException(nameof(moduleInfo)));

        /// <summary>Calls InnerLoad the first time; later calls do nothing.</summary>
        public void Load()
        {
            if (IsLoaded)
            {
                return;
            }
            IsLoaded = true;
            InnerLoad();
        }

        public virtual void Initialize() => Load();

        protected virtual void InnerLoad() { }
    }

    /// <summary>
    /// Prism's catalog read modules from the application's configuration file; this stand-in
    /// reads no configuration, so its InnerLoad adds nothing.
    /// </summary>
    public class ConfigurationModuleCatalog : ModuleCatalog
    {
        protected override void InnerLoad() { }
    }
}
