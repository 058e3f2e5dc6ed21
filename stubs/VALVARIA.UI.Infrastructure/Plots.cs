// Stand-in for the host application's plot view models. Each gets the assays to plot (and the
// properties, segments, temperature ranges or recut results) with "Initialize", an optional plot
// setting, and answers "GetDataSeriesCollection" with a PlotData worked out from the assay data by
// plain arithmetic: yields by linear interpolation on the distillation curve, averages weighted by
// yield, volume yields through the cuts' standard liquid densities, unit conversion.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using BelneLia.TorroRex.Infrastructure;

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
        public PlotPoint(double x, double y, string label = null) { X = x; Y = y; Label = label; }
        public double X { get; set; }
        public double Y { get; set; }
        /// <summary>The cut, segment or range the point stands for.</summary>
        public string Label { get; set; }
    }

    /// <summary>One curve: an assay's (or an assay's property's) points.</summary>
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

    /// <summary>The plot setting keys the plots read: "Basis" is "Weight" (the default) or "Volume".</summary>
    [DataContract]
    class PlotSetting
    {
        [DataMember] public string Basis { get; set; }
        public bool Volume => string.Equals(Basis, "Volume", StringComparison.OrdinalIgnoreCase);

        public static PlotSetting Read(string json)
        {
            if (string.IsNullOrEmpty(json)) return new PlotSetting();
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                return (PlotSetting)new DataContractJsonSerializer(typeof(PlotSetting)).ReadObject(stream);
        }
    }

    public static partial class HostViewModels
    {
        /// <summary>What a plot was initialized with: its assays, its properties or segments, and its basis.</summary>
        class PlotInput
        {
            public ValvariaDocument Document;
            public List<ValvariaAssay> Assays = new List<ValvariaAssay>();
            public object Items;
            public bool Volume;
            public List<PlotProperty> Properties => Items as List<PlotProperty> ?? new List<PlotProperty> { new PlotProperty { Property = "StdLiquidDensity", Unit = "kg/m3" } };
            public string UnitOf(string property) => Properties.FirstOrDefault(p => p.Property == property)?.Unit;
        }

        static IEnumerable<ValvariaViewModel> CreatePlots(ValvariaDocument document)
        {
            yield return Plot(document, "VALVARIACutYieldPlotViewModel", "Cut Yield", (p, a) => new[] { Series(a.Name,
                a.Cuts.Select(c => new PlotPoint(Mid(p, a, c), Yield(a, c.InitialTemperature, c.FinalTemperature, p.Volume), c.Name))) });
            yield return Plot(document, "VALVARIAPropertyProfileViewModel", "Property Profile", (p, a) => p.Properties.Select(x => CutSeries(p, a, x.Property, x.Unit, true)));
            yield return Plot(document, "VALVARIACutDistillationPlotViewModel", "Cumulative Distillation", (p, a) => new[] { Series(a.Name,
                a.Distillation.OrderBy(d => d.Temperature).Select(d => new PlotPoint(Display(p, a, "Temperature", null, d.Temperature), Cumulative(a, d.Temperature, p.Volume)))) });
            yield return Plot(document, "VALVARIAViscosityTemperaturePlotViewModel", "Viscosity - Temperature", (p, a) => new[] { CutSeries(p, a, "Viscosity", p.UnitOf("Viscosity"), false) });
            yield return Plot(document, "VALVARIACutViscosityPlotViewModel", "Cut Viscosity", (p, a) => new[] { CutSeries(p, a, "Viscosity", p.UnitOf("Viscosity"), true) });
            yield return Plot(document, "AFAMPNAPlotViewModel", "PNA", (p, a) => new[] { "Paraffins", "Naphthenes", "Aromatics" }.Select(x => CutSeries(p, a, x, p.UnitOf(x), false)));
            yield return Plot(document, "VALVARIACutPropertyPlotViewModel", "Cut Property", (p, a) => p.Properties.Select(x => CutSeries(p, a, x.Property, x.Unit, false)));
            yield return Plot(document, "AFAMMCMolDistResultPlotViewModel", "Moldist Result", (p, a) => new[] { SegmentSeries(p, a, false) });
            yield return Plot(document, "AFAMMCSegmentProbabilityPlotViewModel", "Segment Probability", (p, a) => new[] { SegmentSeries(p, a, true) });
            yield return ComplexPlot("VALVARIACutQualityPlotViewModel", r => r.Count == 5 ? OverlapPlot(document, r) : CutQualityPlot(document, r));
            yield return ComplexPlot("VALVARIAReCutPropertyProfileViewModel", r => ReCutPlot(document, r));
        }

        /// <summary>A plot initialized with a VALVARIACommandGeneralResult: Parameter the assay uuids, Result its properties or segments.</summary>
        static ValvariaViewModel Plot(ValvariaDocument document, string type, string title, Func<PlotInput, ValvariaAssay, IEnumerable<PlotSeries>> series)
        {
            var vm = new ValvariaViewModel(type);
            var input = new PlotInput { Document = document };
            vm.On("Initialize", arg =>
            {
                var r = (VALVARIACommandGeneralResult)arg;
                input = new PlotInput { Document = document, Assays = PlotAssays(document, r.Parameter), Items = r.Result };
            });
            vm.On("SetPlotSetting", arg => input.Volume = PlotSetting.Read(arg as string).Volume);
            vm.Answer("GetDataSeriesCollection", _ => new PlotData { Title = title, Series = input.Assays.SelectMany(a => series(input, a)).ToList() });
            return vm;
        }

        /// <summary>A plot initialized with positional parameters; its data goes into Results[0].</summary>
        static ValvariaViewModel ComplexPlot(string type, Func<List<object>, PlotData> build)
        {
            var vm = new ValvariaViewModel(type);
            PlotData data = null;
            vm.On("Initialize", arg => data = build(((VALVARIACommandComplexResult)arg).Parameters));
            vm.On("GetDataSeriesCollection", arg => { if (data != null) ((VALVARIACommandComplexResult)arg).Results.Add(data); });
            return vm;
        }

        static List<ValvariaAssay> PlotAssays(ValvariaDocument document, object ids) =>
            (ids as IEnumerable<Guid> ?? Enumerable.Empty<Guid>()).Select(id => document.GetAssayViewModelByUUID(id)?.GetDataObject() as ValvariaAssay).Where(a => a != null).ToList();

        static PlotSeries Series(string name, IEnumerable<PlotPoint> points) => new PlotSeries { Name = name, Points = points.ToList() };

        /// <summary>A stored value in the named unit (through the unit table), else in the display unit of the assay's case.</summary>
        static double Display(PlotInput p, ValvariaAssay a, string property, string unit, double value)
        {
            var named = ValvariaUnitTable.Instance.FindDimension(DimensionOf(property) ?? string.Empty)?.Values.FirstOrDefault(u => u.Name == unit);
            if (named != null) return named.ConvertSIToThis(value);
            var c = CaseOf(p.Document, a);
            return c == null ? value : ToDisplay(c, property, value);
        }

        static double Mid(PlotInput p, ValvariaAssay a, AssayCut c) => Display(p, a, "Temperature", null, (c.InitialTemperature + c.FinalTemperature) / 2);

        /// <summary>A property per cut against the cut's mid temperature, or against its mid percent distilled on the plot's basis.</summary>
        static PlotSeries CutSeries(PlotInput p, ValvariaAssay a, string property, string unit, bool byPercent)
        {
            var row = a.FindProperty(property);
            return Series(a.Name + " " + property, a.Cuts.Select((c, i) => (c, v: row?.Values.ElementAtOrDefault(i))).Where(x => x.v.HasValue).Select(x => new PlotPoint(
                byPercent ? (Cumulative(a, x.c.InitialTemperature, p.Volume) + Cumulative(a, x.c.FinalTemperature, p.Volume)) / 2 : Mid(p, a, x.c),
                Display(p, a, property, unit, x.v.Value), x.c.Name)));
        }

        /// <summary>Per segment (the assay's cuts when none are given): its yield, or its share of all the segments' yield.</summary>
        static PlotSeries SegmentSeries(PlotInput p, ValvariaAssay a, bool probability)
        {
            var segments = p.Items as List<MCSegmentObject> ?? a.Cuts.Select(c => new MCSegmentObject { Name = c.Name, Start = c.InitialTemperature, End = c.FinalTemperature }).ToList();
            var total = segments.Sum(s => a.YieldBetween(s.Start, s.End));
            return Series(a.Name, segments.Select(s => new PlotPoint(Display(p, a, "Temperature", null, (s.Start + s.End) / 2),
                a.YieldBetween(s.Start, s.End) / (probability && total != 0 ? total : 1), s.Name)));
        }

        static double? CutValue(ValvariaAssay a, string property, double t)
        {
            var i = a.Cuts.FindIndex(c => c.InitialTemperature <= t && t <= c.FinalTemperature);
            return i < 0 ? null : a.FindProperty(property)?.Values.ElementAtOrDefault(i);
        }

        /// <summary>
        /// Percent of the crude boiling between t0 and t1, by weight, or by volume: each cut's slice
        /// taken as weight over the cut's standard liquid density, against the whole crude's (its
        /// mass over its volume). A slice without a density keeps its weight share.
        /// </summary>
        static double Yield(ValvariaAssay a, double t0, double t1, bool volume)
        {
            if (!volume) return a.YieldBetween(t0, t1);
            var cuts = a.Cuts.Select(c => (w: a.YieldBetween(c.InitialTemperature, c.FinalTemperature), rho: CutValue(a, "StdLiquidDensity", (c.InitialTemperature + c.FinalTemperature) / 2))).Where(x => x.rho > 0).ToList();
            var crude = cuts.Sum(x => x.w) / cuts.Sum(x => x.w / x.rho.Value);
            var t = a.Cuts.SelectMany(c => new[] { c.InitialTemperature, c.FinalTemperature }).Where(x => x > t0 && x < t1).Concat(new[] { t0, t1 }).Distinct().OrderBy(x => x).ToList();
            double sum = 0;
            for (int i = 1; i < t.Count; i++)
            {
                var rho = CutValue(a, "StdLiquidDensity", (t[i - 1] + t[i]) / 2);
                sum += a.YieldBetween(t[i - 1], t[i]) * (rho > 0 && cuts.Count > 0 ? crude / rho.Value : 1);
            }
            return sum;
        }

        /// <summary>Cumulative percent distilled at a temperature on the basis.</summary>
        static double Cumulative(ValvariaAssay a, double t, bool volume)
        {
            var start = a.Distillation.Count == 0 ? t : a.Distillation.Min(d => d.Temperature);
            return a.PercentAt(start) + Yield(a, start, t, volume);
        }

        /// <summary>
        /// The yield of range i of ranges sorted by initial temperature. Where it overlaps a
        /// neighbour, a sharp separation splits the overlap at its middle; otherwise the material
        /// of the overlap is shared linearly, from all of it at the range's own side to none at the
        /// neighbour's.
        /// </summary>
        static double RangeYield(ValvariaAssay a, List<AssayCut> ranges, int i, bool sharp)
        {
            double lo = ranges[i].InitialTemperature, hi = ranges[i].FinalTemperature;
            var prev = i > 0 && ranges[i - 1].FinalTemperature > lo ? ranges[i - 1].FinalTemperature : (double?)null;
            var next = i + 1 < ranges.Count && ranges[i + 1].InitialTemperature < hi ? ranges[i + 1].InitialTemperature : (double?)null;
            if (sharp) return a.YieldBetween(prev.HasValue ? (lo + prev.Value) / 2 : lo, next.HasValue ? (next.Value + hi) / 2 : hi);
            return a.YieldBetween(prev ?? lo, next ?? hi) + (prev.HasValue ? Ramp(a, lo, prev.Value, true) : 0) + (next.HasValue ? Ramp(a, next.Value, hi, false) : 0);
        }

        /// <summary>The yield between two temperatures times a share rising linearly from 0 to 1 (or falling from 1 to 0) across them.</summary>
        static double Ramp(ValvariaAssay a, double from, double to, bool rising)
        {
            var t = a.Distillation.Select(d => d.Temperature).Where(x => x > from && x < to).Concat(new[] { from, to }).Distinct().OrderBy(x => x).ToList();
            double sum = 0;
            for (int i = 1; i < t.Count; i++)
            {
                var share = ((t[i - 1] + t[i]) / 2 - from) / (to - from);
                sum += (rising ? share : 1 - share) * a.YieldBetween(t[i - 1], t[i]);
            }
            return sum;
        }

        /// <summary>The cuts the recut results name (first temperatures given for each), by initial temperature.</summary>
        static List<AssayCut> RecutCuts(IEnumerable<VALVARIARecuttingResult> results) =>
            (results ?? Enumerable.Empty<VALVARIARecuttingResult>()).GroupBy(x => x.CutName)
                .Select(g => new AssayCut { Name = g.Key, InitialTemperature = g.First().InitialTemperature, FinalTemperature = g.First().FinalTemperature })
                .OrderBy(c => c.InitialTemperature).ToList();

        /// <summary>GetOverlapPlotData: ids, temperature ranges (name → [initial, final]), sharp separation, recut results, branch.
        /// Without ranges, the cuts of the recut results of the branch are taken.</summary>
        static PlotData OverlapPlot(ValvariaDocument document, List<object> r)
        {
            var p = new PlotInput { Document = document, Assays = PlotAssays(document, r[0]) };
            var list = r[3] as VALVARIARecuttingResultList;
            var branch = r[4] as string;
            var ranges = ((r[1] as Dictionary<string, List<string>>)?.Select(x => new AssayCut { Name = x.Key, InitialTemperature = Parse(x.Value[0]), FinalTemperature = Parse(x.Value[1]) })
                ?? RecutCuts(list != null && (branch == null || list.BranchName == null || list.BranchName == branch) ? list.Results : null)).OrderBy(c => c.InitialTemperature).ToList();
            return new PlotData { Title = "Cut Quality", Series = p.Assays.Select(a => Series(a.Name, ranges.Select((c, i) => new PlotPoint(Mid(p, a, c), RangeYield(a, ranges, i, (bool)r[2]), c.Name)))).ToList() };
        }

        /// <summary>The recut results of an assay: those naming it, or naming a crude that the new mapping (else the old one) gives it.</summary>
        static IEnumerable<VALVARIARecuttingResult> Recut(ValvariaAssay a, List<object> r)
        {
            var maps = new[] { r[2], r[3] }.OfType<VALVARIAServiceMapping>().ToList();
            return ((r[4] as VALVARIARecuttingResultList)?.Results ?? new List<VALVARIARecuttingResult>()).Where(x => x.AssayName == a.Name
                || maps.Select(m => m.Crudes.FirstOrDefault(c => c.CrudeName == x.CrudeName)).FirstOrDefault(c => c != null)?.AssayName == a.Name);
        }

        /// <summary>GetPlotDataFromPims, cut quality: ids, properties, new mapping, old mapping, recut results, basis, tower.
        /// Each property of each assay averaged over the cuts of the assay's recut results on the tower.</summary>
        static PlotData CutQualityPlot(ValvariaDocument document, List<object> r)
        {
            var p = new PlotInput { Document = document, Assays = PlotAssays(document, r[0]), Items = r[1], Volume = new PlotSetting { Basis = r[5] as string }.Volume };
            var tower = r[6] as string;
            return new PlotData { Title = "Cut Quality", Series = p.Assays.SelectMany(a =>
            {
                var cuts = RecutCuts(Recut(a, r).Where(x => string.IsNullOrEmpty(tower) || x.TowerName == tower));
                return p.Properties.Select(x => Series(a.Name + " " + x.Property, cuts.Select(c => (c, v: a.ValueOver(x.Property, c.InitialTemperature, c.FinalTemperature, (u, v) => Yield(a, u, v, p.Volume))))
                    .Where(c => c.v.HasValue).Select(c => new PlotPoint(Mid(p, a, c.c), Display(p, a, x.Property, x.Unit, c.v.Value), c.c.Name))));
            }).ToList() };
        }

        /// <summary>GetPlotDataFromPims, recut property profile: ids, properties, new mapping, old mapping, recut results.
        /// Each property's recut values per cut, a result's tag read through the new mapping, else the old one.</summary>
        static PlotData ReCutPlot(ValvariaDocument document, List<object> r)
        {
            var p = new PlotInput { Document = document, Assays = PlotAssays(document, r[0]), Items = r[1] };
            var maps = new[] { r[2], r[3] }.OfType<VALVARIAServiceMapping>().ToList();
            string PropertyOf(string tag) => maps.Select(m => m.Properties.FirstOrDefault(x => x.PIMSPropertyCode == tag)).FirstOrDefault(x => x != null)?.PropertyName;
            return new PlotData { Title = "Recut Property Profile", Series = p.Assays.SelectMany(a => p.Properties.Select(x => Series(a.Name + " " + x.Property,
                Recut(a, r).Where(v => PropertyOf(v.PropTag) == x.Property).OrderBy(v => v.InitialTemperature)
                    .Select(v => new PlotPoint(Display(p, a, "Temperature", null, (v.InitialTemperature + v.FinalTemperature) / 2), Display(p, a, x.Property, x.Unit, v.Value), v.CutName))))).ToList() };
        }
    }
}
