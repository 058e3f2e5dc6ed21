/*
 * Checks method recording and replay. StartRecord writes a JSON log holding the user id and a list
 * of calls, and PouseRecord and ResumeRecord stop and restart appending. InvokeMethodByJson
 * replays a log on another service, optionally stopping early, and UpdateLogFile rewrites the
 * paths recorded in a log. Record produces a full session log that two replay tests share, and
 * each test closes recording in a finally block so a failing assertion does not leave later calls
 * being logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Json;
using System.Linq;
using BelneLia.TorroRex.LibraryMigration;
using BelneLia.TorroRex.UI.Infrastructure;
using Unity;
using Xunit;

namespace BelneLia.TorroRex.ServiceHostWrapper.Tests
{
    public class RecordTests
    {
        /// <summary>
        /// Reads the log from disk, so the count reflects what has been written so far, not what is
        /// still buffered.
        /// </summary>
        static int MethodCount(string file) => ((JsonArray)((JsonObject)JsonValue.Parse(File.ReadAllText(file)))["methods"]).Count;

        /// <summary>Records a session that opens the sample, inserts, renames, edits, characterizes and saves.</summary>
        static string Record(out string saved)
        {
            var service = TestHost.OpenSample(out var sampleId, out var folder);
            // A random file name keeps each run's library apart from earlier runs in the same
            // folder.
            var lc = new LibraryConfig { FilePath = folder, FileName = "Lib" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".json" };
            service.CreateCustomLibrary(lc);
            // The library is filled before recording starts, so the replay needs the library file
            // to exist but not the calls that created it.
            service.InsertAssayToLibrary(sampleId, lc.LibraryName, service.GetAllAssayInCase(sampleId));
            var log = Path.Combine(folder, "log.json");
            saved = Path.Combine(folder, "saved.json");
            service.StartRecord(log);
            try
            {
                var caseId = service.OpenCaseFile(Path.Combine(folder, "sample.json"));
                var copy = service.InsertAssayFromLibrary(caseId, lc.LibraryName, new List<string> { "Brent" })[0];
                service.RenameAssay(caseId, copy, "Brent Copy");
                service.RemoveCut(caseId, copy, "VALVARIAInputViewModel", 1);
                // GetAllAssayInCaseForRecord supplies the ids here; the next test shows that it
                // adds no entry of its own to the log.
                service.CharacterizeAssay(caseId, service.GetAllAssayInCaseForRecord(caseId), true);
                var ranges = new Dictionary<string, List<string>> { { "Light", new List<string> { "30", "200" } } };
                service.GetOverlapPlotData(caseId, PlotType.CutQuality, new List<Guid> { copy }, ranges, true, null, "B1");
                service.PimsService.UpdateAllPimsCrudesInRecutList(caseId, "B1");
                service.SaveCase(caseId, saved);
            }
            finally
            {
                service.PouseRecord();
            }
            return log;
        }

        [Fact]
        public void RecordingWritesValidJsonAfterEveryCallAndPausesOnRequest()
        {
            var service = TestHost.OpenSample(out var caseId, out var folder);
            var log = Path.Combine(folder, "log.json");
            service.StartRecord(log);
            try
            {
                var root = (JsonObject)JsonValue.Parse(File.ReadAllText(log));
                // The log exists with both keys as soon as recording starts, and user_id comes
                // from the ID in TestHost.UserJson.
                Assert.Equal(new[] { "user_id", "methods" }, root.Keys);
                Assert.Equal("u42", (string)root["user_id"]);
                service.GetAssaysSummary(caseId);
                service.GetAllAssayInCase(caseId);
                Assert.Equal(2, MethodCount(log));
                service.PouseRecord();
                service.GetAssaysSummary(caseId);
                Assert.Equal(2, MethodCount(log));
                service.ResumeRecord();
                // Two calls are logged before this one and GetAllAssayInCaseForRecord adds none,
                // so the rename is entry 2. Its second parameter holds the assay's uuid.
                service.RenameAssay(caseId, service.GetAllAssayInCaseForRecord(caseId)[0], "Brent 2");
                var rename = (JsonObject)((JsonArray)((JsonObject)JsonValue.Parse(File.ReadAllText(log)))["methods"])[2];
                Assert.Equal("RenameAssay", (string)rename["method_name"]);
                Assert.Equal(TestHost.BrentId, (string)((JsonArray)rename["parameters"])[1]["value"]);
            }
            finally
            {
                service.PouseRecord();
            }

            var anonymous = new VALVARIAService();
            anonymous.Initialize(null);
            anonymous.StartRecord(log);
            anonymous.PouseRecord();
            // A service initialised with null still records, and writes user_id as the text null.
            Assert.Equal("null", (string)JsonValue.Parse(File.ReadAllText(log))["user_id"]);
        }

        [Fact]
        public void ReplayOnAFreshServiceGivesTheSameSavedCase()
        {
            var log = Record(out var saved);
            var expected = saved + ".expected";
            // Moving the saved file aside makes the replay's SaveCase write a fresh file at the
            // same path, which is then compared with the original.
            File.Move(saved, expected);

            var service = new VALVARIAService();
            service.Initialize(TestHost.UserJson(Path.GetDirectoryName(log)));
            Assert.Equal("True", service.InvokeMethodByJson(log, null));
            // A finished replay returns "True" and leaves no case open in the document.
            Assert.Null(service.Container.Resolve<IValvariaDocument>().GetCurrentCaseModel());

            var replayed = service.OpenCaseFile(saved);
            var original = service.OpenCaseFile(expected);
            Assert.Equal(service.GetAssaysSummary(original), service.GetAssaysSummary(replayed));
            Assert.Contains("Brent Copy\tCharacterized", service.GetAssaysSummary(replayed));
            foreach (var name in new[] { "Brent", "Arab Light", "Brent Copy" })
                Assert.Equal(service.GetAssayCharacterizedInputTabString(original, name), service.GetAssayCharacterizedInputTabString(replayed, name));
            // The recorded RemoveCut removed Naphtha from the copy, so its input tab starts at
            // Diesel.
            Assert.StartsWith("Cut\tDiesel\tResidue", service.GetAssayInputTabString(replayed, "Brent Copy"));
        }

        [Fact]
        public void ReplayRunsPastARecordedConvertValueToUnit()
        {
            var service = TestHost.NewService(out var folder);
            var sample = TestHost.WriteSampleCase(folder);
            var log = Path.Combine(folder, "log.json");
            var saved = Path.Combine(folder, "saved.json");
            service.StartRecord(log);
            try
            {
                var caseId = service.OpenCaseFile(sample);
                // The out parameter is logged too; the replay must run past it to reach the rename
                // and the save.
                Assert.True(service.ConvertValueToUnit("Temperature", "C", 100, "F", out _));
                service.RenameAssay(caseId, service.GetAllAssayInCaseForRecord(caseId)[0], "Brent Köln");
                service.SaveCase(caseId, saved);
            }
            finally
            {
                service.PouseRecord();
            }
            // Deleting the saved case means the later assertion can pass only if the replay writes
            // it again.
            File.Delete(saved);

            var replay = TestHost.NewService(out _);
            Assert.Equal("True", replay.InvokeMethodByJson(log, null));
            // The non-ASCII name survives the trip through the log.
            Assert.Contains("Brent Köln\t", replay.GetAssaysSummary(replay.OpenCaseFile(saved)));
        }

        [Fact]
        public void ReplayStopsAfterTheCallShouldStopAnswersTrueFor()
        {
            var log = Record(out var saved);
            File.Delete(saved);
            var service = new VALVARIAService();
            service.Initialize(TestHost.UserJson(Path.GetDirectoryName(log)));
            var calls = 0;
            // The callback answers true on its second call, so replay stops after the second
            // recorded call and returns that call's result as text, here the type name of a Guid
            // list. The later save never runs and no case stays open.
            Assert.Equal(typeof(List<Guid>).ToString(), service.InvokeMethodByJson(log, () => ++calls == 2));
            Assert.False(File.Exists(saved));
            Assert.Null(service.Container.Resolve<IValvariaDocument>().GetCurrentCaseModel());
        }

        [Fact]
        public void UpdateLogFileRewritesTheRecordedPaths()
        {
            var service = TestHost.OpenSample(out var caseId, out var folder);
            var log = Path.Combine(folder, "log.json");
            var workbook = Path.Combine(Path.GetDirectoryName(typeof(RecordTests).Assembly.Location), "Data", "Assays.xlsx");
            service.StartRecord(log);
            try
            {
                // Initialising a separate service during recording is logged as method 0, with the
                // user JSON as its first parameter.
                new VALVARIAService().Initialize(TestHost.UserJson(TestHost.NewFolder()));
                service.OpenCase(Path.Combine(folder, "sample.json"));
                service.ImportFiles(VALVARIAAssayTemplate.AssayTemplate, workbook, new List<string> { "North Sea" });
                service.SaveCase(caseId, Path.Combine(folder, "old.json"));
            }
            finally
            {
                service.PouseRecord();
            }

            var updated = Path.Combine(folder, "updated.json");
            // Returns null on success. Both user paths are moved to the log's own folder, with a
            // trailing backslash on CustomerPath. The workbook keeps its file name in that folder,
            // and both case paths become the given path.
            Assert.Null(service.UpdateLogFile("/cases/new.json", log, updated));
            var methods = (JsonArray)JsonValue.Parse(File.ReadAllText(updated))["methods"];
            JsonValue Value(int method, int parameter) => ((JsonArray)methods[method]["parameters"])[parameter]["value"];
            var user = JsonValue.Parse((string)Value(0, 0))["UserInformation"];
            Assert.Equal((folder, folder + "\\"), ((string)user["ScdCalculationPath"], (string)user["CustomerPath"]));
            Assert.Equal("/cases/new.json", (string)Value(1, 0));
            Assert.Equal(Path.Combine(folder, "Assays.xlsx"), (string)Value(2, 1));
            Assert.Equal("/cases/new.json", (string)Value(3, 1));

            // An empty output path rewrites the log itself.
            Assert.Null(service.UpdateLogFile("/cases/other.json", log, ""));
            Assert.Equal("/cases/other.json", (string)((JsonArray)((JsonArray)JsonValue.Parse(File.ReadAllText(log))["methods"])[1]["parameters"])[0]["value"]);
            // A null log path also returns null rather than throwing.
            Assert.Null(service.UpdateLogFile("/cases/other.json", null, null));
        }
    }
}
