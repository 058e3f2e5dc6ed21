/*
 * Exercises custom assay libraries: creating, adding, modifying, removing and deleting them, and
 * reloading them in a new service through the customer path. It also covers storing case assays in
 * a library and copying them back. Region, country and filter data are derived from the stored
 * assays, and filtered values are converted to the unit a filter row asks for. Each library file
 * gets a random name so tests sharing a folder do not collide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelneLia.TorroRex.LibraryMigration;
using BelneLia.TorroRex.UI.Infrastructure;
using Xunit;

namespace BelneLia.TorroRex.ServiceHostWrapper.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Eight hex characters from a new Guid make the file name unique within the test folder.
        /// </summary>
        static LibraryConfig NewConfig(string folder) =>
            new LibraryConfig { FilePath = folder, FileName = "Lib" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".json" };

        /// <summary>The sample case open and its two Normal assays stored in a new custom library.</summary>
        static VALVARIAService LibraryWithSample(out Guid caseId, out LibraryConfig lc)
        {
            // OpenSample also gives the folder, which doubles as the place the library file is
            // written.
            var service = TestHost.OpenSample(out caseId, out var folder);
            lc = NewConfig(folder);
            service.CreateCustomLibrary(lc);
            // Both sample assays are inserted, so the library starts holding Brent and Arab Light.
            service.InsertAssayToLibrary(caseId, lc.LibraryName, service.GetAllAssayInCase(caseId));
            return service;
        }

        [Fact]
        public void CreatedAndAddedLibrariesAreListed()
        {
            var service = TestHost.NewService(out var folder);
            var created = NewConfig(folder);
            service.CreateCustomLibrary(created);
            // Creating a library writes its file at the config's full path.
            Assert.True(File.Exists(created.GetFullPath()));
            var added = NewConfig(folder);
            // Adding registers a file that already exists, here a copy of the created one.
            File.Copy(created.GetFullPath(), added.GetFullPath());
            service.AddCustomLibrary(added);

            foreach (var lc in new[] { created, added })
            {
                Assert.Contains(lc.LibraryName, service.GetLibraries());
                Assert.Contains(lc, service.GetAllCostumerConfigs());
                // A library row holds its name, its full path and its access mode, which is
                // ReadWrite by default.
                Assert.Contains(service.GetCustomLibrarys().Rows, r => r.RowData.SequenceEqual(new[] { lc.LibraryName, lc.GetFullPath(), "ReadWrite" }));
            }
        }

        [Fact]
        public void ModifyRemoveAndDeleteChangeTheRegisteredLibraries()
        {
            var service = TestHost.NewService(out var folder);
            var kept = NewConfig(folder);
            var deleted = NewConfig(folder);
            service.CreateCustomLibrary(kept);
            service.CreateCustomLibrary(deleted);

            // Same folder and file as kept, but with ReadOnly access.
            var modified = new LibraryConfig { FilePath = kept.FilePath, FileName = kept.FileName, Access = (int)VALVARIAAccessType.ReadOnly };
            service.ModifCustomLibrary(new List<LibraryConfig> { modified });
            Assert.Contains(modified, service.GetAllCostumerConfigs());
            // Modifying swaps the registered entry for the passed config, so the original config
            // no longer matches.
            Assert.DoesNotContain(kept, service.GetAllCostumerConfigs());

            service.RemoveCustomLibrary(new List<LibraryConfig> { modified });
            service.DeleteCustomLibrary(new List<LibraryConfig> { deleted });
            Assert.DoesNotContain(kept.LibraryName, service.GetLibraries());
            Assert.DoesNotContain(deleted.LibraryName, service.GetLibraries());
            // Removing only unregisters a library and leaves its file on disk.
            Assert.True(File.Exists(kept.GetFullPath()));
            // Deleting unregisters the library and also removes its file.
            Assert.False(File.Exists(deleted.GetFullPath()));
        }

        [Fact]
        public void CustomLibrariesAreKeptInTheCustomerPath()
        {
            var service = LibraryWithSample(out _, out var lc);
            var gone = NewConfig(lc.FilePath);
            service.CreateCustomLibrary(gone);
            // The library's file is removed while it stays registered, so a later load finds it
            // absent.
            File.Delete(gone.GetFullPath());

            var again = new VALVARIAService();
            // A new service initialized on the same folder restores the registered libraries.
            again.Initialize(TestHost.UserJson(lc.FilePath));
            Assert.Contains(lc.LibraryName, again.GetLibraries());
            Assert.Contains(again.GetCustomLibrarys().Rows, r => r.RowData[0] == lc.LibraryName);
            Assert.Equal(new[] { "Name", "Brent", "Arab Light" }, again.GetAssayFromLibrary(lc.LibraryName).Rows.Select(r => r.RowData[0]));
            // IsLoaded is true for the library whose file exists and false for the one whose file
            // was deleted, in registration order.
            Assert.Equal(new[] { true, false }, again.GetAllCostumerConfigs().Select(c => c.IsLoaded));

            // A fresh folder starts with no custom libraries.
            Assert.Empty(TestHost.NewService(out _).GetAllCostumerConfigs());
        }

        [Fact]
        public void UpdateCustomLibraryReadsPrivilegeFromTheFile()
        {
            var service = TestHost.NewService(out var folder);
            var lc = NewConfig(folder);
            service.CreateCustomLibrary(lc);
            // A path with no file gives false.
            Assert.False(service.UpdateCustomLibrary(Path.Combine(folder, "missing.json"), null));

            new FileInfo(lc.GetFullPath()).IsReadOnly = true;
            // For a read-only file, updating marks the config loaded and sets privilege "R" and
            // ReadOnly access.
            Assert.True(service.UpdateCustomLibrary(lc.GetFullPath(), null));
            Assert.True(lc.IsLoaded);
            Assert.Equal("R", lc.OtherPartPrivilege);
            Assert.Equal((int)VALVARIAAccessType.ReadOnly, lc.Access);

            new FileInfo(lc.GetFullPath()).IsReadOnly = false;
            service.UpdateCustomLibrary(lc.GetFullPath(), lc.LibraryName);
            // Once the read-only flag is cleared, updating with the library name switches access
            // back to ReadWrite.
            Assert.Equal((int)VALVARIAAccessType.ReadWrite, lc.Access);
        }

        [Fact]
        public void InsertToLibraryStoresNormalAssaysReplacingSameNames()
        {
            var service = LibraryWithSample(out var caseId, out var lc);
            var ids = service.GetAllAssayInCase(caseId);
            // Brent is already in the library from LibraryWithSample, so the same name is found.
            Assert.True(service.IsSameNameExistInLibrary(caseId, lc.LibraryName, ids[0]));
            var changed = new AssaySummary { Country = "Norway" };
            // Both assays get Norway as country in the case.
            foreach (var id in ids) service.ChangeAssaySummary(caseId, id, new List<string> { "Country" }, changed);
            // Characterizing Arab Light takes it out of Normal status, so it should not replace
            // the stored copy.
            service.CharacterizeAssay(caseId, new List<Guid> { ids[1] }, true);
            service.InsertAssayToLibrary(caseId, lc.LibraryName, ids);

            var table = service.GetAssayFromLibrary(lc.LibraryName);
            Assert.Equal(new[] { "Name", "Brent", "Arab Light" }, table.Rows.Select(r => r.RowData[0]));
            // Column 2 is the country: Brent was replaced with Norway, while Arab Light keeps its
            // stored Saudi Arabia.
            Assert.Equal(new[] { "Country", "Norway", "Saudi Arabia" }, table.Rows.Select(r => r.RowData[2]));
            // An unknown library gives null, not an empty table.
            Assert.Null(service.GetAssayFromLibrary("no such library"));

            var newCase = service.CreateNewCase("other");
            // Deletion goes by assay name within the library; the case passed is a new, empty one.
            service.DeleteAssayFromLibrary(newCase, lc.LibraryName, new List<string> { "Brent" });
            Assert.Equal(new[] { "Name", "Arab Light" }, service.GetAssayFromLibrary(lc.LibraryName).Rows.Select(r => r.RowData[0]));
        }

        [Fact]
        public void InsertFromLibraryCopiesUnderFreeNamesAndMakesThemEditable()
        {
            var service = LibraryWithSample(out var caseId, out var lc);
            // Brent is already in the case, so each copy takes the next free suffix: "Brent - 1",
            // then "Brent - 2".
            var ids = service.InsertAssayFromLibrary(caseId, lc.LibraryName, new List<string> { "Brent", "Brent" });
            Assert.Equal(2, ids.Count);
            Assert.Equal(new[] { "Brent - 1", "Brent - 2" }, ids.Select(id => service.GetAssaySummary(caseId, id).Name));
            Assert.Equal(lc.LibraryName, service.GetAssaySummary(caseId, ids[0]).FromSource);
            // Two sample assays plus two copies.
            Assert.Equal(4, service.GetAllAssayInCase(caseId).Count);

            // Editing a copy's input table succeeds, showing the copies from the library are
            // editable.
            service.ChangeTableValue(caseId, ids[0], "VALVARIAInputViewModel", 3, 1, "735", null);
            Assert.Equal("735", service.GetAssayInputTable(caseId, ids[0]).Rows[3].RowData[1]);
        }

        [Fact]
        public void RegionsFiltersAndFilteredAssaysComeFromTheLibraryAssays()
        {
            var service = LibraryWithSample(out _, out var lc);
            // Regions map to their countries, taken from the stored assays.
            var regions = service.GetRegionAndCountry();
            Assert.Contains("United Kingdom", regions["Europe"]);
            Assert.Contains("Saudi Arabia", regions["Middle East"]);

            var filter = service.GetAssayLibraryFilterTable();
            // A filter row is named in column 0 and carries its unit in column 3.
            var density = filter.Rows.First(r => r.RowData[0] == "StdLiquidDensity").RowData;
            Assert.Equal("kg/m3", density[3]);

            // Only the density unit is changed, to g/cm3.
            foreach (var row in filter.Rows) row.RowData[3] = row.RowData[0] == "StdLiquidDensity" ? "g/cm3" : row.RowData[3];
            // Values are converted to the requested unit and the header names it, so 856.5 kg/m3
            // becomes 856.5 / 1000 = 0.8565 g/cm3.
            var assays = service.GetAllLibraryAssays(filter);
            var header = assays.Rows[0].RowData;
            Assert.Contains("StdLiquidDensity (g/cm3)", header);
            // Column 0 is the assay name and column 1 the library, since the same name can be
            // stored in several libraries.
            var brent = assays.Rows.First(r => r.RowData[0] == "Brent" && r.RowData[1] == lc.LibraryName).RowData;
            // Brent's cut yields are 25, 35 and 40 wt%: (730*25 + 840*35 + 950*40) / 100 = 856.5 kg/m3.
            Assert.Equal("0.8565", brent[header.IndexOf("StdLiquidDensity (g/cm3)")]);
        }
    }
}
