// Stand-in for the host application's view models that the project resolves by name: library
// views and filters, property and component managers, blends. Plots, import and download are in
// their own files beside this one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.Utility;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public static partial class HostViewModels
    {
        public static IEnumerable<ValvariaViewModel> CreateNamed(ValvariaDocument document)
        {
            yield return new VALVARIAAssayLibraryManagerViewModel(document);
            yield return document.PropertyFilterViewModel;
            yield return document.PropertyManagerViewModel;
            yield return CreateComponentManager(document);
            yield return CreateBlends(document);
            yield return CreateDownload(document);
            foreach (var plot in CreatePlots(document)) yield return plot;
        }

        // Libraries.
        public static ValvariaViewModel CreateLibrary(ValvariaDocument document)
        {
            var library = new ValvariaViewModel("VALVARIALibraryViewModel", "Libraries");
            var summary = library.Add(new ValvariaViewModel("VALVARIAAssayLibrarySummaryViewModel", "Library Summary"));
            library.Add(document.PropertyManagerViewModel);
            summary.Refresh = () =>
            {
                summary.Children.Clear();
                foreach (var lib in document.LibraryManager.Libraries)
                {
                    var item = summary.Add(new ValvariaViewModel("VALVARIAAssayLibrarySummaryItemViewModel", lib.Name, lib));
                    item.Answer("ExportTableModel", _ => SummaryTable(lib.Load()));
                }
            };
            summary.Refresh();
            VALVARIALibraryConfiguration.Changed += summary.Refresh;
            return library;
        }

        static IEnumerable<(string Library, ValvariaAssay Assay)> LibraryAssays(ValvariaDocument document, string selected) =>
            document.LibraryManager.Libraries.Where(l => selected == VALVARIABasicScreensResource.TextAllLibrarySource || l.Name == selected)
                .SelectMany(l => l.Load().Assays.Select(a => (l.Name, a))).ToList();

        /// <summary>A filterable property: its whole-crude range over the library assays, in stored units.</summary>
        public class FilterItem
        {
            public string Property { get; set; }
            public double Minimum { get; set; }
            public double Maximum { get; set; }
        }

        static double? FilterValue(ValvariaAssay assay, string property) => WholeCrudeValue(assay, property);

        internal static void AddLibraryManagerCommands(VALVARIAAssayLibraryManagerViewModel vm)
        {
            var document = vm.Document;
            vm.Answer("RegionAndCountry", _ => LibraryAssays(document, vm.SelectedLibrary)
                .Where(x => !string.IsNullOrEmpty(x.Assay.Description.Region))
                .GroupBy(x => x.Assay.Description.Region)
                .ToDictionary(g => g.Key, g => g.Select(x => x.Assay.Description.Country).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList()));
            vm.Answer("GetFilterItemsInfo", _ =>
            {
                var assays = LibraryAssays(document, vm.SelectedLibrary).Select(x => x.Assay).ToList();
                return assays.SelectMany(a => a.Properties.Select(p => p.Name)).Distinct()
                    .Select(p => new { p, values = assays.Select(a => FilterValue(a, p)).Where(v => v.HasValue).Select(v => v.Value).ToList() })
                    .Where(x => x.values.Count > 0)
                    .Select(x => new FilterItem { Property = x.p, Minimum = x.values.Min(), Maximum = x.values.Max() }).ToList();
            });
            vm.Answer("ExportTableModel", _ =>
            {
                var items = document.FilterItems;
                var table = new TableModel();
                var units = items.Select((item, i) => UnitNamed(item.Property, i < vm.DisplayUnits.Count ? vm.DisplayUnits[i] : null)).ToList();
                table.Rows.Add(new TableRow(new[] { "Name", "Library" }.Concat(items.Select((item, i) => units[i] == null ? item.Property : item.Property + " (" + units[i].Name + ")"))));
                foreach (var (library, assay) in LibraryAssays(document, vm.SelectedLibrary).Where(x => vm.FilteredAssays.Contains(x.Assay, AssayIdComparer.Instance)))
                    table.Rows.Add(new TableRow(new[] { assay.Name, library }.Concat(items.Select((item, i) =>
                    {
                        var value = FilterValue(assay, item.Property);
                        return value.HasValue ? Format(units[i] == null ? value.Value : units[i].ConvertSIToThis(value.Value)) : string.Empty;
                    }))));
                return table;
            });
        }

        static IValvariaUnitValue UnitNamed(string property, string unit)
        {
            var dimension = ValvariaUnitTable.Instance.FindDimension(DimensionOf(property) ?? string.Empty);
            return dimension?.Values.FirstOrDefault(u => u.Name == unit) ?? dimension?.Values.First();
        }

        internal static void ApplyLibraryFilter(VALVARIAAssayLibraryManagerViewModel vm) =>
            vm.FilteredAssays = LibraryAssays(vm.Document, vm.SelectedLibrary).Select(x => x.Assay).Where(a => vm.Document.FilterItems.All(item =>
            {
                var value = FilterValue(a, item.Property);
                return !value.HasValue || (value.Value >= item.Minimum - 1e-9 && value.Value <= item.Maximum + 1e-9);
            })).ToList();

        class AssayIdComparer : IEqualityComparer<ValvariaAssay>
        {
            public static readonly AssayIdComparer Instance = new AssayIdComparer();
            public bool Equals(ValvariaAssay x, ValvariaAssay y) => x.uuid == y.uuid;
            public int GetHashCode(ValvariaAssay obj) => obj.uuid.GetHashCode();
        }

        public static ValvariaViewModel CreatePropertyFilter(ValvariaDocument document)
        {
            var vm = new ValvariaViewModel("VALVARIAPropertyFilterViewModel", "Property Filter");
            var pending = new List<FilterItem>();
            vm.On("SetFilterItemsInfo", arg => pending = (List<FilterItem>)arg ?? new List<FilterItem>());
            vm.Build = () => document.FilterItems = pending;
            vm.Answer("ExportTableModel", _ =>
            {
                var table = new TableModel();
                foreach (var item in document.FilterItems)
                {
                    var unit = ValvariaUnitTable.Instance.FindUnitSet(null).GetUnitValueForDimension(DimensionOf(item.Property) ?? string.Empty);
                    table.AddRow(item.Property, Format(unit?.ConvertSIToThis(item.Minimum) ?? item.Minimum), Format(unit?.ConvertSIToThis(item.Maximum) ?? item.Maximum), unit?.Name ?? string.Empty);
                }
                return table;
            });
            return vm;
        }

        // Properties.
        static IEnumerable<ValvariaAssay> OpenAssays(ValvariaDocument document) =>
            document.Cases.SelectMany(c => ((ValvariaCase)c.Data).Assays);

        static VALVARIAPropertyData PropertyData(ValvariaDocument document, ValvariaProperty property)
        {
            var cuts = OpenAssays(document).Where(a => a.Properties.Any(p => p.Name == property.Name)).SelectMany(a => a.Cuts).ToList();
            var data = new VALVARIAPropertyData { PropertyName = property.Name, Group = property.GroupName, Dimension = property.UnitDimensionName };
            if (cuts.Count > 0)
            {
                data.Value[0] = cuts.Min(x => x.InitialTemperature);
                data.Value[1] = cuts.Max(x => x.FinalTemperature);
                data.Value[2] = (data.Value[0] + data.Value[1]) / 2;
            }
            if (property.Formula != null) data.Formula = property.Formula.Select(kv => new VALVARIAFormulaTerm { Property = kv.Key, Factor = kv.Value }).ToList();
            return data;
        }

        static ValvariaProperty ApplyFormula(ValvariaProperty property, VALVARIAPropertyData data)
        {
            property.UnitDimensionName = data.Dimension;
            property.Formula = (data.Formula ?? new List<VALVARIAFormulaTerm>()).ToDictionary(t => t.Property, t => t.Factor);
            return property;
        }

        public static ValvariaViewModel CreatePropertyManager(ValvariaDocument document)
        {
            var list = document.PropertyList;
            var vm = new ValvariaViewModel("VALVARIAPropertyManagerViewModel", "Properties");
            vm.Answer("ExportTableModel", _ =>
            {
                var table = new TableModel().AddRow("Group", "Property", "Dimension", "Input");
                foreach (var p in list.All) table.AddRow(p.GroupName, p.Name, p.UnitDimensionName ?? string.Empty, p.IsInput ? "Yes" : "No");
                return table;
            });
            vm.Text("Json", () => "[" + string.Join(",", list.All.Select(p => string.Format("{{\"Group\":\"{0}\",\"Name\":\"{1}\",\"Dimension\":\"{2}\",\"IsFormula\":{3}}}",
                p.GroupName, p.Name, p.UnitDimensionName, p.IsFormula ? "true" : "false"))) + "]");
            vm.Answer("GetPropertyData", name => list.FindProperty((string)name) is ValvariaProperty p ? PropertyData(document, p).ToString() : null);
            vm.Answer("GetPropertyDataInstance", name => list.FindProperty((string)name) is ValvariaProperty p ? PropertyData(document, p) : null);
            vm.Answer("CreateFormulaProperty", arg =>
            {
                var data = (VALVARIAPropertyData)arg;
                if (list.FindProperty(data.PropertyName) != null) return null;
                var property = ApplyFormula(new ValvariaProperty { Name = data.PropertyName, IsInput = false }, data);
                list.AddProperty("User Defined", property);
                return property;
            });
            vm.Answer("UpdateUserProperty", arg =>
            {
                var data = (VALVARIAPropertyData)arg;
                return list.FindProperty(data.PropertyName) is ValvariaProperty p && p.IsFormula ? ApplyFormula(p, data) : null;
            });
            vm.On("UpdateAllAssaysWithProperty", arg =>
            {
                var data = (VALVARIAPropertyData)((VALVARIACommandGeneralResult)arg).Parameter;
                if (!(list.FindProperty(data.PropertyName) is ValvariaProperty property) || !property.IsFormula) return;
                foreach (var caseVm in document.Cases)
                {
                    var c = (ValvariaCase)caseVm.Data;
                    foreach (var assay in c.Assays)
                    {
                        var row = assay.FindProperty(property.Name);
                        if (row == null) assay.Properties.Add(row = new AssayProperty { Name = property.Name });
                        row.Values = Enumerable.Range(0, assay.Cuts.Count).Select(i => FormulaValue(assay, property, i)).ToList();
                        c.IsDirty = true;
                    }
                }
            });
            return vm;
        }

        /// <summary>A formula property's value in a cut: the sum of each term's property value times its factor.</summary>
        static double? FormulaValue(ValvariaAssay assay, ValvariaProperty property, int cut)
        {
            double sum = 0;
            foreach (var term in property.Formula)
            {
                var value = assay.FindProperty(term.Key)?.Values[cut];
                if (!value.HasValue) return null;
                sum += term.Value * value.Value;
            }
            return sum;
        }

        static ValvariaViewModel CreateComponentManager(ValvariaDocument document)
        {
            var vm = new ValvariaViewModel("VALVARIAComponentManagerViewModel", "Components");
            Dictionary<string, List<string>> components = null;
            vm.On("InitializeComponentData", _ =>
            {
                var pure = document.PropertyList.All.Where(p => p.GroupName == "GC Properties").Select(p => p.Name).ToList();
                components = new Dictionary<string, List<string>>
                {
                    { "Pure Components", pure },
                    { "Assay Components", OpenAssays(document).SelectMany(a => a.LightEnds.Select(l => l.Component)).Where(x => !pure.Contains(x)).Distinct().ToList() },
                };
            });
            vm.Answer("GetComponentDic", _ => components);
            return vm;
        }

        // Blends.
        class BlendSpec
        {
            public List<KeyValuePair<ValvariaAssay, double>> Parts = new List<KeyValuePair<ValvariaAssay, double>>();
            public bool IsWeight = true;

            /// <summary>Adds a part from the command's parameters: the assay, then its fraction.</summary>
            public void Add(object arg)
            {
                var r = (VALVARIACommandComplexResult)arg;
                Parts.Add(new KeyValuePair<ValvariaAssay, double>((ValvariaAssay)r.Parameters[0], Convert.ToDouble(r.Parameters[1])));
            }
        }

        static ValvariaViewModel CreateBlends(ValvariaDocument document)
        {
            var vm = new ValvariaViewModel("VALVARIABlendsViewModel", "Blends");
            var spec = new BlendSpec();
            vm.On("AddAssayFraction", arg => spec.Add(arg));
            vm.On("SetFractionType", arg => spec.IsWeight = (bool)arg);
            vm.On("CreateBlendAssay", arg =>
            {
                var r = (VALVARIACommandGeneralResult)arg;
                var c = spec.Parts.Select(p => CaseOf(document, p.Key)).FirstOrDefault(x => x != null);
                if (c == null) { r.Result = JsonResultStringCreator.ResultLastString(false, new List<string> { "No assay fractions" }); return; }
                var name = string.IsNullOrEmpty(r.Parameter as string) ? "Blend" : (string)r.Parameter;
                var blend = Blend(spec, c.FindAssay(name) == null ? name : FreeName(c, name));
                c.Assays.Add(blend);
                c.IsDirty = true;
                document.CaseViewModelOf(c).UpdateChildren();
                spec = new BlendSpec();
                r.Result = BlendResult(document, blend);
            });
            return vm;
        }

        static string BlendResult(ValvariaDocument document, ValvariaAssay blend) =>
            JsonResultStringCreator.ResultAllString(true, new Dictionary<string, List<string>>
            {
                { "Message", new List<string> { blend.Name } },
                { "AssayId", new List<string> { document.GetAssayViewModelByUUID(blend.uuid).DataId.ToString() } },
            });

        static ValvariaCase CaseOf(ValvariaDocument document, ValvariaAssay assay) =>
            document.Cases.Select(c => (ValvariaCase)c.Data).FirstOrDefault(c => c.Assays.Contains(assay));

        static void AddBlendCommands(ValvariaDocument document, ValvariaCase c, ValvariaAssay assay, ValvariaViewModel vm)
        {
            var spec = new BlendSpec();
            vm.On("ClearAssayFraction", _ => spec = new BlendSpec());
            vm.On("UpdateAssayFraction", arg => spec.Add(arg));
            vm.On("SetFractionType", arg => spec.IsWeight = (bool)arg);
            vm.On("UpdateBlendAssay", arg =>
            {
                var r = (VALVARIACommandGeneralResult)arg;
                var blend = Blend(spec, string.IsNullOrEmpty(r.Parameter as string) ? assay.Name : (string)r.Parameter);
                assay.Name = vm.Name = blend.Name;
                assay.Cuts = blend.Cuts;
                assay.Properties = blend.Properties;
                assay.Distillation = blend.Distillation;
                assay.LightEnds = blend.LightEnds;
                assay.BlendFractions = blend.BlendFractions;
                assay.BlendIsWeight = blend.BlendIsWeight;
                assay.CharacterizedProperties = null;
                assay.CharacterizeMethod = null;
                assay.Description.Status = ValvariaAssayStatus.Normal;
                c.IsDirty = true;
                r.Result = BlendResult(document, assay);
            });
        }

        /// <summary>
        /// Mixes the parts: weight fractions are used as they are, volume fractions are turned into
        /// weight through each part's whole-crude standard liquid density. Each cut property is the
        /// average over the parts weighted by the mass of that cut; the distillation curve and the
        /// light ends are weighted by the parts' masses.
        /// </summary>
        static ValvariaAssay Blend(BlendSpec spec, string name)
        {
            var parts = spec.Parts.Select(p => new KeyValuePair<ValvariaAssay, double>(p.Key,
                spec.IsWeight ? p.Value : p.Value * (WholeCrudeValue(p.Key, "StdLiquidDensity") ?? 1))).ToList();
            var total = parts.Sum(p => p.Value);
            var w = parts.ToDictionary(p => p.Key, p => total == 0 ? 0 : p.Value / total);
            var blend = new ValvariaAssay { Name = name, BlendIsWeight = spec.IsWeight, BlendFractions = spec.Parts.ToDictionary(p => p.Key.uuid, p => p.Value) };
            blend.Description.FromSource = "Blend";
            foreach (var cut in parts.SelectMany(p => p.Key.Cuts))
                if (blend.Cuts.All(x => x.Name != cut.Name)) blend.Cuts.Add(new AssayCut { Name = cut.Name, InitialTemperature = cut.InitialTemperature, FinalTemperature = cut.FinalTemperature });
            foreach (var propertyName in parts.SelectMany(p => p.Key.Properties.Select(x => x.Name)).Distinct())
            {
                var row = new AssayProperty { Name = propertyName };
                foreach (var cut in blend.Cuts)
                {
                    double sum = 0, mass = 0;
                    foreach (var part in parts.Select(p => p.Key))
                    {
                        var index = part.Cuts.FindIndex(x => x.Name == cut.Name);
                        var value = index < 0 ? null : part.FindProperty(propertyName)?.Values[index];
                        if (!value.HasValue) continue;
                        var m = w[part] * Math.Max(part.YieldBetween(part.Cuts[index].InitialTemperature, part.Cuts[index].FinalTemperature), 1e-9);
                        sum += m * value.Value;
                        mass += m;
                    }
                    row.Values.Add(mass == 0 ? (double?)null : sum / mass);
                }
                blend.Properties.Add(row);
            }
            foreach (var t in parts.SelectMany(p => p.Key.Distillation.Select(x => x.Temperature)).Distinct().OrderBy(t => t))
                blend.Distillation.Add(new DistillationPoint { Temperature = t, Percent = parts.Sum(p => w[p.Key] * p.Key.PercentAt(t)) });
            foreach (var component in parts.SelectMany(p => p.Key.LightEnds.Select(l => l.Component)).Distinct())
                blend.LightEnds.Add(new LightEnd { Component = component, Value = parts.Sum(p => w[p.Key] * p.Key.LightEnds.Where(l => l.Component == component).Sum(l => l.Value)) });
            blend.Description.Sulfur = parts.Sum(p => w[p.Key] * p.Key.Description.Sulfur);
            blend.Description.API = parts.Sum(p => w[p.Key] * p.Key.Description.API);
            return blend;
        }
    }

    /// <summary>Groups the property list for a display source: all properties, the input ones or the worked-out ones.</summary>
    public static class VALVARIAPropertyFilter
    {
        public static Dictionary<string, List<string>> GetCorrectProperties(VALVARIAPropertyDisplaySource source) =>
            ((ValvariaPropertyList)ValvariaPropertyListOwner.Current).All
                .Where(p => p.GroupName != "User Defined" && (source == VALVARIAPropertyDisplaySource.All || p.IsInput == (source == VALVARIAPropertyDisplaySource.Input)))
                .GroupBy(p => p.GroupName).ToDictionary(g => g.Key, g => g.Select(p => p.Name).ToList());
    }

    /// <summary>Display names of components: a pure component shows its formula beside its name.</summary>
    public class VALVARIAComponentMap
    {
        static readonly Dictionary<string, string> Formulas = new Dictionary<string, string>
        {
            { "Methane", "C1" }, { "Ethane", "C2" }, { "Propane", "C3" }, { "Butane", "C4" }, { "Pentane", "C5" },
        };

        public VALVARIAComponentMap(Unity.IUnityContainer container) { }

        public string GetComponentDisplayNameByName(string name) =>
            name != null && Formulas.TryGetValue(name, out var formula) ? name + " (" + formula + ")" : name;
    }
}

namespace BelneLia.TorroRex.Utility
{
    public class VALVARIAFormulaTerm
    {
        public string Property { get; set; }
        public double Factor { get; set; }
    }

    /// <summary>A property's data: Value[0] initial temperature, Value[1] final temperature, Value[2] target temperature.</summary>
    public class VALVARIAPropertyData
    {
        public string PropertyName { get; set; }
        public string Group { get; set; }
        public string Dimension { get; set; }
        public double[] Value { get; set; } = new double[3];
        public List<VALVARIAFormulaTerm> Formula { get; set; }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "{0} ({1}): {2} - {3} C, target {4} C", PropertyName, Group, Value[0], Value[1], Value[2]);
    }
}
