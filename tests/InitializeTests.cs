/*
 * Verifies what VALVARIAService.Initialize builds from its argument: options read from the user
 * JSON, the servicer run type, the unit set, silent progress and message services, and any modules
 * that AdditionModules.xml names. ProbeModule is the module named there. Its Initialize registers
 * a named string in the shared container, and the test resolves that string to prove the module
 * ran.
 */
using System.IO;
using System.Reflection;
using BelneLia.TorroRex.UI.Infrastructure;
using Microsoft.Practices.Composite.Modularity;
using Unity;
using Xunit;

namespace BelneLia.TorroRex.ServiceHostWrapper.Tests
{
    /// <summary>Loaded through AdditionModules.xml by the project's own module loading.</summary>
    public class ProbeModule : IModule
    {
        /// <summary>
        /// The container handed to the module by the module loader, where it leaves its marker.
        /// </summary>
        private readonly IUnityContainer _container;
        public ProbeModule(IUnityContainer container) { _container = container; }
        /// <summary>
        /// Registers the marker string under the name "ProbeModule", which the test resolves.
        /// </summary>
        public void Initialize() => _container.RegisterInstance("ProbeModule", "initialized");
    }

    public class InitializeTests
    {
        [Fact]
        public void InitializeSetsOptionsServicersUnitsAndHostViews()
        {
            var folder = TestHost.NewFolder();
            var service = new VALVARIAService();
            // The "Field" argument is reflected below by temperatures in F.
            Assert.True(service.Initialize(TestHost.UserJson(folder, "Field")));

            var options = service.Container.Resolve<IValvariaOptions>();
            Assert.Equal(VALVARIARunMode.JsonByWebDesign, options.RunMode);
            Assert.Equal("u42", options.CurrentId);
            // CustomerPath gets a trailing slash, while ScdCalculationPath keeps the folder
            // exactly as given.
            Assert.Equal(folder + "/", options.CustomerPath);
            Assert.Equal(folder, options.ScdCalculationPath);
            Assert.Equal("Test User", options.GetDataObject("User"));
            Assert.True(service.PimsService.ValvariaOptions.IsAutoMation);
            // Right after Initialize the run type is FMB; PimsTests shows it changes once PIMS
            // data is initialized.
            Assert.Equal(VALVARIAPimsServicerRunType.FMB, service.Container.Resolve<IValvariaPimsServicer>("VALVARIAPimsServicer").RunType);
            Assert.Equal("F", service.GetCurrentUnit(service.CreateNewCase("c"), "Temperature"));

            var retrieve = new VALVARIACommandGeneralResult { Parameter = "VALVARIALibraryViewModel" };
            // The command writes the found view model into the result object's Result, so the
            // parameter is both input and output.
            service.Container.Resolve<IValvariaDocument>().RunCommand("RetrieveViewModelByType", retrieve);
            Assert.Equal("VALVARIALibraryViewModel", ((IValvariaViewModel)retrieve.Result).Type);
            // Progress and message output go to the silent services, so no window is shown while
            // running headless.
            Assert.IsType<SilenceProgressService>(VALVARIAProgressWindowHelp.Service);
            Assert.IsType<SilenceMessageService>(VALVARIAMessageService.Service);
        }

        [Fact]
        public void EmptyArgumentsGiveSIAndKeepTheConfiguredCalculationPath()
        {
            // Null and empty arguments are both accepted.
            foreach (var args in new[] { null, "" })
            {
                var service = new VALVARIAService();
                Assert.True(service.Initialize(args));
                // Without a user JSON the temperature unit is C, and no calculation path is set.
                Assert.Equal("C", service.GetCurrentUnit(service.CreateNewCase("c"), "Temperature"));
                Assert.Null(service.Container.Resolve<IValvariaOptions>().ScdCalculationPath);
            }
        }

        [Fact]
        public void ModuleNamedInAdditionModulesIsLoadedAndInitialized()
        {
            var folder = Path.GetDirectoryName(typeof(VALVARIAService).Assembly.Location);
            var xml = Path.Combine(folder, "AdditionModules.xml");
            // The file is written beside the service assembly and names the test assembly, so
            // Initialize loads ProbeModule from it.
            File.WriteAllText(xml, "<ModuleList><Module AssemblyName=\"" + Assembly.GetExecutingAssembly().GetName().Name + "\" /></ModuleList>");
            try
            {
                var service = new VALVARIAService();
                service.Initialize(null);
                Assert.Equal("initialized", service.Container.Resolve<string>("ProbeModule"));
            }
            finally
            {
                // Deleting the file in finally keeps later services from loading the probe module.
                File.Delete(xml);
            }
        }
    }
}
