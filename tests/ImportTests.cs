/*
 * Covers assay import from the workbook copied to the test output's Data folder. The tests list
 * the assay names in it, import chosen assays into a case, and download assays by address. The
 * download history must be readable by a later service that uses the same customer folder. Assays
 * are chosen by the name in cell B1 of a sheet, while an import result reports sheet names
 * together with the ids of the new assays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Json;
using System.Linq;
using BelneLia.TorroRex.UI.Infrastructure;
using Unity;
using Xunit;

namespace BelneLia.TorroRex.ServiceHostWrapper.Tests
{
    public class ImportTests
    {
        // Sheets: "Crude1" (B1 "North Sea"), "Crude2" (B1 "Gulf Mix"), "Draft" (text in C1), "Readme" (no assay).
        static readonly string Workbook = Path.Combine(Path.GetDirectoryName(typeof(ImportTests).Assembly.Location), "Data", "Assays.xlsx");

        /// <summary>
        /// Copies a table row's cells into an array so that Assert.Equal compares values.
        /// </summary>
        static string[] Row(TableModel table, int i) => table.Rows[i].RowData.ToArray();
        /// <summary>
        /// Turns a JSON array of strings into a string array for comparison.
        /// </summary>
        static string[] Strings(JsonValue value) => ((JsonArray)value).Select(v => (string)v).ToArray();

        [Fact]
        public void AssayNamesAreTheB1NamesOfTheAssaySheets()
        {
            var service = TestHost.NewService(out _);
            // Only the two sheets with an assay are listed. Draft is left out for its C1 text and
            // Readme because it holds no assay.
            Assert.Equal(new[] { "North Sea", "Gulf Mix" }, service.GetAssayNameFromFile(VALVARIAAssayTemplate.AssayTemplate, Workbook));
        }

        [Fact]
        public void ImportFilesAddsTheNamedAssaysWithTheirData()
        {
            var service = TestHost.NewService(out _);
            var caseId = service.CreateNewCase("Imported");
            // Assays are requested by their B1 names, while AssayNames in the reply gives the
            // sheet names they came from.
            var result = JsonValue.Parse(service.ImportFiles(VALVARIAAssayTemplate.AssayTemplate, Workbook, new List<string> { "North Sea", "Gulf Mix" }));
            Assert.True((bool)result["IsSuccess"]);
            Assert.Equal(new[] { "Crude1", "Crude2" }, Strings(result["AssayNames"]));
            // Message carries the new assay ids as strings, in the same order as the case lists
            // them.
            var ids = Strings(result["Message"]).Select(Guid.Parse).ToList();
            Assert.Equal(service.GetAllAssayInCase(caseId), ids);

            var table = service.GetAssayInputTable(caseId, ids[0]);
            Assert.Equal(new[] { "Cut", "Naphtha", "Diesel", "Residue" }, Row(table, 0));
            Assert.Equal(new[] { "Final Temperature (C)", "180", "350", "700" }, Row(table, 2));
            // The raw input table keeps a value missing from the sheet as an empty cell, unlike
            // the characterized table.
            Assert.Equal(new[] { "Sulfur (wt%)", "0.01", "", "0.9" }, Row(table, 4));
            // A tab string puts a header line first, separates cells with tabs and ends rows with
            // \n.
            Assert.Equal("Percent\tTemperature (C)\n0\t30\n30\t180\n65\t350\n100\t700", service.GetAssayDistillationTabString(caseId, "North Sea"));
            Assert.Equal("Component\twt%\nPropane\t0.4\nButane\t1.2", service.GetAssayPureComponentTabString(caseId, "North Sea"));
            var lines = service.GetAssaysSummary(caseId).Split('\n');
            Assert.Equal("North Sea\tNormal\tNorway\tEurope\t40.1\t0.3", lines[1]);
            Assert.StartsWith("Gulf Mix\tNormal", lines[2]);
        }

        [Fact]
        public void ASheetWithTextInC1IsNotTakenAndNothingImportedIsAFailure()
        {
            var service = TestHost.OpenSample(out var caseId, out _);
            // Neither name is importable, so nothing is added and the reply is a failure.
            // AssayNames then echoes the names as requested, not sheet names.
            var result = JsonValue.Parse(service.ImportFiles(VALVARIAAssayTemplate.AssayTemplate, Workbook, new List<string> { "Draft Crude", "Readme" }));
            Assert.False((bool)result["IsSuccess"]);
            Assert.Empty(Strings(result["Message"]));
            Assert.Equal(new[] { "Draft Crude", "Readme" }, Strings(result["AssayNames"]));
            // The sample's two assays are untouched.
            Assert.Equal(2, service.GetAllAssayInCase(caseId).Count);
        }

        [Fact]
        public void DownloadAssayAddsTheAssaysAndKeepsTheHistoryForANewService()
        {
            var service = TestHost.OpenSample(out var caseId, out var folder);
            // The file URI form and the plain path are both accepted as download addresses.
            var address = new Uri(Workbook).AbsoluteUri;
            var ids = service.DownloadAssay(caseId, new List<string> { address });
            // The returned ids are exactly the assays appended after the sample's two.
            Assert.Equal(service.GetAllAssayInCase(caseId).Skip(2), ids);
            Assert.Equal("North Sea", service.Container.Resolve<IValvariaDocument>().GetViewModelByUUID(ids[0]).Name);
            service.DownloadAssay(caseId, new List<string> { Workbook });
            // A second download of the same workbook gives a name already taken a " - 1" suffix;
            // index 4 follows the two sample assays and the first two downloaded ones.
            Assert.Equal("North Sea - 1", service.Container.Resolve<IValvariaDocument>().GetViewModelByUUID(service.GetAllAssayInCase(caseId)[4]).Name);

            var second = new VALVARIAService();
            // A new service initialized on the same folder reads the stored download history.
            second.Initialize(TestHost.UserJson(folder));
            var history = second.GetAllDownloadAssay();
            Assert.Equal(new[] { "Address", "Assay", "Time" }, Row(history, 0));
            Assert.Equal(new[] { address, "North Sea" }, Row(history, 1).Take(2));
            Assert.Equal(new[] { Workbook, "Gulf Mix" }, Row(history, 4).Take(2));
            // The header row plus one row per downloaded assay: two downloads of two assays each.
            Assert.Equal(5, history.Rows.Count);
        }

        [Fact]
        public void DownloadAssayWithoutACaseGivesNull()
        {
            // Guid.Empty names no case, so the download returns null instead of a list.
            Assert.Null(TestHost.NewService(out _).DownloadAssay(Guid.Empty, new List<string> { Workbook }));
        }
    }
}
