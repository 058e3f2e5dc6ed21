// Stand-in for the planning-model host wrapper module: registers the "VALVARIAServicer" and the
// "VALVARIAPimsServicer" that the service host wrapper resolves by name.
using BelneLia.TorroRex.UI.Infrastructure;
using Microsoft.Practices.Composite.Modularity;
using Unity;
using Unity.Lifetime;

namespace BelneLia.TorroRex.PIMSHostWrapper
{
    public class PimsModule : IModule
    {
        private readonly IUnityContainer _container;

        public PimsModule(IUnityContainer container) { _container = container; }

        public void Initialize()
        {
            var servicer = new ValvariaPimsServicer(_container);
            _container.RegisterInstance<IValvariaServicer>("VALVARIAServicer", servicer, new ContainerControlledLifetimeManager());
            _container.RegisterInstance<IValvariaPimsServicer>("VALVARIAPimsServicer", servicer, new ContainerControlledLifetimeManager());
        }
    }
}
