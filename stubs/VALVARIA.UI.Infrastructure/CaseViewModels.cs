// Stand-in for the host application's case and assay view models: the tree of a case and the plain
// commands on its data (store, look up, copy, remove, convert units, simple arithmetic).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public static partial class HostViewModels
    {
        public const string AssayType = "VALVARIAAssayViewModel";
        public const string AssaysType = "VALVARIAAssaysViewModel";
        static readonly string[] DescriptionItems = { "Country", "Region", "Comment", "API", "Sulfur", "FromSource", "CharacterizedBy" };
        static readonly List<string> DefaultSummaryItems = new List<string> { "Country", "Region", "API", "Sulfur" };

        internal static string Format(double value) => value.ToString("0.####", CultureInfo.InvariantCulture);
        internal static string Format(double? value) => value.HasValue ? Format(value.Value) : string.Empty;
        internal static double Parse(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        public static ValvariaViewModel CreateCase(ValvariaDocument document, ValvariaCase valvariaCase)
        {
            var caseVm = new ValvariaViewModel("VALVARIACaseViewModel", valvariaCase.Name, valvariaCase);
            var assays = caseVm.Add(new ValvariaViewModel(AssaysType, "Assays", valvariaCase));
            caseVm.Refresh = () =>
            {
                var known = assays.Children.Cast<ValvariaViewModel>().ToList();
                assays.Children.Clear();
                foreach (var assay in valvariaCase.Assays)
                    assays.Add(known.FirstOrDefault(vm => vm.Data == assay) ?? CreateAssay(document, valvariaCase, assay));
            };
            caseVm.Refresh();
            AddAssaysCommands(document, valvariaCase, caseVm, assays);
            return caseVm;
        }

        static List<string> SummaryItems(ValvariaCase c) => c.SummaryItems ?? (c.SummaryItems = new List<string>(DefaultSummaryItems));

        /// <summary>A summary cell: a description field, or a property's whole-crude value (cut values weighted by cut yield).</summary>
        static string SummaryValue(ValvariaCase c, ValvariaAssay assay, string item)
        {
            var property = typeof(AssayDescription).GetProperty(item);
            if (property != null)
            {
                var field = property.GetValue(assay.Description);
                return field is double d ? Format(ToDisplay(c, item, d)) : Convert.ToString(field, CultureInfo.InvariantCulture);
            }
            var value = WholeCrudeValue(assay, item);
            return value.HasValue ? Format(ToDisplay(c, item, value.Value)) : string.Empty;
        }

        internal static double? WholeCrudeValue(ValvariaAssay assay, string propertyName, IList<AssayProperty> properties = null)
        {
            var row = (properties ?? assay.Properties).FirstOrDefault(p => p.Name == propertyName);
            if (row == null) return null;
            double sum = 0, weight = 0;
            for (int i = 0; i < assay.Cuts.Count && i < row.Values.Count; i++)
            {
                if (!row.Values[i].HasValue) continue;
                var w = Math.Max(assay.YieldBetween(assay.Cuts[i].InitialTemperature, assay.Cuts[i].FinalTemperature), 0);
                if (w == 0) w = 1e-9;
                sum += w * row.Values[i].Value;
                weight += w;
            }
            return weight == 0 ? (double?)null : sum / weight;
        }

        public static TableModel SummaryTable(ValvariaCase c)
        {
            var items = SummaryItems(c);
            var table = new TableModel();
            table.Rows.Add(new TableRow(new[] { "Name", "Status" }.Concat(items.Select(i => WithUnit(c, i)))));
            foreach (var assay in c.Assays)
                table.Rows.Add(new TableRow(new[] { assay.Name, assay.Description.Status.ToString() }.Concat(items.Select(i => SummaryValue(c, assay, i)))));
            return table;
        }

        static void AddAssaysCommands(ValvariaDocument document, ValvariaCase c, ValvariaViewModel caseVm, ValvariaViewModel assays)
        {
            var selected = new List<IValvariaViewModel>();
            string method = "CharacterMatchWholeCrude";
            TableModel built = null;
            assays.Build = () => { caseVm.Refresh(); built = SummaryTable(c); };
            assays.Text(null, () => (built ?? SummaryTable(c)).ToString());
            assays.Answer("ExportTableModel", _ => SummaryTable(c));
            assays.Answer("GetAssayDescriptionDisplaySetting", _ =>
                DescriptionItems.Select(i => new VALVARIAAssayDescriptionInfo { Name = i, IsDisplay = SummaryItems(c).Contains(i) }).ToList());
            assays.On("SetAssayDescriptionDisplaySetting", arg =>
            {
                var r = (VALVARIACommandGeneralResult)arg;
                var items = SummaryItems(c);
                items.RemoveAll(i => DescriptionItems.Contains(i));
                var shown = ((List<VALVARIAAssayDescriptionInfo>)r.Result).Where(i => i.IsDisplay).Select(i => i.Name);
                items.InsertRange(Math.Max(0, Math.Min((int)r.Parameter, items.Count)), shown);
                c.IsDirty = true;
            });
            assays.On("SetCutPropertyDisplaySetting", arg =>
            {
                var r = (VALVARIACommandGeneralResult)arg;
                var items = SummaryItems(c);
                items.Insert(Math.Max(0, Math.Min((int)r.Parameter, items.Count)), (string)r.Result);
                c.IsDirty = true;
            });
            assays.On("EditCutPropertyDisplaySetting", arg =>
            {
                var r = (VALVARIACommandGeneralResult)arg;
                SummaryItems(c)[(int)r.Parameter] = (string)r.Result;
                c.IsDirty = true;
            });
            assays.On("RemoveColumnInAssaysSummary", arg => { SummaryItems(c).RemoveAt((int)arg); c.IsDirty = true; });
            assays.On("SelectAssay", arg => { selected = ((IEnumerable<IValvariaViewModel>)arg ?? Enumerable.Empty<IValvariaViewModel>()).ToList(); });
            assays.Text("SelectAssay", () => string.Join(";", selected.Select(vm => vm.Name + ":" + ((ValvariaAssay)vm.GetDataObject()).Description.Status)));
            assays.On("SetAssayCharacterizeMethod", arg => method = (string)arg);
            assays.On("CharacterMatchCut", _ => { foreach (var vm in selected) Characterize(c, (ValvariaAssay)vm.GetDataObject(), "CharacterMatchCut"); });
            assays.On("CharacterMatchWholeCrude", _ => { foreach (var vm in selected) Characterize(c, (ValvariaAssay)vm.GetDataObject(), "CharacterMatchWholeCrude"); });
        }

        static ValvariaViewModel CreateAssay(ValvariaDocument document, ValvariaCase c, ValvariaAssay assay)
        {
            var vm = new ValvariaViewModel(AssayType, assay.Name, assay);
            vm.Answer("Copy", _ =>
            {
                var copy = assay.Copy(FreeName(c, assay.Name));
                c.Assays.Insert(c.Assays.IndexOf(assay) + 1, copy);
                c.IsDirty = true;
                document.CaseViewModelOf(c).UpdateChildren();
                return document.GetAssayViewModelByUUID(copy.uuid).DataId;
            });
            vm.On("Delete", _ =>
            {
                c.Assays.Remove(assay);
                c.IsDirty = true;
                document.CaseViewModelOf(c).UpdateChildren();
            });
            vm.On("Rename", arg => { assay.Name = vm.Name = (string)arg; c.IsDirty = true; });
            vm.Answer("ExportAssaySummary", _ => new AssaySummary
            {
                Name = assay.Name, Status = assay.Description.Status.ToString(), FromSource = assay.Description.FromSource,
                CharacterizedBy = assay.Description.CharacterizedBy, Country = assay.Description.Country, Region = assay.Description.Region,
                Comment = assay.Description.Comment, API = assay.Description.API, Sulfur = assay.Description.Sulfur,
            });
            vm.On("ChangeAssaySummary", arg =>
            {
                var r = (VALVARIACommandGeneralResult)arg;
                foreach (var name in (List<string>)r.Parameter)
                {
                    var source = typeof(AssaySummary).GetProperty(name);
                    if (name == "Name") { assay.Name = vm.Name = (string)source.GetValue(r.Result); continue; }
                    var target = typeof(AssayDescription).GetProperty(name);
                    if (source != null && target != null && target.PropertyType == source.PropertyType) target.SetValue(assay.Description, source.GetValue(r.Result));
                }
                c.IsDirty = true;
            });
            vm.On("CharacterMatchWholeCrude", _ => Characterize(c, assay, "CharacterMatchWholeCrude"));
            vm.On("CharacterMatchCut", _ => Characterize(c, assay, "CharacterMatchCut"));
            vm.Text("AssayStatus", () => StatusLine(c, assay));
            AddBlendCommands(document, c, assay, vm);
            AddAssayChildren(document, c, assay, vm);
            return vm;
        }

        internal static string FreeName(ValvariaCase c, string name)
        {
            for (int i = 1; ; i++)
                if (c.FindAssay(name + " - " + i) == null) return name + " - " + i;
        }

        internal static string StatusLine(ValvariaCase c, ValvariaAssay assay) =>
            string.Format(CultureInfo.InvariantCulture, "{0}: {1}, {2} cuts, {3} properties, {4} distillation points, {5} light ends{6}",
                assay.Name, assay.Description.Status, assay.Cuts.Count, assay.Properties.Count, assay.Distillation.Count, assay.LightEnds.Count,
                assay.CharacterizeMethod == null ? string.Empty : ", characterized by " + assay.CharacterizeMethod);

        // Units: property values are stored in the first (SI) unit of their dimension and shown in the case's unit set.
        internal static string DimensionOf(string propertyName) =>
            propertyName == "Temperature" ? "Temperature" : (ValvariaPropertyListOwner.Current?.FindProperty(propertyName) as ValvariaProperty)?.UnitDimensionName;

        /// <summary>The unit a property is shown in: its dimension's unit in the case's unit set, or null.</summary>
        static IValvariaUnitValue DisplayUnit(ValvariaCase c, string propertyName)
        {
            var dimension = DimensionOf(propertyName);
            return dimension == null ? null : c.CurrentUnits?.GetUnitValueForDimension(dimension);
        }

        internal static string WithUnit(ValvariaCase c, string propertyName)
        {
            var unit = DisplayUnit(c, propertyName);
            return unit == null ? propertyName : propertyName + " (" + unit.Name + ")";
        }

        internal static double ToDisplay(ValvariaCase c, string propertyName, double value) =>
            DisplayUnit(c, propertyName)?.ConvertSIToThis(value) ?? value;

        internal static double FromDisplay(ValvariaCase c, string propertyName, double value) =>
            DisplayUnit(c, propertyName)?.ConvertToSI(value) ?? value;
    }

    /// <summary>The property list of the running host, so unit lookups by property name need no container.</summary>
    public static class ValvariaPropertyListOwner
    {
        public static IValvariaPropertyList Current { get; set; }
    }
}
