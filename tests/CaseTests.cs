/*
 * Checks the case lifecycle: creating, opening, saving, closing and clearing cases. Cases are
 * reached through the container's IValvariaDocument, and assays through their view-model ids,
 * whose data objects carry a uuid that survives save and reopen. Opening the same file twice gives
 * distinct view-model ids but the same assay uuids. The most recently opened case becomes current.
 * Missing files and unknown ids give Guid.Empty or empty results instead of exceptions.
 */
using System;
using System.IO;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using Unity;
using Xunit;

namespace BelneLia.TorroRex.ServiceHostWrapper.Tests
{
    public class CaseTests
    {
        /// <summary>
        /// Maps each assay view-model id of the case to its persistent uuid. It finds each child
        /// among the case view model's descendants and casts its data object to IValvariaAssay.
        /// Every id must belong to that case and carry an assay as data.
        /// </summary>
        internal static Guid[] AssayUuids(VALVARIAService service, Guid caseId)
        {
            var caseVm = service.Container.Resolve<IValvariaDocument>().GetViewModelByUUID(caseId);
            return service.GetAllAssayInCase(caseId).Select(id => ((IValvariaAssay)caseVm.GetChildByUUID(id).GetDataObject()).uuid).ToArray();
        }

        [Fact]
        public void CreateNewCaseGivesAnEmptyCaseNamedTestWhenNoName()
        {
            var service = TestHost.NewService(out _);
            // An empty name falls back to "test".
            var caseId = service.CreateNewCase("");
            var caseVm = service.Container.Resolve<IValvariaDocument>().GetViewModelByUUID(caseId);
            Assert.Equal("test", caseVm.Name);
            // A new case has an assays container view model with no children.
            Assert.Empty(caseVm.GetChildByType("VALVARIAAssaysViewModel").Children);
            Assert.Equal("Mine", service.Container.Resolve<IValvariaDocument>().GetViewModelByUUID(service.CreateNewCase("Mine")).Name);
        }

        [Fact]
        public void OpeningACaseFileKeepsAssayUuidsWithNewViewModelIds()
        {
            var service = TestHost.NewService(out var folder);
            var path = TestHost.WriteSampleCase(folder);
            var first = service.OpenCaseFile(path);
            // OpenCase and OpenCaseFile both load the file, and each call yields a separate case.
            var second = service.OpenCase(path);
            Assert.Equal(new[] { new Guid(TestHost.BrentId), new Guid(TestHost.ArabId) }, AssayUuids(service, first));
            Assert.Equal(AssayUuids(service, first), AssayUuids(service, second));
            // No view-model id is shared between the two opens of one file.
            Assert.Empty(service.GetAllAssayInCase(first).Intersect(service.GetAllAssayInCase(second)));
            Assert.Equal(service.GetAllAssayInCase(second), service.GetAllAssayInCaseForRecord(second));
            Assert.Equal(second, service.Container.Resolve<IValvariaDocument>().GetCurrentCaseModel().DataId);
            // Opening a file sets PimsModelPath to the file's folder.
            Assert.Equal(folder, service.Container.Resolve<IValvariaOptions>().PimsModelPath);

            // Opening through PimsService also adds a case and makes it current.
            var third = service.PimsService.OpenCase(path);
            Assert.Equal(third, service.Container.Resolve<IValvariaDocument>().GetCurrentCaseModel().DataId);
            Assert.Equal(2, service.GetAllAssayInCase(third).Count);
        }

        [Fact]
        public void MissingFilesAndUnknownCasesGiveEmptyResults()
        {
            var service = TestHost.NewService(out var folder);
            var missing = Path.Combine(folder, "missing.json");
            // All three open paths answer a missing file with Guid.Empty.
            Assert.Equal(Guid.Empty, service.OpenCaseFile(missing));
            Assert.Equal(Guid.Empty, service.OpenCase(missing));
            Assert.Equal(Guid.Empty, service.PimsService.OpenCase(missing));
            Assert.Empty(service.GetAllAssayInCase(Guid.NewGuid()));
            Assert.Empty(service.GetAllAssayInCaseForRecord(Guid.NewGuid()));
            Assert.Equal("", service.GetAssaysSummary(Guid.NewGuid()));
            Assert.Empty(service.GetAllProperty(Guid.NewGuid()));
            // A new service has no current case, so index lookup finds nothing.
            Assert.Equal(Guid.Empty, service.GetAssayVMIDByIndex(0));
        }

        [Fact]
        public void SavedCasesReopenWithTheSameAssays()
        {
            var service = TestHost.OpenSample(out var caseId, out var folder);
            var saved = Path.Combine(folder, "saved.json");
            var savedAs = Path.Combine(folder, "saved-as.json");
            Assert.True(service.SaveCase(caseId, saved));
            // Passing an assay view-model id instead of a case id makes SaveCase return false.
            Assert.False(service.SaveCase(service.GetAllAssayInCase(caseId)[0], savedAs));
            service.PimsService.SaveCaseAs(caseId, savedAs);
            Assert.Equal(AssayUuids(service, caseId), AssayUuids(service, service.OpenCaseFile(saved)));
            Assert.Equal(AssayUuids(service, caseId), AssayUuids(service, service.OpenCaseFile(savedAs)));
        }

        [Fact]
        public void CloseCaseSavesToItsOwnFileWhenAskedAndClearAllClosesEveryCase()
        {
            var service = TestHost.OpenSample(out var caseId, out var folder);
            // The test relies on sample.json being the file OpenSample opened.
            var path = Path.Combine(folder, "sample.json");
            service.RenameAssay(caseId, service.GetAllAssayInCase(caseId)[0], "Brent Blend");
            // With true, the case is saved back to its own file before it is closed. Afterwards
            // its view model can no longer be found.
            service.CloseCase(caseId, true);
            var document = service.Container.Resolve<IValvariaDocument>();
            Assert.Null(document.GetViewModelByUUID(caseId));

            var reopened = service.OpenCaseFile(path);
            Assert.StartsWith("Name\tStatus", service.GetAssaysSummary(reopened));
            Assert.Contains("Brent Blend\tNormal", service.GetAssaysSummary(reopened));
            service.RenameAssay(reopened, service.GetAllAssayInCase(reopened)[0], "Unsaved");
            // Without the flag the case closes unsaved, so the file keeps "Brent Blend" instead of
            // "Unsaved".
            service.CloseCase(reopened);
            Assert.Contains("Brent Blend", File.ReadAllText(path));

            service.CreateNewCase("a");
            // ClearAll closes every case, leaving no current case.
            service.ClearAll();
            Assert.Null(document.GetCurrentCaseModel());
        }

        [Fact]
        public void AssaysSummaryHasALinePerAssayWithItsSummaryFields()
        {
            var service = TestHost.OpenSample(out var caseId, out _);
            // The summary is a header line plus one line per assay, with fields separated by tabs
            // and no trailing newline, which gives three lines here.
            var lines = service.GetAssaysSummary(caseId).Split('\n');
            Assert.Equal(3, lines.Length);
            Assert.Equal("Brent\tNormal\tUnited Kingdom\tEurope\t38.3\t0.4", lines[1]);
            Assert.Equal("Arab Light\tNormal\tSaudi Arabia\tMiddle East\t33.4\t1.8", lines[2]);
        }
    }
}
