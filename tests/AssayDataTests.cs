/*
 * Each test opens the sample case with TestHost.OpenSample and reads its assay tables as
 * TableModel rows, or edits them and reads them again. Tables are addressed by case id plus an
 * assay view-model id taken from GetAllAssayInCase. Edit calls pick the target table by a
 * view-model type name string. Assay data edits take effect only after SetInputTableEditable.
 * Switching the case's unit set changes both the displayed values and the unit labels. The
 * property manager and unit conversion calls take no case id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using Xunit;

namespace BelneLia.TorroRex.ServiceHostWrapper.Tests
{
    public class AssayDataTests
    {
        /// <summary>
        /// View-model type name that routes ChangeTableValue, AddNewCut, ModifyCut, RemoveCut and
        /// RemoveProperty to the assay input table.
        /// </summary>
        const string Input = "VALVARIAInputViewModel";

        /// <summary>
        /// Copies one row into an array so a whole row can be compared with Assert.Equal. Row 0 is
        /// the header row, and column 0 of every row is its label.
        /// </summary>
        static string[] Row(TableModel table, int index) => table.Rows[index].RowData.ToArray();

        [Fact]
        public void TablesAndTheirTextFormsShowTheAssayData()
        {
            var service = TestHost.OpenSample(out var caseId, out _);
            // In the sample the assays are ordered Brent then Arab Light, so index 1 is Arab
            // Light.
            var arab = service.GetAllAssayInCase(caseId)[1];
            var input = service.GetAssayInputTable(caseId, arab);
            // The input table is laid out as follows: row 0 holds the cut names, rows 1 and 2 hold
            // the initial and final temperatures, and the property rows follow. Here those are
            // density at row 3 and sulfur at row 4.
            Assert.Equal(new[] { "Cut", "Naphtha", "Diesel", "Residue" }, Row(input, 0));
            Assert.Equal(new[] { "Initial Temperature (C)", "30", "180", "350" }, Row(input, 1));
            Assert.Equal(new[] { "Sulfur (wt%)", "0.05", "1.2", "3.1" }, Row(input, 4));
            // The first distillation column keeps its value across unit sets, while the second is
            // a temperature, as the Field/SI test below shows.
            Assert.Equal(new[] { "50", "350" }, Row(service.GetAssayDistillationTable(caseId, arab), 3));
            Assert.Equal(new[] { "Butane", "1" }, Row(service.GetAssayPureComponentTable(caseId, arab), 1));

            // The tab-string calls look the assay up by name rather than by view-model id, and
            // return the ToString of the matching table.
            Assert.Equal(input.ToString(), service.GetAssayInputTabString(caseId, "Arab Light"));
            Assert.Equal(service.GetAssayDistillationTable(caseId, arab).ToString(), service.GetAssayDistillationTabString(caseId, "Arab Light"));
            Assert.Equal(service.GetAssayPureComponentTable(caseId, arab).ToString(), service.GetAssayPureComponentTabString(caseId, "Arab Light"));
            // An assay name that is not in the case gives an empty string rather than an
            // exception.
            Assert.Equal("", service.GetAssayDistillationTabString(caseId, "Maya"));
            // The counts come from the input table above: 3 cut columns, 2 property rows (density
            // and sulfur), the 4 distillation rows and 1 light-ends component.
            Assert.Equal("Arab Light: Normal, 3 cuts, 2 properties, 4 distillation points, 1 light ends", service.GetAssayStatusMessage(caseId, arab));
        }

        [Fact]
        public void InputTableEditsShowInTheNextTableOnlyOnceEditable()
        {
            var service = TestHost.OpenSample(out var caseId, out _);
            var brent = service.GetAllAssayInCase(caseId)[0];
            // Targets row 4 (Sulfur) and column 2 (Diesel), a cell that is blank for Brent.
            var edit = new VALVARIATableEditData { RowIndex = 4, ColIndex = 2, Value = "0.5" };
            service.ChangeTableValue(caseId, brent, Input, edit);
            // The table is not yet editable, so the edit is dropped and the cell stays blank.
            Assert.Equal("", Row(service.GetAssayInputTable(caseId, brent), 4)[2]);

            service.SetInputTableEditable(caseId, brent);
            // Once editable, ChangeTableValue reports success as a JSON string with an IsSuccess
            // field.
            Assert.Contains("\"IsSuccess\":true", service.ChangeTableValue(caseId, brent, Input, edit));
            // This overload takes the row, column and value directly. It sets Brent's Naphtha
            // density (row 3, column 1) to 735.
            service.ChangeTableValue(caseId, brent, Input, 3, 1, "735", null);
            // AddNewCut appends the cut as the last column with the given temperatures and blank
            // property cells, which is why row 3 and row 4 end in "".
            service.AddNewCut(caseId, brent, Input, "Vacuum", "550", "700");
            // ModifyCut's index counts columns including the label column, so 3 is the Residue
            // column. It is renamed Atmospheric and its range set to 350–550.
            service.ModifyCut(caseId, brent, Input, 3, "Atmospheric", "350", "550");
            var table = service.GetAssayInputTable(caseId, brent);
            Assert.Equal(new[] { "Cut", "Naphtha", "Diesel", "Atmospheric", "Vacuum" }, Row(table, 0));
            Assert.Equal(new[] { "Final Temperature (C)", "180", "350", "550", "700" }, Row(table, 2));
            Assert.Equal(new[] { "StdLiquidDensity (kg/m3)", "735", "840", "950", "" }, Row(table, 3));
            Assert.Equal(new[] { "Sulfur (wt%)", "0.02", "0.5", "1.1", "" }, Row(table, 4));

            // RemoveCut(1) drops Naphtha. RemoveProperty(3) drops the density row, so Sulfur moves
            // up from row 4 to row 3.
            service.RemoveCut(caseId, brent, Input, 1);
            service.RemoveProperty(caseId, brent, Input, 3);
            table = service.GetAssayInputTable(caseId, brent);
            Assert.Equal(new[] { "Cut", "Diesel", "Atmospheric", "Vacuum" }, Row(table, 0));
            Assert.Equal(new[] { "Sulfur (wt%)", "0.5", "1.1", "" }, Row(table, 3));
            // This overload uses only the edit data's RowIndex. Removing Sulfur leaves just the
            // header and the two temperature rows.
            service.RemoveProperty(caseId, brent, Input, new VALVARIATableEditData { RowIndex = 3 });
            Assert.Equal(3, service.GetAssayInputTable(caseId, brent).Rows.Count);
        }

        [Fact]
        public void DistillationAndLightEndsEditsShowInTheirTablesAndTheSavedCase()
        {
            var service = TestHost.OpenSample(out var caseId, out var folder);
            var brent = service.GetAllAssayInCase(caseId)[0];
            // In the Field unit set, temperatures show in F: Brent's 180 C point shows as 180 ×
            // 9/5 + 32 = 356.
            service.SetCurrentUnitSet(caseId, "Field");
            const string Distillation = "VALVARIADistillationViewModel";
            service.ChangeTableValue(caseId, brent, Distillation, 2, 1, "392", null);
            // Not editable yet, so the 392 entered above is ignored and the value still reads 356.
            Assert.Equal(new[] { "25", "356" }, Row(service.GetAssayDistillationTable(caseId, brent), 2));

            service.SetInputTableEditable(caseId, brent);
            // Values are entered in the current unit set. 392 F is stored and shows in SI as (392
            // − 32) × 5/9 = 200.
            service.ChangeTableValue(caseId, brent, Distillation, 2, 1, "392", null);
            var edit = new VALVARIATableEditData { RowIndex = 1, ColIndex = 1, Value = "0.7" };
            // The pure-component table uses the same ChangeTableValue path, addressed by its own
            // view-model type name. Row 1 is Propane for Brent, while it is Butane for Arab Light.
            Assert.Contains("\"IsSuccess\":true", service.ChangeTableValue(caseId, brent, "VALVARIAPureComponentViewModel", edit));
            Assert.Equal(new[] { "Propane", "0.7" }, Row(service.GetAssayPureComponentTable(caseId, brent), 1));
            service.SetCurrentUnitSet(caseId, "SI");
            Assert.Equal(new[] { "25", "200" }, Row(service.GetAssayDistillationTable(caseId, brent), 2));

            var path = System.IO.Path.Combine(folder, "edited.json");
            // Saving to the test folder and reopening gives a new case id. The first assay of the
            // reopened case still shows both edits.
            service.SaveCase(caseId, path);
            var reopened = service.OpenCaseFile(path);
            var copy = service.GetAllAssayInCase(reopened)[0];
            Assert.Equal(new[] { "25", "200" }, Row(service.GetAssayDistillationTable(reopened, copy), 2));
            Assert.Equal(new[] { "Propane", "0.7" }, Row(service.GetAssayPureComponentTable(reopened, copy), 1));
        }

        [Fact]
        public void PropertyListingsFollowTheSourceAndTheCaseUnits()
        {
            var service = TestHost.OpenSample(out var caseId, out _);
            // All three calls return dictionaries keyed by property group name.
            var all = service.GetAllProperty(caseId);
            var input = service.GetInputProperty(caseId);
            var result = service.GetResultProperty(caseId);
            Assert.Contains("Index", all.Keys);
            // The Index group is a result-only group. It appears in the full and result listings
            // but not in the input listing.
            Assert.DoesNotContain("Index", input.Keys);
            Assert.Equal(new[] { "Distillation", "Index" }, result.Keys.OrderBy(k => k));
            var density = input["Physical & Transport"].First(p => p.PropertyName == "StdLiquidDensity");
            Assert.Equal(("Density", "kg/m3"), (density.Dimension, density.PropertyUnit));
            Assert.Contains("g/cm3", density.PropUnitList);
            var viscosity = input["Physical & Transport"].First(p => p.PropertyName == "Viscosity");
            // Viscosity carries a parameter (a temperature) with its own unit and value beside the
            // property unit.
            Assert.Equal(("Temperature", "C", "40"), (viscosity.ParameterName, viscosity.ParameterUnit, viscosity.ParameterValue));
            // For GC properties, the parameter value is the component name itself.
            Assert.Equal("Propane", input["GC Properties"].First(p => p.PropertyName == "Propane").ParameterValue);
            Assert.Equal(new[] { "FromDensity" }, result["Index"][0].MethodList);

            service.SetCurrentUnitSet(caseId, "Field");
            Assert.Equal("lb/ft3", service.GetInputProperty(caseId)["Physical & Transport"].First(p => p.PropertyName == "StdLiquidDensity").PropertyUnit);
            Assert.Equal("F", service.GetCurrentUnit(caseId, "Temperature"));
            viscosity = service.GetInputProperty(caseId)["Physical & Transport"].First(p => p.PropertyName == "Viscosity");
            // Parameter values convert with the case units as well: 40 C becomes 40 × 9/5 + 32 =
            // 104 F.
            Assert.Equal(("F", "104"), (viscosity.ParameterUnit, viscosity.ParameterValue));
            // Input table labels follow the case units, so the temperature row label changes to
            // (F).
            Assert.Equal("Initial Temperature (F)", Row(service.GetAssayInputTable(caseId, service.GetAllAssayInCase(caseId)[0]), 1)[0]);
        }

        [Fact]
        public void PropertyManagerGivesThePropertyListAndPropertyData()
        {
            // The property manager calls take no case id, so the opened case ids are discarded.
            var service = TestHost.OpenSample(out _, out _);
            // GetPropertyList returns JSON text, and the test checks for one property object
            // inside it.
            Assert.Contains("{\"Group\":\"Composition\",\"Name\":\"Sulfur\",\"Dimension\":\"MassFraction\",\"IsFormula\":false}", service.GetPropertyList());
            Assert.Contains(service.GetPropertyFromLibrary().Rows, r => r.RowData.SequenceEqual(new[] { "Index", "API", "", "No" }));

            var data = service.GetPropertyDataInstanceByPropertyName("Sulfur");
            Assert.Equal(new[] { 30.0, 700, 365 }, data.Value);
            // The string form is the ToString of the same property data instance.
            Assert.Equal(data.ToString(), service.GetPropertyDataByPropertyName("Sulfur"));
            // An unknown property name gives an empty string from one call and null from the
            // other.
            Assert.Equal("", service.GetPropertyDataByPropertyName("Octane"));
            Assert.Null(service.GetPropertyDataInstanceByPropertyName("Octane"));
        }

        [Fact]
        public void UserPropertiesAreListedAndWorkedOutForEveryAssay()
        {
            var service = TestHost.OpenSample(out var caseId, out _);
            // Six hex digits from a new Guid make a clash with an existing property name unlikely.
            // The second create with the same name must return "", not the name.
            var name = "SulfurIndex" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var data = new VALVARIAPropertyData { PropertyName = name, Formula = new List<VALVARIAFormulaTerm> { new VALVARIAFormulaTerm { Property = "Sulfur", Factor = 2 } } };
            Assert.Equal(name, service.CreateUserProperty(data));
            Assert.Equal("", service.CreateUserProperty(data));
            Assert.Contains(service.GetAllProperty(caseId)["User Defined"], p => p.PropertyName == name);

            // The formula becomes 2 × Sulfur + 0.001 × StdLiquidDensity. For example, Brent's
            // Residue gives 2 × 1.1 + 0.001 × 950 = 3.15.
            data.Formula.Add(new VALVARIAFormulaTerm { Property = "StdLiquidDensity", Factor = 0.001 });
            Assert.Equal(name, service.UpdateUserProperty(data));
            // UpdateUserProperty changes only the definition. UpdateAllAssaysWithProperty adds the
            // worked-out row at the end of each assay's input table.
            service.UpdateAllAssaysWithProperty(data);
            var arab = service.GetAssayInputTable(caseId, service.GetAllAssayInCase(caseId)[1]);
            Assert.Equal(new[] { name, "0.84", "3.25", "7.18" }, arab.Rows.Last().RowData);
            var brent = service.GetAssayInputTable(caseId, service.GetAllAssayInCase(caseId)[0]);
            // Brent's Diesel has no sulfur value, so its formula result is blank instead of a
            // number.
            Assert.Equal(new[] { name, "0.77", "", "3.15" }, brent.Rows.Last().RowData);
            // Updating a built-in property name returns "" instead of the name.
            Assert.Equal("", service.UpdateUserProperty(new VALVARIAPropertyData { PropertyName = "Sulfur" }));
        }

        [Fact]
        public void ComponentsAndUnitConversions()
        {
            var service = TestHost.OpenSample(out var caseId, out _);
            var components = service.GetComponentByGroup(caseId);
            Assert.Contains("Methane", components["Pure Components"]);
            // The sample case has no assay-derived components, though the group key exists.
            Assert.Empty(components["Assay Components"]);

            // Units are listed in a fixed order. An unknown dimension gives an empty list, not an
            // exception.
            Assert.Equal(new[] { "C", "K", "F" }, service.GetDimensionUnits("Temperature"));
            Assert.Empty(service.GetDimensionUnits("Length"));
            Assert.True(service.ConvertValueToUnit("Temperature", "C", 100, "F", out var f));
            // Temperature conversion is affine: 100 × 9/5 + 32 = 212.
            Assert.Equal(212, f, 6);
            Assert.True(service.ConvertValueToUnit("Density", "g/cm3", 0.85, "kg/m3", out var d));
            // Density conversion is a pure factor: 0.85 g/cm3 × 1000 = 850 kg/m3.
            Assert.Equal(850, d, 6);
            Assert.False(service.ConvertValueToUnit("Length", "m", 1, "ft", out _));
            // An unknown unit within a known dimension also fails, and the out value is then 0.
            Assert.False(service.ConvertValueToUnit("Temperature", "C", 1, "R", out var none));
            Assert.Equal(0, none);
        }
    }
}
