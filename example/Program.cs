// The calling host's part: start the service, open a case file, print its assays summary and,
// when a second path is given, save the case there.
using System;
using System.IO;
using BelneLia.TorroRex.ServiceHostWrapper;

namespace Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Example.exe case.json [out.json]");
                return 2;
            }

            var service = new VALVARIAService();
            var customerPath = Path.Combine(Path.GetTempPath(), "valvaria-example") + "/";
            service.Initialize("{\"UnitSet\":\"SI\",\"UserInformation\":{\"DisplayText\":\"Example\",\"ID\":\"example\",\"CustomerPath\":\"" + customerPath + "\"}}");

            var caseId = service.OpenCaseFile(Path.GetFullPath(args[0]));
            if (caseId == Guid.Empty)
            {
                Console.Error.WriteLine("cannot open " + args[0]);
                return 1;
            }

            Console.WriteLine(service.GetAssaysSummary(caseId));
            if (args.Length > 1)
            {
                var saved = service.SaveCase(caseId, Path.GetFullPath(args[1]));
                Console.WriteLine(saved ? "saved to " + args[1] : "not saved");
            }
            return 0;
        }
    }
}
