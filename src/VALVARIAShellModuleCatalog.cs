/*
 * Collects modules from this assembly, then from each path in AdditionalAssemblies, then through
 * the base class. Paths must be added before loading; a failing one is traced and skipped.
 */
using System.Collections.Generic;
using System.Reflection;
using BelneLia.Visualisation.CommonShell;
namespace BelneLia.TorroRex.ServiceHostWrapper
{
    internal class VALVARIAShellModuleCatalog : Microsoft.Practices.Composite.Modularity.ConfigurationModuleCatalog
    {
        private List<string> _additionalAssemblies = new List<string>();

        public VALVARIAShellModuleCatalog()
            : base()
        {

        }

        protected override void InnerLoad()
        {
            this.AddModulesFromAssembly(this.GetType().Assembly);
            foreach (var assemblyPath in this.AdditionalAssemblies)
            {
                try
                {
                    // LoadFile needs an absolute path; a relative one fails and is skipped like
                    // any load error.
                    var assembly = Assembly.LoadFile(assemblyPath);
                    this.AddModulesFromAssembly(assembly);
                }
                catch (System.Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e.Message);
                }
            }
            base.InnerLoad();
        }

        public List<string> AdditionalAssemblies
        {
            get { return _additionalAssemblies; }
        }
    }
}
