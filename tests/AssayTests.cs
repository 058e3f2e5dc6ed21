/*
 * Checks assay-level operations on the sample case: copy, delete, rename, summary edits, the
 * summary-table display settings, and the mapping from assay uuids, names and indexes to
 * view-model ids. Edits that change the case mark it dirty, while a freshly opened or created case
 * is not dirty. The lookups by name and by index take no case id and answer for the current case.
 * Once another case is created they return Guid.Empty for the sample's assays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.UI.Infrastructure;
using Xunit;

namespace BelneLia.TorroRex.ServiceHostWrapper.Tests
{
    public class AssayTests
    {
        [Fact]
        public void CopyDeleteAndRenameChangeTheCaseAndMakeItDirty()
        {
            var service = TestHost.OpenSample(out var caseId, out _);
            // A case just opened from file starts clean.
            Assert.False(service.IsCaseDirty(caseId));
            var ids = service.GetAllAssayInCase(caseId);

            // The copy is inserted right after its source, and its name gets a " - 1" suffix.
            var copy = service.CopyAssay(caseId, ids[0]);
            Assert.True(service.IsCaseDirty(caseId));
            Assert.Equal("Brent - 1", service.GetAssaySummary(caseId, copy).Name);
            Assert.Equal(new[] { ids[0], copy, ids[1] }, service.GetAllAssayInCase(caseId));
            Assert.Equal(service.GetAssayInputTable(caseId, ids[0]).ToString(), service.GetAssayInputTable(caseId, copy).ToString());

            service.RenameAssay(caseId, copy, "Copy of Brent");
            // Name lookup takes no case id and finds the renamed copy in the current case.
            Assert.Equal(copy, service.GetAssayVMIDByAssayName("Copy of Brent"));
            Assert.Equal("Copy of Brent", service.GetAssaySummary(caseId, copy).Name);

            service.DeleteAssay(caseId, ids[0]);
            Assert.Equal(new[] { copy, ids[1] }, service.GetAllAssayInCase(caseId));
            // A case made by CreateNewCase starts clean.
            Assert.False(service.IsCaseDirty(service.CreateNewCase("new")));
        }

        [Fact]
        public void ChangeAssaySummaryCopiesOnlyTheNamedFields()
        {
            var service = TestHost.OpenSample(out var caseId, out _);
            var brent = service.GetAllAssayInCase(caseId)[0];
            var summary = service.GetAssaySummary(caseId, brent);
            Assert.Equal(("Brent", "Normal", "United Kingdom", 38.3), (summary.Name, summary.Status, summary.Country, summary.API));

            // Only the fields named in the list are copied, so the Country of "Norway" in the
            // passed summary is ignored.
            service.ChangeAssaySummary(caseId, brent, new List<string> { "Region", "API" }, new AssaySummary { Region = "North Sea", API = 37, Country = "Norway" });
            summary = service.GetAssaySummary(caseId, brent);
            // Country keeps its old value, while Region and API take the new ones.
            Assert.Equal(("North Sea", 37.0, "United Kingdom"), (summary.Region, summary.API, summary.Country));
            Assert.True(service.IsCaseDirty(caseId));
        }

        [Fact]
        public void DisplaySettingsChangeTheSummaryTableAndText()
        {
            var service = TestHost.OpenSample(out var caseId, out _);
            var table = service.GetAssaysSummaryTableModel(caseId);
            Assert.Equal(new[] { "Name", "Status", "Country", "Region", "API", "Sulfur (wt%)" }, table.Rows[0].RowData);
            // One header row plus one row per assay in the sample.
            Assert.Equal(3, table.Rows.Count);
            Assert.Contains(service.GetAssayDescriptionDisplaySetting(caseId), i => i.Name == "Country" && i.IsDisplay);

            var infos = service.GetAssayDescriptionDisplaySetting(caseId);
            // The infos are edited in place and then passed back, which leaves Region as the only
            // displayed description field.
            foreach (var info in infos) info.IsDisplay = info.Name == "Region";
            service.SetAssayDescriptionDisplaySetting(caseId, 0, infos);
            service.SetCutPropertyDisplaySetting(caseId, 1, "StdLiquidDensity");
            service.EditCutPropertyDisplaySetting(caseId, 1, "Viscosity");
            service.SetCutPropertyDisplaySetting(caseId, 2, "StdLiquidDensity");
            service.RemoveColumnInAssaysSummary(caseId, 1);

            // After the settings calls, the Country, API and Sulfur columns are gone and a single
            // density cut column is shown.
            table = service.GetAssaysSummaryTableModel(caseId);
            Assert.Equal(new[] { "Name", "Status", "Region", "StdLiquidDensity (kg/m3)" }, table.Rows[0].RowData);
            Assert.Equal(new[] { "Brent", "Normal", "Europe", "856.5" }, table.Rows[1].RowData);
            // GetAssaysSummary gives the text form of the same table.
            Assert.Equal(table.ToString(), service.GetAssaysSummary(caseId));
            Assert.Single(service.GetAssayDescriptionDisplaySetting(caseId), i => i.IsDisplay);
        }

        [Fact]
        public void IdLookupsMapAssayUuidsNamesAndIndexesToViewModelIds()
        {
            var service = TestHost.OpenSample(out var caseId, out _);
            var ids = service.GetAllAssayInCase(caseId);
            // The sample's assays carry these fixed uuids, which differ from their view-model ids.
            var brent = new Guid(TestHost.BrentId);
            var arab = new Guid(TestHost.ArabId);

            Assert.Equal(ids[0], service.GetAssayVMIDByAssayID(brent));
            // An unknown uuid maps to Guid.Empty, not to an exception.
            Assert.Equal(Guid.Empty, service.GetAssayVMIDByAssayID(Guid.NewGuid()));
            // The list overload keeps the input order. The dictionary overload re-keys each value
            // by the matching view-model id.
            Assert.Equal(ids, service.GetAssayVMIDByAssayID(new List<Guid> { brent, arab }));
            Assert.Equal(2.5, service.GetAssayVMIDByAssayID(new Dictionary<Guid, double> { { arab, 2.5 } })[ids[1]]);
            Assert.Equal(ids[1], service.GetAssayVMIDByAssayName("Arab Light"));
            Assert.Equal(Guid.Empty, service.GetAssayVMIDByAssayName("Maya"));
            Assert.Equal(ids[1], service.GetAssayVMIDByIndex(1));
            // Index lookup is bounds-checked: 2 is past the two assays and -1 is negative, so both
            // give Guid.Empty.
            Assert.Equal(Guid.Empty, service.GetAssayVMIDByIndex(2));
            Assert.Equal(Guid.Empty, service.GetAssayVMIDByIndex(-1));

            // In the JSON, the field named assayvmid carries the assay's uuid (TestHost.ArabId),
            // not the view-model id passed in. The index and name fields follow it.
            Assert.Equal("{\"assayvmidlist\":[{\"assayvmid\":\"" + TestHost.ArabId + "\",\"index\":\"1\",\"name\":\"Arab Light\"}]}",
                service.GetDescriptionByAssayVMID(caseId, new List<Guid> { ids[1] }));

            // Creating a case makes it current, so the name and index lookups now search a case
            // without the sample's assays.
            var other = service.CreateNewCase("other");
            Assert.Equal(Guid.Empty, service.GetAssayVMIDByAssayName("Arab Light"));
            Assert.Equal(Guid.Empty, service.GetAssayVMIDByIndex(0));
        }
    }
}
