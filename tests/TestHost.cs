/*
 * Creates services the way a host does, each with a fresh temporary folder and a user JSON naming
 * that folder. It also writes the two-assay sample case the tests open. The uuids in the sample
 * come from the BrentId and ArabId constants, so tests can check recorded ids against them.
 */
using System;
using System.IO;

namespace BelneLia.TorroRex.ServiceHostWrapper.Tests
{
    /// <summary>Starts services the way a calling host does and writes the files the tests open.</summary>
    internal static class TestHost
    {
        public const string BrentId = "6f1c2b1e-0000-4000-8000-0000000000a1";
        public const string ArabId = "6f1c2b1e-0000-4000-8000-0000000000a2";

        /// <summary>
        /// Both assays have the same three cuts (30-180-350-700 C), density in kg/m3, sulfur in wt%
        /// and a cumulative distillation curve. Brent's Diesel sulfur is null so that tests can
        /// check how a missing value is handled.
        /// </summary>
        public const string SampleCase = @"{""uuid"":""6f1c2b1e-0000-4000-8000-000000000001"",""Name"":""Sample"",""Assays"":[
 {""uuid"":""" + BrentId + @""",""Name"":""Brent"",
  ""Description"":{""Status"":0,""Country"":""United Kingdom"",""Region"":""Europe"",""API"":38.3,""Sulfur"":0.4},
  ""Cuts"":[{""Name"":""Naphtha"",""InitialTemperature"":30,""FinalTemperature"":180},{""Name"":""Diesel"",""InitialTemperature"":180,""FinalTemperature"":350},{""Name"":""Residue"",""InitialTemperature"":350,""FinalTemperature"":700}],
  ""Properties"":[{""Name"":""StdLiquidDensity"",""Values"":[730,840,950]},{""Name"":""Sulfur"",""Values"":[0.02,null,1.1]}],
  ""Distillation"":[{""Percent"":0,""Temperature"":30},{""Percent"":25,""Temperature"":180},{""Percent"":60,""Temperature"":350},{""Percent"":100,""Temperature"":700}],
  ""LightEnds"":[{""Component"":""Propane"",""Value"":0.5},{""Component"":""Butane"",""Value"":1.5}]},
 {""uuid"":""" + ArabId + @""",""Name"":""Arab Light"",
  ""Description"":{""Status"":0,""Country"":""Saudi Arabia"",""Region"":""Middle East"",""API"":33.4,""Sulfur"":1.8},
  ""Cuts"":[{""Name"":""Naphtha"",""InitialTemperature"":30,""FinalTemperature"":180},{""Name"":""Diesel"",""InitialTemperature"":180,""FinalTemperature"":350},{""Name"":""Residue"",""InitialTemperature"":350,""FinalTemperature"":700}],
  ""Properties"":[{""Name"":""StdLiquidDensity"",""Values"":[740,850,980]},{""Name"":""Sulfur"",""Values"":[0.05,1.2,3.1]}],
  ""Distillation"":[{""Percent"":0,""Temperature"":30},{""Percent"":20,""Temperature"":180},{""Percent"":50,""Temperature"":350},{""Percent"":100,""Temperature"":700}],
  ""LightEnds"":[{""Component"":""Butane"",""Value"":1.0}]}]}";

        public static string NewFolder()
        {
            // A new Guid per call keeps concurrent or repeated tests from sharing files.
            var folder = Path.Combine(Path.GetTempPath(), "valvaria-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Backslashes are doubled so Windows paths stay valid JSON strings. CustomerPath gets a
        /// trailing slash, ScdCalculationPath does not, and ID u42 is what recording writes as
        /// user_id.
        /// </summary>
        public static string UserJson(string folder, string unitSet = "SI") =>
            "{\"UnitSet\":\"" + unitSet + "\",\"UserInformation\":{\"DisplayText\":\"Test User\",\"DomainPath\":\"corp\",\"CustomerPath\":\"" +
            folder.Replace("\\", "\\\\") + "/\",\"ID\":\"u42\",\"ScdCalculationPath\":\"" + folder.Replace("\\", "\\\\") + "\"}}";

        public static VALVARIAService NewService(out string folder, string unitSet = "SI")
        {
            folder = NewFolder();
            var service = new VALVARIAService();
            service.Initialize(UserJson(folder, unitSet));
            return service;
        }

        public static string WriteSampleCase(string folder, string name = "sample.json")
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, SampleCase);
            return path;
        }

        /// <summary>A service with the sample case open; returns the case view-model id.</summary>
        public static VALVARIAService OpenSample(out Guid caseId, out string folder)
        {
            var service = NewService(out folder);
            // The sample is written as sample.json in the folder, a path some record tests reopen.
            caseId = service.OpenCaseFile(WriteSampleCase(folder));
            return service;
        }
    }
}
