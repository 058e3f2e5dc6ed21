/*
 * Drives the PIMS service on the sample case from JSON inputs: a branch list, crude and supply
 * lists, a distillation unit with its cuts, and an Excel file list. Initializing builds one branch
 * per library entry on the case's PIMS tables. Mappings then link crudes to assays and property
 * codes to assay properties. Recut interpolates each mapped crude over its tower's cuts. A default
 * branch is chosen, and the overloads without a case act on the case opened last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using Unity;
using Xunit;

namespace BelneLia.TorroRex.ServiceHostWrapper.Tests
{
    public class PimsTests
    {
        /// <summary>
        /// Two library entries, which become the two branches.
        /// </summary>
        const string Library = "[{\"Name\":\"Branch A\"},{\"Name\":\"Branch B\"}]";
        /// <summary>
        /// BRT is linked to the Brent assay, while ARL has no assay until a mapping gives it one.
        /// </summary>
        const string Crudes = "{\"Items\":[{\"Name\":\"BRT\",\"AssayName\":\"Brent\"},{\"Name\":\"ARL\"}]}";
        /// <summary>
        /// Branch A supplies BRT and ARL and Branch B supplies only ARL, all through tower CDU1.
        /// </summary>
        const string Supplies = "{\"Items\":[{\"Name\":\"BRT\",\"Branch\":\"Branch A\",\"Tower\":\"CDU1\"},{\"Name\":\"ARL\",\"Branch\":\"Branch A\",\"Tower\":\"CDU1\"},{\"Name\":\"ARL\",\"Branch\":\"Branch B\",\"Tower\":\"CDU1\"}]}";
        /// <summary>
        /// CDU1 has two cuts: KERO from 150 to 250 and RESID from 250 to 700.
        /// </summary>
        const string Units = "{\"Items\":[{\"Name\":\"CDU1\",\"Cuts\":[{\"Name\":\"KERO\",\"InitialTemperature\":150,\"FinalTemperature\":250},{\"Name\":\"RESID\",\"InitialTemperature\":250,\"FinalTemperature\":700}]}]}";
        const string Files = "{\"Files\":[\"crudes.xlsx\"]}";

        /// <summary>
        /// The branch argument becomes the default branch when the data is passed with a case; with
        /// null, the first library entry is the default.
        /// </summary>
        static VALVARIAPimsData Data(string branch = null, string library = Library) => new VALVARIAPimsData(branch)
        { AssayExcelFilesString = Files, AssayLibraryInfoString = library, AssaysString = Crudes, SuppliesString = Supplies, DistillationUnitsString = Units };

        static PimsTables Tables(VALVARIAService service, Guid caseId) =>
            ((IValvariaCase)service.Container.Resolve<IValvariaDocument>().GetViewModelByUUID(caseId).GetDataObject()).PIMSTables;

        static VALVARIAPropertyMapping Property(string code, string name) => new VALVARIAPropertyMapping { PIMSPropertyCode = code, PropertyName = name };

        /// <summary>
        /// Links ARL to Arab Light and maps codes SPG and SUL to density and sulfur; the collection
        /// initializers fill the mapping's existing lists.
        /// </summary>
        static VALVARIAServiceMapping Mapping(string branch) => new VALVARIAServiceMapping
        {
            BranchName = branch,
            Crudes = { new VALVARIACrudeMapping { CrudeName = "ARL", AssayName = "Arab Light" } },
            Properties = { Property("SPG", "StdLiquidDensity"), Property("SUL", "Sulfur") }
        };

        static VALVARIAService Initialized(out Guid caseId)
        {
            var service = TestHost.OpenSample(out caseId, out _);
            service.PimsService.InitializePimsData(caseId, Data());
            return service;
        }

        [Fact]
        public void InitializePimsDataBuildsABranchPerLibraryEntry()
        {
            var service = TestHost.OpenSample(out var caseId, out _);
            service.PimsService.InitializePimsData(caseId, Data("Branch B"));
            var tables = Tables(service, caseId);
            Assert.Equal(new[] { "Branch A", "Branch B" }, tables.Branches.Select(b => b.Name));
            // Crudes come from the supplies in order, with each assay name taken from the crude
            // list, so ARL's is empty.
            Assert.Equal(new[] { "BRT Brent CDU1", "ARL  CDU1" }, tables.Branches[0].Crudes.Select(c => c.Name + " " + c.AssayName + " " + c.TowerName));
            Assert.Equal("Branch B", service.PimsService.GetDefaultAssayBranchName(caseId));
            // After initializing, the run type becomes AddTablesRefreshGrid instead of the FMB set
            // by Initialize.
            Assert.Equal(VALVARIAPimsServicerRunType.AddTablesRefreshGrid, service.Container.Resolve<IValvariaPimsServicer>("VALVARIAPimsServicer").RunType);
            Assert.NotEqual(Guid.Empty, service.GetReCutViewModelId("Branch B"));
            // A recut view exists for each known branch; an unknown branch gives Guid.Empty.
            Assert.Equal(Guid.Empty, service.GetReCutViewModelId("Branch C"));
            // Initializing again replaces the branches, and the sole entry becomes the default.
            service.PimsService.InitializePimsData(caseId, Data(null, "[{\"Name\":\"Raffinerie Köln\"}]"));
            Assert.Equal("Raffinerie Köln", service.PimsService.GetDefaultAssayBranchName(caseId));
        }

        [Fact]
        public void ResetPimsDataReplacesTheTablesAndTheirMappings()
        {
            var service = Initialized(out var caseId);
            service.PimsService.CreatePimsDataMapping(caseId, Mapping("Branch A"));
            service.PimsService.InitializePimsData(caseId, Data());
            // Initializing again keeps the property mappings already made.
            Assert.Equal(2, Tables(service, caseId).PropInfoList.Count);
            // Resetting replaces the branches and clears the mappings, and the old branches' recut
            // views go with them.
            service.PimsService.ResetPimsData(caseId, Data(null, "[{\"Name\":\"Branch C\"}]"));
            Assert.Equal(new[] { "Branch C" }, Tables(service, caseId).Branches.Select(b => b.Name));
            Assert.Empty(Tables(service, caseId).PropInfoList);
            Assert.Equal("Branch C", service.PimsService.GetDefaultAssayBranchName(caseId));
            Assert.Equal(Guid.Empty, service.GetReCutViewModelId("Branch A"));
        }

        [Fact]
        public void OverloadsWithoutACaseActOnTheCurrentCaseAndNameNoBranch()
        {
            var service = TestHost.OpenSample(out var first, out var folder);
            var current = service.OpenCaseFile(TestHost.WriteSampleCase(folder, "second.json"));
            // This overload acts on the second case, which was opened last, and its default is the
            // first entry even though Branch B was passed.
            service.PimsService.InitializePimsData(Data("Branch B"));
            Assert.Equal("Branch A", service.PimsService.GetDefaultAssayBranchName(current));
            // The first case keeps its empty branch list.
            Assert.Empty(Tables(service, first).Branches);
            service.PimsService.ResetPimsData(Data(null, "[{\"Name\":\"Branch C\"}]"));
            Assert.Equal("Branch C", service.PimsService.GetDefaultAssayBranchName(current));
        }

        [Fact]
        public void DataInitializerReadsTheFiveFilesBesideTheAssembly()
        {
            // Called before any of the files exist and with no case open, this call only has to
            // return without throwing.
            new VALVARIAPimsDataInitializer().InitializePimsData();
            var service = TestHost.OpenSample(out var caseId, out _);
            var folder = Path.GetDirectoryName(typeof(ValvariaPimsService).Assembly.Location);
            var files = new Dictionary<string, string> { ["MyAssayExcelFiles.json"] = Files, ["MyAssayLibraryInfoList.json"] = Library,
                ["MyPimsAssays.json"] = Crudes, ["MySupplies.json"] = Supplies, ["MyDistillationUnits.json"] = Units };
            try
            {
                // The five JSON files go beside the service assembly, where the initializer reads
                // them.
                foreach (var file in files) File.WriteAllText(Path.Combine(folder, file.Key), file.Value);
                // The initializer is resolved from the container, so it loads the data into that
                // service's current case.
                service.Container.Resolve<VALVARIAPimsDataInitializer>().InitializePimsData();
            }
            finally
            {
                // Deleting in finally keeps the files from reaching other tests.
                foreach (var file in files.Keys) File.Delete(Path.Combine(folder, file));
            }
            var tables = Tables(service, caseId);
            Assert.Equal(new[] { "crudes.xlsx" }, tables.ExcelFiles);
            Assert.Equal(new[] { "KERO", "RESID" }, tables.Towers.Single().Cuts.Select(c => c.Name));
            Assert.Equal("Branch A", service.PimsService.GetDefaultAssayBranchName(caseId));
        }

        [Fact]
        public void BuildPimsTablesNodeShowsTheCurrentCasesBranches()
        {
            var service = Initialized(out var caseId);
            ((ValvariaDocument)service.Container.Resolve<IValvariaDocument>()).PimsTables = null;
            Assert.Equal(Guid.Empty, service.GetReCutViewModelId("Branch A"));
            service.PimsService.BuildPimsTablesNode(caseId);
            Assert.NotEqual(Guid.Empty, service.GetReCutViewModelId("Branch A"));
        }

        [Fact]
        public void MappingsOfAKnownBranchAreStoredOnTheCase()
        {
            var service = Initialized(out var caseId);
            service.PimsService.CreatePimsDataMapping(caseId, Mapping("Branch A"));
            // The property list is shared by all branches, so Branch B's update leaves SUL with no
            // property.
            service.PimsService.UpdateMappingData(caseId, new VALVARIAServiceMapping { BranchName = "Branch B", Properties = { Property("SUL", null) } });
            // Neither call names a known branch, so API is never added.
            service.PimsService.SetupPimsDataMapping(caseId, new VALVARIAPimsDataMapping { Properties = { Property("API", "API") } });
            service.PimsService.UpdateMappingData(caseId, new VALVARIAServiceMapping { Properties = { Property("API", "API") } });
            var tables = Tables(service, caseId);
            Assert.Equal(new[] { "SPG StdLiquidDensity", "SUL " }, tables.PropInfoList.Select(p => p.PIMSPropertyCode + " " + p.AssayManagerPropInstance?.Property.Name));
            // The crude link is applied only in Branch A, where ARL is at index 1.
            Assert.Equal("Arab Light", tables.Branches[0].Crudes[1].AssayName);
            // Branch B's ARL was never mapped and keeps no assay.
            Assert.Null(tables.Branches[1].Crudes[0].AssayName);
        }

        [Fact]
        public void RecutInterpolatesEachMappedCrudeOverItsTowerCuts()
        {
            var service = Initialized(out var caseId);
            service.PimsService.CreatePimsDataMapping(caseId, Mapping("Branch A"));
            service.PimsService.Recut(caseId, "Branch A");
            var result = service.PimsService.GetRecutResult(caseId, "Branch A");
            Assert.Equal("Branch A", result.BranchName);
            // Two crudes times two cuts times two properties gives 8 results.
            Assert.Equal(8, result.Results.Count);
            var kero = result.Results.Where(r => r.AssayName == "Brent" && r.CutName == "KERO").ToList();
            // Brent distils 20% at 150C (0%@30C, 25%@180C) and p250 at 250C (60%@350C).
            double p250 = 25 + 35 * 70 / 170.0;
            // 150 C lies at 25 * 120 / 150 = 20 percent, and 250 C at 25 + 35 * 70 / 170 ≈ 39.41,
            // so KERO yields ≈ 19.41 wt%.
            Assert.All(kero, r => Assert.Equal(p250 - 20, r.Yield, 9));
            Assert.Equal(new[] { "SPG StdLiquidDensity", "SUL Sulfur" }, kero.Select(r => r.PropTag + " " + r.PropName));
            // KERO takes 5 wt% of naphtha at 730 and p250 - 25 of diesel at 840, averaged by those
            // yields.
            Assert.Equal((5 * 730 + (p250 - 25) * 840) / (p250 - 20), kero[0].Value, 9);
            // Brent's diesel sulfur is blank in the uncharacterized sample, and the KERO value
            // equals the naphtha sulfur of 0.02.
            Assert.Equal(0.02, kero[1].Value, 9);
            Assert.Equal(1.1, result.Results.Single(r => r.AssayName == "Brent" && r.CutName == "RESID" && r.PropTag == "SUL").Value, 9);

            // An empty property name drops SUL from the mapping.
            service.PimsService.UpdateMappingData(caseId, new VALVARIAServiceMapping { BranchName = "Branch A", Properties = { Property("SUL", "") } });
            // Only density is left: 2 crudes times 2 cuts gives 4 results.
            Assert.Equal(4, service.PimsService.GetRecutResult(caseId, "Branch A").Results.Count);
        }

        [Fact]
        public void UpdateAllPimsCrudesInRecutListFlagsEveryCrudeOfTheBranch()
        {
            var service = Initialized(out var caseId);
            service.PimsService.UpdateAllPimsCrudesInRecutList(caseId, "Branch A");
            Assert.All(Tables(service, caseId).Branches[0].Crudes, c => Assert.True(c.InRecutList));
            // Branch B's crude is untouched, so flagging stays within the named branch.
            Assert.False(Tables(service, caseId).Branches[1].Crudes[0].InRecutList);
        }

        [Fact]
        public void UnknownCasesBranchesAndEmptyLibrariesGiveEmptyAnswers()
        {
            var service = TestHost.OpenSample(out var caseId, out _);
            // The setup wizard sets no branches, so there is no default name.
            service.PimsService.ShowSetupWizard();
            Assert.Equal("", service.PimsService.GetDefaultAssayBranchName(caseId));
            // An unknown case is ignored, and an empty library list leaves the current case
            // without branches.
            service.PimsService.InitializePimsData(Guid.NewGuid(), Data());
            service.PimsService.InitializePimsData(Data(null, "[]"));
            Assert.Empty(Tables(service, caseId).Branches);
            // Without any recut, or for an unknown case, the result is null.
            Assert.Null(service.PimsService.GetRecutResult(caseId, "Branch A"));
            Assert.Null(service.PimsService.GetRecutResult(Guid.NewGuid(), "Branch A"));
            // An unknown case gives an empty default branch name, not null.
            Assert.Equal("", service.PimsService.GetDefaultAssayBranchName(Guid.NewGuid()));
        }
    }
}
