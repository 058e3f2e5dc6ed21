// Stand-in for the host application's plot view models.
using System.Collections.Generic;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public enum PlotType
    {
        CutYield, PropProfCut, CumulativeDistillationAssay, ViscosityTemperatureProfPlot, CutVisPlot, PNAProf,
        CutPropertyProf, MCMoldistResultProf, MCProbabilityProf, CutQuality, PropProfReCut
    }

    public class PlotProperty
    {
        public string Group { get; set; }
        public string Property { get; set; }
        public string Unit { get; set; }
    }

    public class MCSegmentObject
    {
        public string Name { get; set; }
        public double Start { get; set; }
        public double End { get; set; }
    }

    public class PlotPoint
    {
        public PlotPoint() { }
        public PlotPoint(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class PlotSeries
    {
        public string Name { get; set; }
        public List<PlotPoint> Points { get; set; } = new List<PlotPoint>();
    }

    public class PlotData
    {
        public string Title { get; set; }
        public List<PlotSeries> Series { get; set; } = new List<PlotSeries>();
    }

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
