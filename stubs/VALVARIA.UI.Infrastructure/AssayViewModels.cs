// Stand-in for the host application's assay child view models: input, distillation and light-ends
// tables and their edits, a plain characterization (missing cut values filled by linear
// interpolation over the cut temperatures), flash and blends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public static partial class HostViewModels
    {
        public static TableModel InputTable(ValvariaCase c, ValvariaAssay assay, IList<AssayProperty> properties)
        {
            var table = new TableModel();
            table.Rows.Add(new TableRow(new[] { "Cut" }.Concat(assay.Cuts.Select(x => x.Name))));
            table.Rows.Add(new TableRow(new[] { "Initial " + WithUnit(c, "Temperature") }.Concat(assay.Cuts.Select(x => Format(ToDisplay(c, "Temperature", x.InitialTemperature))))));
            table.Rows.Add(new TableRow(new[] { "Final " + WithUnit(c, "Temperature") }.Concat(assay.Cuts.Select(x => Format(ToDisplay(c, "Temperature", x.FinalTemperature))))));
            foreach (var p in properties)
                table.Rows.Add(new TableRow(new[] { WithUnit(c, p.Name) }.Concat(p.Values.Select(v => v.HasValue ? Format(ToDisplay(c, p.Name, v.Value)) : string.Empty))));
            return table;
        }

        static TableModel DistillationTable(ValvariaCase c, IEnumerable<DistillationPoint> points)
        {
            var table = new TableModel().AddRow("Percent", WithUnit(c, "Temperature"));
            foreach (var p in points) table.AddRow(Format(p.Percent), Format(ToDisplay(c, "Temperature", p.Temperature)));
            return table;
        }

        static TableModel LightEndsTable(IEnumerable<LightEnd> lightEnds)
        {
            var table = new TableModel().AddRow("Component", "wt%");
            foreach (var l in lightEnds) table.AddRow(l.Component, Format(l.Value));
            return table;
        }

        static ValvariaViewModel WithTable(ValvariaViewModel vm, Func<TableModel> table)
        {
            vm.Answer("ExportTableModel", _ => table());
            vm.Text(null, () => table().ToString());
            return vm;
        }

        static void AddAssayChildren(ValvariaDocument document, ValvariaCase c, ValvariaAssay assay, ValvariaViewModel vm)
        {
            var editable = false;
            var input = WithTable(vm.Add(new ValvariaViewModel("VALVARIAInputViewModel", "Input", assay)), () => InputTable(c, assay, assay.Properties));
            input.On("EnableEdit", _ => editable = true);
            input.Answer("UpdateAssayStatusBar", _ => StatusLine(c, assay));
            input.On("ModifyValue", arg => { if (editable) ModifyValue(c, assay, (VALVARIATableEditData)arg); });
            input.On("AddCut", arg =>
            {
                var cut = (VALVARIACutData)arg;
                assay.Cuts.Add(new AssayCut { Name = cut.CutName, InitialTemperature = FromDisplay(c, "Temperature", Parse(cut.LowerTemplerature)), FinalTemperature = FromDisplay(c, "Temperature", Parse(cut.UpperTemperature)) });
                foreach (var p in assay.Properties) p.Values.Add(null);
                c.IsDirty = true;
            });
            input.On("ModifyCut", arg =>
            {
                var cut = (VALVARIACutData)arg;
                var target = assay.Cuts[cut.ColIndex - 1];
                target.Name = cut.CutName;
                target.InitialTemperature = FromDisplay(c, "Temperature", Parse(cut.LowerTemplerature));
                target.FinalTemperature = FromDisplay(c, "Temperature", Parse(cut.UpperTemperature));
                c.IsDirty = true;
            });
            input.On("RemoveCut", arg =>
            {
                var index = (int)arg - 1;
                assay.Cuts.RemoveAt(index);
                foreach (var p in assay.Properties) p.Values.RemoveAt(index);
                c.IsDirty = true;
            });
            input.On("RemoveProperty", arg =>
            {
                assay.Properties.RemoveAt((arg is VALVARIATableEditData edit ? edit.RowIndex : (int)arg) - 3);
                c.IsDirty = true;
            });
            var distillation = WithTable(input.Add(new ValvariaViewModel("VALVARIADistillationViewModel", "Distillation", assay)), () => DistillationTable(c, assay.Distillation));
            distillation.On("ModifyValue", arg => { if (editable) ModifyTableValue(c, (VALVARIATableEditData)arg, assay.Distillation,
                (p, v) => p.Percent = Parse(v), (p, v) => p.Temperature = FromDisplay(c, "Temperature", Parse(v))); });
            var lightEnds = WithTable(input.Add(new ValvariaViewModel("VALVARIAPureComponentViewModel", "Light Ends", assay)), () => LightEndsTable(assay.LightEnds));
            lightEnds.On("ModifyValue", arg => { if (editable) ModifyTableValue(c, (VALVARIATableEditData)arg, assay.LightEnds,
                (l, v) => l.Component = v, (l, v) => l.Value = Parse(v)); });

            var characterized = WithTable(vm.Add(new ValvariaViewModel("ValvariaCharacterizationViewModel", "Characterization", assay)),
                () => InputTable(c, assay, assay.CharacterizedProperties ?? new List<AssayProperty>()));
            characterized.Answer("ExportFlashAssay", _ => ExportFlash(assay));
            characterized.Text("FlashAssay", () =>
            {
                var flash = ExportFlash(assay);
                return string.Format(CultureInfo.InvariantCulture, "{0}\tFlashed: {1}\t{2} wt%\n", flash.AssayName, flash.IsFlashed, Format(flash.FlashedFraction))
                    + string.Join("\n", flash.Components.Select((x, i) => x + "\t" + Format(flash.Values[i])));
            });
            characterized.On("ResetFlashVM", _ => { });
            WithTable(characterized.Add(new ValvariaViewModel("VALVARIACharacterizationGCDataViewModel", "GC Data", assay)),
                () => assay.CharacterizeMethod == null ? new TableModel() : LightEndsTable(assay.LightEnds));
            WithTable(characterized.Add(new ValvariaViewModel("VALVARIACharacterizationDistillationViewModel", "Distillation", assay)),
                () => assay.CharacterizeMethod == null ? new TableModel() : DistillationTable(c, StandardCurve(assay)));
            WithTable(characterized.Add(new ValvariaViewModel("VALVARIACharacterizationValidationViewModel", "Validation", assay)), () => ValidationTable(c, assay));

            var flashVm = vm.Add(new ValvariaViewModel("VALVARIAFlashAssayViewModel", "Flash", assay));
            flashVm.Answer("CanDoFlashAssay", _ => assay.Description.Status == ValvariaAssayStatus.Characterized && (assay.LightEnds.Count > 0 || assay.FlashedLightEnds != null));
            flashVm.On("DoFlashAssay", _ =>
            {
                if (assay.LightEnds.Count == 0) return;
                assay.FlashedLightEnds = assay.LightEnds;
                assay.LightEnds = new List<LightEnd>();
                c.IsDirty = true;
            });
            flashVm.On("RestoreFlashData", _ =>
            {
                if (assay.FlashedLightEnds == null) return;
                assay.LightEnds = assay.FlashedLightEnds;
                assay.FlashedLightEnds = null;
                c.IsDirty = true;
            });
        }

        static void ModifyValue(ValvariaCase c, ValvariaAssay assay, VALVARIATableEditData edit)
        {
            var col = edit.ColIndex - 1;
            if (edit.RowIndex == 0) assay.Cuts[col].Name = edit.Value;
            else if (edit.RowIndex == 1) assay.Cuts[col].InitialTemperature = FromDisplay(c, "Temperature", Parse(edit.Value));
            else if (edit.RowIndex == 2) assay.Cuts[col].FinalTemperature = FromDisplay(c, "Temperature", Parse(edit.Value));
            else
            {
                if (edit.RowIndex - 3 == assay.Properties.Count && !string.IsNullOrEmpty(edit.Tag))
                    assay.Properties.Add(new AssayProperty { Name = edit.Tag, Values = assay.Cuts.Select(_ => (double?)null).ToList() });
                var property = assay.Properties[edit.RowIndex - 3];
                property.Values[col] = string.IsNullOrEmpty(edit.Value) ? (double?)null : FromDisplay(c, property.Name, Parse(edit.Value));
            }
            c.IsDirty = true;
        }

        /// <summary>An edit of a two-column table whose row r (after the header) shows rows[r - 1].</summary>
        static void ModifyTableValue<T>(ValvariaCase c, VALVARIATableEditData edit, List<T> rows, Action<T, string> first, Action<T, string> second)
        {
            (edit.ColIndex == 0 ? first : second)(rows[edit.RowIndex - 1], edit.Value);
            c.IsDirty = true;
        }

        static FlashAssay ExportFlash(ValvariaAssay assay)
        {
            var flashed = assay.FlashedLightEnds != null;
            var lightEnds = assay.FlashedLightEnds ?? assay.LightEnds;
            return new FlashAssay
            {
                AssayName = assay.Name,
                IsFlashed = flashed,
                Components = lightEnds.Select(l => l.Component).ToList(),
                Values = lightEnds.Select(l => l.Value).ToList(),
                FlashedFraction = flashed ? lightEnds.Sum(l => l.Value) : 0,
            };
        }

        /// <summary>Fills each property's missing cut values by linear interpolation over the cut mid temperatures.</summary>
        internal static void Characterize(ValvariaCase c, ValvariaAssay assay, string method)
        {
            var mids = assay.Cuts.Select(x => (x.InitialTemperature + x.FinalTemperature) / 2).ToList();
            assay.CharacterizedProperties = assay.Properties.Select(p =>
            {
                var known = Enumerable.Range(0, mids.Count).Where(i => p.Values[i].HasValue).OrderBy(i => mids[i]).ToList();
                return new AssayProperty { Name = p.Name, Values = Enumerable.Range(0, mids.Count).Select(i => p.Values[i] ?? Fill(mids, p.Values, known, mids[i])).ToList() };
            }).ToList();
            assay.CharacterizeMethod = method;
            assay.Description.Status = ValvariaAssayStatus.Characterized;
            c.IsDirty = true;
        }

        static double? Fill(List<double> mids, List<double?> values, List<int> known, double t)
        {
            if (known.Count == 0) return null;
            var below = known.LastOrDefault(i => mids[i] <= t);
            var above = known.FirstOrDefault(i => mids[i] >= t);
            if (mids[known[0]] > t) return values[known[0]];
            if (mids[known[known.Count - 1]] < t) return values[known[known.Count - 1]];
            return ValvariaAssay.Interpolate(t, mids[below], values[below].Value, mids[above], values[above].Value);
        }

        /// <summary>The temperature at 0, 5, 10, ... 100 percent distilled, by linear interpolation on the curve.</summary>
        static IEnumerable<DistillationPoint> StandardCurve(ValvariaAssay assay)
        {
            var curve = assay.Distillation.OrderBy(p => p.Percent).ToList();
            if (curve.Count < 2) return curve;
            return Enumerable.Range(0, 21).Select(i => i * 5.0).Where(p => p >= curve[0].Percent && p <= curve[curve.Count - 1].Percent).Select(p =>
            {
                var k = Math.Max(1, curve.FindIndex(x => x.Percent >= p));
                return new DistillationPoint { Percent = p, Temperature = ValvariaAssay.Interpolate(p, curve[k - 1].Percent, curve[k - 1].Temperature, curve[k].Percent, curve[k].Temperature) };
            }).ToList();
        }

        static TableModel ValidationTable(ValvariaCase c, ValvariaAssay assay)
        {
            var table = new TableModel();
            if (assay.CharacterizedProperties == null) return table;
            table.AddRow("Property", "Cut", "Input", "Characterized");
            foreach (var p in assay.Properties)
            {
                var done = assay.CharacterizedProperties.FirstOrDefault(x => x.Name == p.Name);
                for (int i = 0; i < assay.Cuts.Count; i++)
                    table.AddRow(WithUnit(c, p.Name), assay.Cuts[i].Name, p.Values[i].HasValue ? Format(ToDisplay(c, p.Name, p.Values[i].Value)) : string.Empty,
                        done?.Values[i] == null ? string.Empty : Format(ToDisplay(c, p.Name, done.Values[i].Value)));
            }
            return table;
        }
    }
}
