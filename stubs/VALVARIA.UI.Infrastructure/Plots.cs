// Stand-in for the host application's plot view models.
using System.Collections.Generic;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public static partial class HostViewModels
    {
        static IEnumerable<ValvariaViewModel> CreatePlots(ValvariaDocument document)
        {
            foreach (var name in new[] { "VALVARIACutYieldPlotViewModel", "VALVARIAPropertyProfileViewModel", "VALVARIACutDistillationPlotViewModel",
                "VALVARIAViscosityTemperaturePlotViewModel", "VALVARIACutViscosityPlotViewModel", "AFAMPNAPlotViewModel", "VALVARIACutPropertyPlotViewModel",
                "AFAMMCMolDistResultPlotViewModel", "AFAMMCSegmentProbabilityPlotViewModel", "VALVARIACutQualityPlotViewModel", "VALVARIAReCutPropertyProfileViewModel" })
                yield return new ValvariaViewModel(name);
        }
    }
}
