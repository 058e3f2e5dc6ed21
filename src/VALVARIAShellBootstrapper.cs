using Unity;
using Microsoft.Practices.Composite.Modularity;
using BelneLia.Visualisation.CommonShell;


namespace BelneLia.TorroRex.ServiceHostWrapper
{
    /// <summary>
    /// Extends the CommonShell BootStrapper, but allows to load modualar components from other directories (other than the
    /// current directory and the current/bin directory).
    /// </summary>
    internal class VALVARIAShellBootstrapper : CommonShellBootstrapper
    {
        /// <summary>
        /// One catalog instance per bootstrapper, so paths added through ModuleCatalog before
        /// loading are the ones used.
        /// </summary>
        private VALVARIAShellModuleCatalog _moduleCatalog = new VALVARIAShellModuleCatalog();

        public VALVARIAShellBootstrapper() : base()
        {
        }

        protected override void ConfigureContainer()
        {
            base.ConfigureContainer();
        }

        /// <summary>
        /// Returns the same instance exposed by ModuleCatalog, not a new catalog.
        /// </summary>
        protected override IModuleCatalog GetModuleCatalog()
        {
            return ModuleCatalog;
        }

        public VALVARIAShellModuleCatalog ModuleCatalog
        {
            get { return _moduleCatalog; }
        }
    }
}
