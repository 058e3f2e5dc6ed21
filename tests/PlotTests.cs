/*
 * Checks the plot data the service builds from an opened case, comparing rounded point coordinates
 * against values worked out by hand from the sample assays. Each test opens its own copy of the
 * sample through Open, so no state is shared between tests. The tests cover per-cut, cumulative
 * and segment plots, unit sets and volume basis, and overlap plots built from user ranges or recut
 * results. They also cover plots read from recut tags through a new and an old property mapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelneLia.TorroRex.UI.Infrastructure;
using Xunit;

namespace BelneLia.TorroRex.ServiceHostWrapper.Tests
{
    public class PlotTests
    {
        /// <summary>The sample case with viscosity and paraffins, naphthenes, aromatics per cut in both assays.</summary>
        static VALVARIAService Open(out Guid caseId, string unitSet = "SI")
        {
            var service = TestHost.NewService(out var folder, unitSet);
            var path = Path.Combine(folder, "plots.json");
            // string.Replace swaps every occurrence, so both assays' Sulfur entries get the four
            // extra properties inserted in front of them; the Description's plain "Sulfur" key has
            // no "Name" and is left alone.
            File.WriteAllText(path, TestHost.SampleCase.Replace("{\"Name\":\"Sulfur\"", "{\"Name\":\"Viscosity\",\"Values\":[1,4,300]},{\"Name\":\"Paraffins\",\"Values\":[60,40,20]}," +
                "{\"Name\":\"Naphthenes\",\"Values\":[30,35,30]},{\"Name\":\"Aromatics\",\"Values\":[10,25,50]},{\"Name\":\"Sulfur\""));
            caseId = service.OpenCaseFile(path);
            return service;
        }

        /// <summary>
        /// Rounding to four places lets exact literals match results carrying floating-point noise,
        /// such as 0.73 from 730 / 1000.
        /// </summary>
        static double[] Xs(PlotSeries s) => s.Points.Select(p => Math.Round(p.X, 4)).ToArray();
        static double[] Ys(PlotSeries s) => s.Points.Select(p => Math.Round(p.Y, 4)).ToArray();
        /// <summary>
        /// Single throws when the name is missing or repeated, so each lookup also asserts that
        /// exactly one series has that name.
        /// </summary>
        static PlotSeries Named(PlotData data, string name) => data.Series.Single(s => s.Name == name);

        [Theory]
        [InlineData(PlotType.CutYield, null, null, "Brent", new[] { 105.0, 265, 525 }, new[] { 25.0, 35, 40 })]
        [InlineData(PlotType.PropProfCut, "StdLiquidDensity", "g/cm3", "Brent StdLiquidDensity", new[] { 12.5, 42.5, 80 }, new[] { 0.73, 0.84, 0.95 })]
        [InlineData(PlotType.CumulativeDistillationAssay, null, null, "Brent", new[] { 30.0, 180, 350, 700 }, new[] { 0.0, 25, 60, 100 })]
        [InlineData(PlotType.ViscosityTemperatureProfPlot, null, null, "Brent Viscosity", new[] { 105.0, 265, 525 }, new[] { 1.0, 4, 300 })]
        [InlineData(PlotType.CutVisPlot, null, null, "Brent Viscosity", new[] { 12.5, 42.5, 80 }, new[] { 1.0, 4, 300 })]
        [InlineData(PlotType.PNAProf, null, null, "Brent Aromatics", new[] { 105.0, 265, 525 }, new[] { 10.0, 25, 50 })]
        [InlineData(PlotType.CutPropertyProf, "Sulfur", "ppmwt", "Brent Sulfur", new[] { 105.0, 525 }, new[] { 200.0, 11000 })]
        [InlineData(PlotType.MCMoldistResultProf, null, null, "Brent", new[] { 105.0, 440 }, new[] { 25.0, 75 })]
        [InlineData(PlotType.MCProbabilityProf, null, null, "Brent", new[] { 105.0, 440 }, new[] { 0.25, 0.75 })]
        public void GetPlotDataWorksOutEachAssaysPoints(PlotType type, string property, string unit, string series, double[] x, double[] y)
        {
            var service = Open(out var caseId);
            var ids = service.GetAllAssayInCase(caseId);
            // Relies on the MC plot types sorting after the others in PlotType. Segments L 30-180
            // and H 180-700 give Brent the yields 25 and 35 + 40 = 75 at midpoints 105 and 440.
            var parameters = type >= PlotType.MCMoldistResultProf ? new List<MCSegmentObject> { new MCSegmentObject { Name = "L", Start = 30, End = 180 }, new MCSegmentObject { Name = "H", Start = 180, End = 700 } }
                : property == null ? null : (object)new List<PlotProperty> { new PlotProperty { Property = property, Unit = unit } };
            // Ids are passed in reverse, and the series follow that order, which is why Arab comes
            // before Brent in the next assertion.
            var data = service.GetPlotData(caseId, type, new List<Guid> { ids[1], ids[0] }, parameters);
            Assert.Equal(new[] { "Arab", "Brent" }, data.Series.Select(s => s.Name.Split(' ')[0]).Distinct());
            // Cut x values are temperature midpoints, e.g. (30 + 180) / 2 = 105. Profile x values
            // are mid-percent, e.g. (25 + 60) / 2 = 42.5. Sulfur 0.02 wt% becomes 200 ppmwt, and
            // Brent's null Diesel sulfur drops that point.
            Assert.Equal(x, Xs(Named(data, series)));
            Assert.Equal(y, Ys(Named(data, series)));
        }

        [Fact]
        public void GetPlotDataDefaultsToTheFirstTwoAssaysAndDensityInKgPerM3()
        {
            var service = Open(out var caseId, "Metric");
            // With null ids the first two assays are used, and with null properties the density
            // series is plotted.
            var data = service.GetPlotData(caseId, PlotType.CutPropertyProf, null, null);
            Assert.Equal(new[] { "Brent StdLiquidDensity", "Arab Light StdLiquidDensity" }, data.Series.Select(s => s.Name));
            Assert.Equal(new[] { 730.0, 840, 950 }, Ys(data.Series[0]));
            // Metric shows temperature in kelvin: 105 + 273.15 = 378.15.
            Assert.Equal(new[] { 378.15, 538.15, 798.15 }, Xs(data.Series[0]));
            var summary = service.GetAssaysSummaryTableModel(caseId);
            // RowData[5] is the sulfur column; Brent's 0.4 wt% appears as the fraction 0.004.
            Assert.Equal(("Sulfur (fraction)", "0.004"), (summary.Rows[0].RowData[5], summary.Rows[1].RowData[5]));
        }

        [Fact]
        public void VolumeBasisSettingTurnsWeightYieldsIntoVolumeYields()
        {
            var service = Open(out var caseId);
            var data = service.GetPlotData(caseId, PlotType.CutYield, null, null, "{\"Basis\":\"Volume\"}");
            // Each cut's weight yield divided by its density gives a relative volume; normalising
            // to 100 gives Naphtha 0.03425 / 0.11802, about 29.02%.
            var volumes = new[] { 25 / 730.0, 35 / 840.0, 40 / 950.0 };
            Assert.Equal(volumes.Select(v => Math.Round(100 * v / volumes.Sum(), 4)), Ys(data.Series[0]));
        }

        static VALVARIARecuttingResult R(string tower, string cut, double t0, double t1, string tag, double value) =>
            new VALVARIARecuttingResult { CrudeName = "BRT", TowerName = tower, CutName = cut, InitialTemperature = t0, FinalTemperature = t1, PropTag = tag, Value = value };

        /// <summary>
        /// Tower T1 has LN and HV cuts carrying both SPG and SUL tags, while T2 has only a VR cut
        /// carrying SPG.
        /// </summary>
        static VALVARIARecuttingResultList Recut() => new VALVARIARecuttingResultList { BranchName = "B1", Results = {
            R("T1", "LN", 30, 180, "SPG", 735), R("T1", "HV", 180, 700, "SPG", 905), R("T1", "LN", 30, 180, "SUL", 0.03), R("T1", "HV", 180, 700, "SUL", 0.8), R("T2", "VR", 350, 700, "SPG", 960) } };

        static VALVARIAServiceMapping NewMapping() => new VALVARIAServiceMapping { BranchName = "B1", Crudes = { new VALVARIACrudeMapping { CrudeName = "BRT", AssayName = "Brent" } },
            Properties = { new VALVARIAPropertyMapping { PIMSPropertyCode = "SPG", PropertyName = "StdLiquidDensity" } } };

        /// <summary>
        /// Maps SPG to Sulfur as well, so the test that reads through both mappings can show that
        /// the new mapping's SPG entry is preferred.
        /// </summary>
        static VALVARIAServiceMapping OldMapping() => new VALVARIAServiceMapping { BranchName = "B1", Properties = {
            new VALVARIAPropertyMapping { PIMSPropertyCode = "SUL", PropertyName = "Sulfur" }, new VALVARIAPropertyMapping { PIMSPropertyCode = "SPG", PropertyName = "Sulfur" } } };

        [Fact]
        public void OverlapPlotSplitsOrBlendsOverlappingRanges()
        {
            var service = Open(out var caseId);
            var ranges = new Dictionary<string, List<string>> { { "Light", new List<string> { "30", "200" } }, { "Heavy", new List<string> { "160", "700" } } };
            // Ranges overlap at 160-200. The sharp split cuts at the overlap midpoint 180, so
            // Brent's Light yield is its cumulative 25% at 180, and Arab's is 20%.
            var sharp = service.GetOverlapPlotData(caseId, PlotType.CutQuality, null, ranges, true, null, "B1");
            Assert.Equal(new[] { 115.0, 430 }, Xs(sharp.Series[0]));
            Assert.Equal(new[] { 25.0, 75 }, Ys(sharp.Series[0]));
            Assert.Equal(new[] { 20.0, 80 }, Ys(sharp.Series[1]));
            // Brent's 160-200 C overlap shared linearly: 21.6667 below it, plus 2.5 and 1.0294 of it to Light.
            Assert.Equal(new[] { 25.1961, 74.8039 }, Ys(service.GetOverlapPlotData(caseId, PlotType.CutQuality, null, ranges, false, null, "B1").Series[0]));
            // With no ranges, the points come from the recut list's cuts across both towers,
            // labelled by cut name.
            var fromRecut = service.GetOverlapPlotData(caseId, PlotType.CutQuality, null, null, true, Recut(), "B1").Series[0];
            Assert.Equal(new[] { "LN", "HV", "VR" }, fromRecut.Points.Select(p => p.Label));
            // Only quality plots support overlaps; CutYield gives null.
            Assert.Null(service.GetOverlapPlotData(caseId, PlotType.CutYield, null, ranges, true, null, "B1"));
            service.DeleteAssay(caseId, service.GetAllAssayInCase(caseId)[1]);
            // After the second assay is deleted, only Brent's series remains.
            Assert.Equal(new[] { 25.0, 75 }, Ys(service.GetOverlapPlotData(caseId, PlotType.CutQuality, null, ranges, true, null, "B1").Series.Single()));
        }

        [Fact]
        public void PimsCutQualityAveragesAssayPropertiesOverTheTowerCuts()
        {
            var service = Open(out var caseId);
            var properties = new List<PlotProperty> { new PlotProperty { Property = "StdLiquidDensity", Unit = "kg/m3" }, new PlotProperty { Property = "Sulfur", Unit = "wt%" } };
            // SelectedTower T1 keeps only LN and HV. HV spans Diesel and Residue, so on volume
            // basis its density is mass 75 divided by the summed cut volumes.
            var data = service.GetPlotDataFromPims(caseId, PlotType.CutQuality, null, properties, NewMapping(), OldMapping(), Recut(), "{\"Basis\":\"Volume\",\"SelectedTower\":\"T1\"}");
            Assert.Equal(new[] { "LN", "HV" }, Named(data, "Brent StdLiquidDensity").Points.Select(p => p.Label));
            Assert.Equal(new[] { 730, Math.Round(75 / (35 / 840.0 + 40 / 950.0), 4) }, Ys(Named(data, "Brent StdLiquidDensity")));
            // HV sulfur averages only Residue's 1.1, because Brent's Diesel sulfur is null.
            Assert.Equal(new[] { 0.02, 1.1 }, Ys(Named(data, "Brent Sulfur")));
            // Only BRT is mapped, to Brent, so Arab Light gets an empty series.
            Assert.Empty(Named(data, "Arab Light Sulfur").Points);
        }

        [Fact]
        public void PimsReCutProfileReadsResultTagsThroughTheNewThenTheOldMapping()
        {
            var service = Open(out var caseId);
            var properties = new List<PlotProperty> { new PlotProperty { Property = "StdLiquidDensity", Unit = "g/cm3" }, new PlotProperty { Property = "Sulfur", Unit = "ppmwt" } };
            var data = service.GetPlotDataFromPims(caseId, PlotType.PropProfReCut, null, properties, NewMapping(), OldMapping(), Recut());
            // Without a tower setting, T2's VR (350-700, midpoint 525) is included.
            Assert.Equal(new[] { 105.0, 440, 525 }, Xs(Named(data, "Brent StdLiquidDensity")));
            Assert.Equal(new[] { 0.735, 0.905, 0.96 }, Ys(Named(data, "Brent StdLiquidDensity")));
            // SUL reaches Sulfur only through the old mapping: 0.03 and 0.8 wt% become 300 and
            // 8000 ppmwt. VR has no SUL tag, so it has no point here.
            Assert.Equal(new[] { 300.0, 8000 }, Ys(Named(data, "Brent Sulfur")));
            Assert.Empty(Named(data, "Arab Light StdLiquidDensity").Points);
            Assert.Null(service.GetPlotDataFromPims(caseId, PlotType.CutYield, null, properties, NewMapping(), OldMapping(), Recut()));
        }
    }
}
