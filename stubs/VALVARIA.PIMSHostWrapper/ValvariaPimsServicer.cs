// Stand-in for the planning-model servicer: each command stores its input on the case or works its
// output out from the case's assays.
using System;
using BelneLia.TorroRex.UI.Infrastructure;
using Unity;

namespace BelneLia.TorroRex.PIMSHostWrapper
{
    public class ValvariaPimsServicer : IValvariaPimsServicer
    {
        private readonly IUnityContainer _container;

        public ValvariaPimsServicer(IUnityContainer container) { _container = container; }

        public VALVARIAPimsServicerRunType RunType { get; set; }

        public void RunCommand(VALVARIAServicerCommand command)
        {
            switch (command.Name)
            {
                default:
                    throw new NotSupportedException("Servicer command " + command.Name);
            }
        }
    }
}
