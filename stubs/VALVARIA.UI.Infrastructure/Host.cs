// Stand-in for the host application's shell: the bootstrapper that builds the Unity container and
// loads the module catalog, the document that holds the open cases, the case manager, the options
// and the silent progress and message services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using Microsoft.Practices.Composite.Modularity;
using Unity;

namespace BelneLia.Visualisation.CommonShell
{
    public abstract class CommonShellBootstrapper
    {
        public IUnityContainer Container { get; private set; }

        public void Run()
        {
            Container = new UnityContainer();
            ConfigureContainer();
            var catalog = GetModuleCatalog();
            (catalog as ModuleCatalog)?.Load();
            foreach (var module in catalog.Modules)
            {
                var type = ModuleCatalogExtensions.FindType(module.ModuleType);
                ((IModule)Container.Resolve(type)).Initialize();
            }
        }

        protected virtual void ConfigureContainer()
        {
            var document = new ValvariaDocument(Container);
            Container.RegisterInstance<IUnityContainer>(Container);
            Container.RegisterInstance<IValvariaDocument>(document);
            Container.RegisterInstance<IValvariaOptions>(document.Options);
            Container.RegisterInstance<IValvariaCaseManager>(new ValvariaCaseManager(document));
            Container.RegisterInstance<IValvariaAssayLibraryManager>(document.LibraryManager);
            Container.RegisterInstance<IValvariaUnitTable>(ValvariaUnitTable.Instance);
            Container.RegisterInstance<IValvariaPropertyList>(document.PropertyList);
            Container.RegisterInstance<IValvariaPropertyFilter>(new ValvariaPropertyFilter());
            Container.RegisterInstance<IValvariaImportExternalAssay>(new ValvariaImportExternalAssay(document));
            foreach (var vm in HostViewModels.CreateNamed(document))
                Container.RegisterInstance<IValvariaViewModel>(vm.Type, vm);
        }

        protected virtual IModuleCatalog GetModuleCatalog() => new ModuleCatalog();
    }

    public static class ModuleCatalogExtensions
    {
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        /// <summary>Adds every concrete IModule type of the assembly to the catalog.</summary>
        public static void AddModulesFromAssembly(this ModuleCatalog catalog, Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => typeof(IModule).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
            {
                lock (Types) Types[type.AssemblyQualifiedName] = type;
                catalog.AddModule(new ModuleInfo(type.Name, type.AssemblyQualifiedName));
            }
        }

        internal static Type FindType(string name)
        {
            lock (Types) return Types.TryGetValue(name, out var type) ? type : Type.GetType(name, true);
        }
    }
}

namespace BelneLia.TorroRex.Infrastructure
{
    public interface IValvariaCaseManager
    {
        void SaveCase(IValvariaCase valvariaCase);
        bool SaveAsWithoutOpen(IValvariaCase valvariaCase, string path);
    }

    public class ValvariaCaseManager : IValvariaCaseManager
    {
        private readonly ValvariaDocument _document;
        public ValvariaCaseManager(ValvariaDocument document) { _document = document; }

        /// <summary>Saves the case to its own file; a case never saved goes to the options' CustomerPath.</summary>
        public void SaveCase(IValvariaCase valvariaCase)
        {
            var c = (ValvariaCase)valvariaCase;
            if (string.IsNullOrEmpty(c.FilePath))
                c.FilePath = _document.Options.CustomerFile(c.Name + ".json");
            CaseFile.Write(c, c.FilePath);
            c.IsDirty = false;
        }

        public bool SaveAsWithoutOpen(IValvariaCase valvariaCase, string path)
        {
            if (!(valvariaCase is ValvariaCase c) || string.IsNullOrEmpty(path)) return false;
            CaseFile.Write(c, path);
            return true;
        }
    }
}

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public class ValvariaOptions : IValvariaOptions
    {
        private readonly Dictionary<string, object> _data = new Dictionary<string, object>();
        public VALVARIARunMode RunMode { get; set; }
        public string CurrentId { get; set; }
        public string CustomerPath { get; set; }
        public string ScdCalculationPath { get; set; }
        public string PimsModelPath { get; set; }
        public bool IsAutoMation { get; set; }
        public void SetDataObject(string key, object value) => _data[key] = value;
        public object GetDataObject(string key) => _data.TryGetValue(key, out var value) ? value : null;
        /// <summary>A file in the user's folder, or in the temporary folder when the user has none.</summary>
        public string CustomerFile(string name) => Path.Combine(CustomerPath ?? Path.GetTempPath(), name);
    }

    /// <summary>The open cases, each with its view-model tree, and the library and planning-model views.</summary>
    public class ValvariaDocument : IValvariaDocument
    {
        private readonly List<ValvariaViewModel> _cases = new List<ValvariaViewModel>();
        private ValvariaViewModel _current;
        private ValvariaViewModel _library;

        public ValvariaDocument(IUnityContainer container)
        {
            Container = container;
            ValvariaPropertyListOwner.Current = PropertyList;
            VALVARIALibraryConfiguration.Options = Options;
            ValvariaUnitTable.Instance.CurrentUnitSet = () => SelectedUnitSetCase;
        }

        public IUnityContainer Container { get; }
        public ValvariaOptions Options { get; } = new ValvariaOptions { CustomerPath = Path.GetTempPath() };
        public ValvariaPropertyList PropertyList { get; } = new ValvariaPropertyList();
        public ValvariaAssayLibraryManager LibraryManager { get; } = new ValvariaAssayLibraryManager();
        public ValvariaViewModel PimsTables { get; set; }
        public List<HostViewModels.FilterItem> FilterItems { get; set; } = new List<HostViewModels.FilterItem>();
        private ValvariaViewModel _propertyFilter, _propertyManager;
        public ValvariaViewModel PropertyFilterViewModel => _propertyFilter ?? (_propertyFilter = HostViewModels.CreatePropertyFilter(this));
        public ValvariaViewModel PropertyManagerViewModel => _propertyManager ?? (_propertyManager = HostViewModels.CreatePropertyManager(this));
        public IEnumerable<ValvariaViewModel> Cases => _cases;
        public string SelectedUnitSetCase => _current == null ? null : ((ValvariaCase)_current.Data).UnitSet;

        public void RunCommand(string name, object arg)
        {
            switch (name)
            {
                case "InitializeGlobalUnitSet":
                    var set = arg as string;
                    ValvariaUnitTable.Instance.GlobalUnitSet = ValvariaUnitTable.Instance.UnitSetNames.Contains(set) ? set : "SI";
                    break;
                case "RetrieveViewModelByType":
                    var result = (VALVARIACommandGeneralResult)arg;
                    var type = result.Parameter as string;
                    result.Result = new[] { _library, PimsTables }.Concat(_cases).Where(vm => vm != null)
                        .SelectMany(vm => new[] { vm }.Concat(vm.Descendants())).FirstOrDefault(vm => vm.Type == type);
                    break;
                default:
                    throw new NotSupportedException("Command " + name + " on the document");
            }
        }

        public void AddLibraryModel() => _library = HostViewModels.CreateLibrary(this);

        public ValvariaViewModel Track(ValvariaCase valvariaCase)
        {
            var vm = HostViewModels.CreateCase(this, valvariaCase);
            _cases.Add(vm);
            _current = vm;
            return vm;
        }

        public IValvariaViewModel AddNewCase(string name) =>
            Track(new ValvariaCase { Name = name, UnitSet = ValvariaUnitTable.Instance.GlobalUnitSet });

        public IValvariaViewModel OpenDocument(string path)
        {
            if (!File.Exists(path)) return null;
            var valvariaCase = CaseFile.Read(path);
            valvariaCase.UnitSet = valvariaCase.UnitSet ?? ValvariaUnitTable.Instance.GlobalUnitSet;
            return Track(valvariaCase);
        }

        public IValvariaViewModel GetViewModelByUUID(Guid id) =>
            _cases.FirstOrDefault(c => c.DataId == id) ?? _cases.Select(c => c.GetChildByUUID(id)).FirstOrDefault(vm => vm != null);

        public IValvariaViewModel GetAssayViewModelByUUID(Guid assayId) =>
            _cases.SelectMany(c => c.Descendants()).FirstOrDefault(vm => vm.Type == HostViewModels.AssayType && ((IValvariaAssay)vm.GetDataObject()).uuid == assayId);

        public ValvariaViewModel CaseViewModelOf(IValvariaCase valvariaCase) => _cases.FirstOrDefault(c => c.Data == valvariaCase);

        public IValvariaViewModel GetCurrentCaseModel() => _current;
        public IValvariaCase GetCurrentCase() => _current?.Data as IValvariaCase;
        public IValvariaViewModel GetPimsTableModel() => PimsTables;

        public void CloseCase(IValvariaCase valvariaCase)
        {
            _cases.RemoveAll(c => c.Data == valvariaCase);
            if (_current != null && _current.Data == valvariaCase) _current = _cases.LastOrDefault();
        }

        public void ClearDocument()
        {
            _cases.Clear();
            _current = null;
            PimsTables = null;
        }

        /// <summary>Gives the current case (or, with scope "options", every open case) the new unit set.</summary>
        public void UnitSetChanged(string unitSet, string source, string scope, string newUnitSet)
        {
            if (ValvariaUnitTable.Instance.FindUnitSet(newUnitSet)?.Name != newUnitSet) return;
            foreach (var c in source == "options" ? _cases : _cases.Where(c => c == _current))
                ((ValvariaCase)c.Data).UnitSet = newUnitSet;
        }
    }

    public interface IProgressService { }
    public class SilenceProgressService : IProgressService { }
    public static class VALVARIAProgressWindowHelp
    {
        public static IProgressService Service { get; private set; }
        public static void InitializeService(IProgressService service) => Service = service;
    }

    public interface IMessageService { }
    public class SilenceMessageService : IMessageService { }
    public static class VALVARIAMessageService
    {
        public static IMessageService Service { get; private set; }
        public static void SetMessageService(IMessageService service) => Service = service;
    }

    public static class VALVARIABackgroundWorker { public static bool IsSilence { get; set; } }
    public static class VALVARIALogExtensions { public static bool IsSilence { get; set; } }
}

namespace BelneLia.TorroRex.Localization
{
    public static class VALVARIABasicScreensResource
    {
        public const string TextAllLibrarySource = "All Libraries";
    }
}
