// Stand-in for the host application's assay libraries: a library is a file holding the same data
// contracts as a case file, named by a LibraryConfig; the configuration keeps the registered ones,
// and the custom ones of the user in CustomLibraries.json in the user's CustomerPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.LibraryMigration;
using BelneLia.TorroRex.Localization;
using BelneLia.TorroRex.UI.Infrastructure;

namespace BelneLia.TorroRex.LibraryMigration
{
    public class LibraryConfig
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public bool IsBuildIn { get; set; }
        private bool _isLoaded;
        private string _otherPartPrivilege;
        private int _access;
        public bool IsLoaded { get => _isLoaded; set { _isLoaded = value; VALVARIALibraryConfiguration.SaveIfRegistered(this); } }
        public string OtherPartPrivilege { get => _otherPartPrivilege; set { _otherPartPrivilege = value; VALVARIALibraryConfiguration.SaveIfRegistered(this); } }
        public int Access { get => _access; set { _access = value; VALVARIALibraryConfiguration.SaveIfRegistered(this); } }
        public string GetFullPath() => Path.Combine(FilePath ?? string.Empty, FileName ?? string.Empty);
        public string LibraryName => Path.GetFileNameWithoutExtension(FileName ?? string.Empty);
    }

    /// <summary>The custom libraries: create, add, modify, remove and delete, and their table.</summary>
    public class LibraryManageViewModel : ValvariaViewModel
    {
        private readonly List<LibraryConfig> _configs = new List<LibraryConfig>();

        [Unity.Dependency]
        public IValvariaAssayLibraryManager LibraryManager { get; set; }

        public LibraryManageViewModel() : base("LibraryManageViewModel")
        {
            Build = () => { _configs.Clear(); _configs.AddRange(VALVARIALibraryConfiguration.Libraries.Where(l => !l.IsBuildIn)); };
            Answer("ExportTableModel", _ =>
            {
                var table = new TableModel().AddRow("Name", "Path", "Access");
                foreach (var lc in _configs)
                    table.AddRow(lc.LibraryName, lc.GetFullPath(), ((VALVARIAAccessType)lc.Access).ToString());
                return table;
            });
            On("create", arg =>
            {
                var lc = (LibraryConfig)arg;
                CaseFile.Write(new ValvariaCase { Name = lc.LibraryName }, lc.GetFullPath());
                RegisterWithPrivilege(lc);
            });
            On("add", arg => RegisterWithPrivilege((LibraryConfig)arg));
            On("modify", arg =>
            {
                foreach (var lc in (List<LibraryConfig>)arg)
                {
                    var old = VALVARIALibraryConfiguration.Libraries.FirstOrDefault(l => l.LibraryName == lc.LibraryName || l.GetFullPath() == lc.GetFullPath());
                    if (old != null) VALVARIALibraryConfiguration.Libraries.Remove(old);
                    VALVARIALibraryConfiguration.Register(lc);
                }
            });
            On("remove", arg => Unregister((List<LibraryConfig>)arg, false));
            On("delete", arg => Unregister((List<LibraryConfig>)arg, true));
        }

        private void RegisterWithPrivilege(LibraryConfig lc)
        {
            lc.OtherPartPrivilege = LibraryManager?.GetUserLibraryPrivilege(lc.GetFullPath());
            lc.Access = (int)PrivilegeStringHelper.GetAccessType(lc.OtherPartPrivilege);
            VALVARIALibraryConfiguration.Register(lc);
        }

        private static void Unregister(List<LibraryConfig> configs, bool deleteFiles)
        {
            foreach (var lc in configs)
            {
                VALVARIALibraryConfiguration.Libraries.RemoveAll(l => string.Equals(l.GetFullPath(), lc.GetFullPath(), StringComparison.OrdinalIgnoreCase));
                if (deleteFiles && File.Exists(lc.GetFullPath())) File.Delete(lc.GetFullPath());
            }
            VALVARIALibraryConfiguration.Save();
            VALVARIALibraryConfiguration.OnChanged();
        }
    }
}

namespace BelneLia.TorroRex.Infrastructure
{
    public interface IValvariaAssayLibrary
    {
        string Name { get; }
        IEnumerable<string> AssayNames { get; }
        void AddToLibrary(IValvariaAssay assay);
        void UpdateAssayInLibrary(string name, IValvariaAssay assay);
        void RemoveFromLibrary(string name);
        void OpenForCopy();
        IValvariaAssay CopyToCase(string name, IValvariaCase valvariaCase, string newName);
        void CloseOutLibrary();
    }

    public interface IValvariaAssayLibraryManager
    {
        IValvariaAssayLibrary GetLibrary(string name);
        string GetUserLibraryPrivilege(string libraryKey);
    }

    /// <summary>A library file; each change is written back at once.</summary>
    public class ValvariaAssayLibrary : IValvariaAssayLibrary
    {
        private ValvariaCase _open;
        public ValvariaAssayLibrary(LibraryConfig config) { Config = config; }
        public LibraryConfig Config { get; }
        public string Name => Config.LibraryName;
        public ValvariaCase Load() => _open ?? (File.Exists(Config.GetFullPath()) ? CaseFile.Read(Config.GetFullPath()) : new ValvariaCase { Name = Name });
        public IEnumerable<string> AssayNames => Load().Assays.Select(a => a.Name).ToList();

        private void Change(Action<ValvariaCase> change)
        {
            var library = Load();
            change(library);
            CaseFile.Write(library, Config.GetFullPath());
        }

        public void AddToLibrary(IValvariaAssay assay) => Change(l => l.Assays.Add(CaseFile.Clone((ValvariaAssay)assay)));

        public void UpdateAssayInLibrary(string name, IValvariaAssay assay) => Change(l =>
        {
            var index = l.Assays.FindIndex(a => a.Name == name);
            l.Assays[index] = CaseFile.Clone((ValvariaAssay)assay);
        });

        public void RemoveFromLibrary(string name) => Change(l => l.Assays.RemoveAll(a => a.Name == name));
        public void OpenForCopy() => _open = Load();
        public void CloseOutLibrary() => _open = null;

        public IValvariaAssay CopyToCase(string name, IValvariaCase valvariaCase, string newName)
        {
            var source = Load().Assays.First(a => a.Name == name);
            var copy = source.Copy(newName);
            ((ValvariaCase)valvariaCase).Assays.Add(copy);
            valvariaCase.IsDirty = true;
            return copy;
        }
    }

    public class ValvariaAssayLibraryManager : IValvariaAssayLibraryManager
    {
        public IEnumerable<ValvariaAssayLibrary> Libraries =>
            VALVARIALibraryConfiguration.Libraries.Select(lc => new ValvariaAssayLibrary(lc));

        public IValvariaAssayLibrary GetLibrary(string name) => Libraries.FirstOrDefault(l => l.Name == name);

        /// <summary>"R" for a read-only or missing file, "RW" otherwise; the key is the file's path.</summary>
        public string GetUserLibraryPrivilege(string libraryKey) =>
            File.Exists(libraryKey) && !new FileInfo(libraryKey).IsReadOnly ? "RW" : "R";
    }
}

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public interface ILibraryConfigService
    {
        IEnumerable<LibraryConfig> GetBuildInLibraries();
    }

    public class NoPredefineLibraryConfigService : ILibraryConfigService
    {
        public IEnumerable<LibraryConfig> GetBuildInLibraries() => Enumerable.Empty<LibraryConfig>();
    }

    public static class VALVARIALibraryConfiguration
    {
        public static List<LibraryConfig> Libraries { get; } = new List<LibraryConfig>();

        /// <summary>The options of the last document built; their CustomerPath holds the custom library configs.</summary>
        public static ValvariaOptions Options { get; set; }
        private static string ConfigFile() => Options.CustomerFile("CustomLibraries.json");

        /// <summary>Writes the custom (not built-in) library configs to the user's file.</summary>
        public static void Save() => CaseFile.Write(Libraries.Where(l => !l.IsBuildIn).ToList(), ConfigFile());

        public static void SaveIfRegistered(LibraryConfig lc)
        {
            if (Libraries.Contains(lc)) Save();
        }

        /// <summary>Raised when libraries are registered or unregistered, so the library views refresh.</summary>
        public static event Action Changed;
        public static void OnChanged() => Changed?.Invoke();

        public static void SetLibraryConfigService(ILibraryConfigService service)
        {
            Libraries.Clear();
            Libraries.AddRange(service.GetBuildInLibraries());
            if (File.Exists(ConfigFile()))
                foreach (var lc in CaseFile.Load<List<LibraryConfig>>(ConfigFile()))
                {
                    lc.IsLoaded &= File.Exists(lc.GetFullPath());
                    Libraries.Add(lc);
                }
            OnChanged();
        }

        public static void Register(LibraryConfig lc)
        {
            Libraries.RemoveAll(l => string.Equals(l.GetFullPath(), lc.GetFullPath(), StringComparison.OrdinalIgnoreCase));
            lc.IsLoaded = File.Exists(lc.GetFullPath());
            Libraries.Add(lc);
            Save();
            OnChanged();
        }

        public static IEnumerable<string> GetAllLibraryNames() => Libraries.Select(l => l.LibraryName).ToList();
        public static string GetUITextByLibraryName(string name) => name;
        public static string GetLibraryNameByUIText(string text) => text;

        public static IValvariaAssayLibrary GetEngineLibraryObjectByLibraryName(IValvariaAssayLibraryManager manager, string name) =>
            manager.GetLibrary(name);
    }

    public enum VALVARIAAccessType { ReadOnly, ReadWrite }

    public static class PrivilegeStringHelper
    {
        public static VALVARIAAccessType GetAccessType(string privilege) =>
            privilege != null && privilege.Contains("W") ? VALVARIAAccessType.ReadWrite : VALVARIAAccessType.ReadOnly;
    }

    /// <summary>Lists the assays of the selected library (or all), filtered and shown in the chosen units.</summary>
    public class VALVARIAAssayLibraryManagerViewModel : ValvariaViewModel
    {
        public VALVARIAAssayLibraryManagerViewModel(ValvariaDocument document) : base("VALVARIAAssayLibraryManagerViewModel")
        {
            Document = document;
            HostViewModels.AddLibraryManagerCommands(this);
        }

        public ValvariaDocument Document { get; }
        public string SelectedLibrary { get; set; } = VALVARIABasicScreensResource.TextAllLibrarySource;
        public List<string> DisplayUnits { get; set; } = new List<string>();
        public List<ValvariaAssay> FilteredAssays { get; set; } = new List<ValvariaAssay>();
        public void ApplyFilter() => HostViewModels.ApplyLibraryFilter(this);
    }
}

namespace BelneLia.TorroRex.Utility
{
    public static class VALVARIAUtility
    {
        public static string GetCustomAssayLibraryKeyByFilePath(IValvariaAssayLibraryManager manager, string filePath, string fileName) =>
            Path.Combine(filePath ?? string.Empty, fileName ?? string.Empty);
    }
}
