// Stand-in for the planning-model servicer: each command stores its input on the case or works its
// output out from the case's assays. Inputs are picked out of a command's parameters by type, so the
// calls with and without a case share one path (without a case, the document's current case).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using PSCAssayContract;
using Unity;

namespace BelneLia.TorroRex.PIMSHostWrapper
{
    public class ValvariaPimsServicer : IValvariaPimsServicer
    {
        private readonly IUnityContainer _container;

        public ValvariaPimsServicer(IUnityContainer container) { _container = container; }

        public VALVARIAPimsServicerRunType RunType { get; set; }

        public void RunCommand(VALVARIAServicerCommand command)
        {
            var input = command.Input.Parameters.ToList();
            var valvariaCase = input.OfType<IValvariaCase>().FirstOrDefault();
            var text = input.OfType<string>().ToList();
            var branch = valvariaCase?.PIMSTables.Branches.FirstOrDefault(b => b.Name == text.FirstOrDefault());
            switch (command.Name)
            {
                case "IntializePimsData":
                case "ResetPimsData":
                    Initialize(input, command.Name == "ResetPimsData", input.OfType<AssayExcelFiles>().FirstOrDefault(), input.OfType<IEnumerable<EntityBase>>().FirstOrDefault(),
                        input.OfType<Assays>().FirstOrDefault(), input.OfType<Supplies>().FirstOrDefault(), input.OfType<DistillationUnits>().FirstOrDefault(), text.FirstOrDefault());
                    break;
                case "IntializePimsDataByFile":
                    Initialize(input, false, Read<AssayExcelFiles>(text[0]), Read<List<EntityBase>>(text[1]), Read<Assays>(text[2]), Read<Supplies>(text[3]), Read<DistillationUnits>(text[4]), null);
                    break;
                case "GetDefaultAssayBranchName":
                    command.Output.AddParameter(valvariaCase?.PIMSTables.CurrentBranch ?? string.Empty);
                    break;
                case "BuildPimsTablesNode":
                    var document = Document(input);
                    BuildNode(document, document.GetCurrentCase());
                    break;
                case "SetupPimsDataMapping":
                case "CreatePimsDataMapping":
                case "UpdateMappingData":
                    Map(valvariaCase, input.OfType<VALVARIAServiceMapping>().FirstOrDefault());
                    break;
                case "Recut":
                    if (branch != null) Recut(valvariaCase, branch);
                    break;
                case "GetRecutResult":
                    // Only results of properties still mapped: the service names each by its code.
                    var mapped = Mapped(valvariaCase?.PIMSTables).Select(p => p.PIMSPropertyCode).ToList();
                    if (branch != null)
                        command.Output.AddParameter(new VALVARIARecuttingResultList { BranchName = branch.Name, Results = branch.Results.Where(r => mapped.Contains(r.PropTag)).ToList() });
                    break;
                case "UpdateAllPimsCrudesInRecutList":
                    branch?.Crudes.ForEach(c => c.InRecutList = true);
                    break;
                case "ShowSetupWizard":
                    break; // silent service mode: there is no wizard to show
                default:
                    throw new NotSupportedException("Servicer command " + command.Name);
            }
        }

        private ValvariaDocument Document(List<object> input) =>
            (ValvariaDocument)(input.OfType<IValvariaDocument>().FirstOrDefault() ?? _container.Resolve<IValvariaDocument>());

        private static IEnumerable<T> All<T>(IEnumerable<T> items) => items ?? Enumerable.Empty<T>();

        private static List<PimsPropInfo> Mapped(PimsTables tables) =>
            All(tables?.PropInfoList).Where(p => !string.IsNullOrEmpty(p.AssayManagerPropInstance?.Property?.Name)).ToList();

        /// <summary>Reads a part from beside this assembly; a missing file is an empty part.</summary>
        private static T Read<T>(string fileName) where T : class
        {
            var path = Path.Combine(Path.GetDirectoryName(typeof(ValvariaPimsServicer).Assembly.Location), fileName);
            if (!File.Exists(path)) return null;
            using (var stream = File.OpenRead(path))
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
        }

        /// <summary>
        /// Builds the case's tables: a branch per library entry, holding the crudes supplied to it (each
        /// with its tower and the assay the crudes list names), and every tower with its cuts; the
        /// current branch is the one named, else the first. Nothing is built without a library entry.
        /// Initializing keeps the property mappings; a reset drops them too.
        /// </summary>
        private void Initialize(List<object> input, bool reset, AssayExcelFiles files, IEnumerable<EntityBase> library, Assays assays, Supplies supplies, DistillationUnits units, string branchName)
        {
            var document = Document(input);
            var valvariaCase = input.OfType<IValvariaCase>().FirstOrDefault() ?? document.GetCurrentCase();
            var names = All(library).Select(e => e?.Name).Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();
            if (valvariaCase == null || names.Count == 0) return;
            var tables = valvariaCase.PIMSTables;
            if (reset) tables.PropInfoList.Clear();
            tables.ExcelFiles = All(files?.Files).ToList();
            tables.Towers = All(units?.Items).Select(u => new PimsTower
            {
                Name = u.Name,
                Cuts = All(u.Cuts).Select(c => new PimsTowerCut { Name = c.Name, InitialTemperature = c.InitialTemperature, FinalTemperature = c.FinalTemperature }).ToList()
            }).ToList();
            tables.Branches = names.Select(n => new PimsBranch
            {
                Name = n,
                Crudes = All(supplies?.Items).Where(s => s.Branch == n).Select(s => new PimsCrude
                { Name = s.Name, TowerName = s.Tower, AssayName = All(assays?.Items).FirstOrDefault(a => a.Name == s.Name)?.AssayName }).ToList()
            }).ToList();
            tables.CurrentBranch = names.Contains(branchName) ? branchName : names[0];
            valvariaCase.IsDirty = true;
            BuildNode(document, valvariaCase);
        }

        /// <summary>The document's planning-model table: a branches node with a child per branch of the case.</summary>
        private static void BuildNode(ValvariaDocument document, IValvariaCase valvariaCase)
        {
            if (valvariaCase == null) return;
            var node = new ValvariaViewModel("VALVARIAPimsTablesViewModel", valvariaCase.Name, valvariaCase.PIMSTables);
            var branches = node.Add(new ValvariaViewModel("VALVARIAPimsAssayBranchesViewModel"));
            foreach (var b in valvariaCase.PIMSTables.Branches)
                branches.Add(new ValvariaViewModel("VALVARIAPimsAssayBranchViewModel", b.Name, b));
            document.PimsTables = node;
        }

        /// <summary>
        /// Stores the assay feeding each named crude of the branch and the assay property each code
        /// stands for (an empty property name leaves the code unmapped). A mapping whose branch is not
        /// in the case's tables, or has no name, is ignored.
        /// </summary>
        private static void Map(IValvariaCase valvariaCase, VALVARIAServiceMapping mapping)
        {
            var branch = valvariaCase?.PIMSTables.Branches.FirstOrDefault(b => b.Name == mapping?.BranchName);
            if (branch == null) return;
            foreach (var m in All(mapping.Crudes))
                branch.Crudes.Where(c => c.Name == m.CrudeName).ToList().ForEach(c => c.AssayName = m.AssayName);
            var list = valvariaCase.PIMSTables.PropInfoList;
            foreach (var p in All(mapping.Properties).Where(p => !string.IsNullOrEmpty(p.PIMSPropertyCode)))
            {
                list.RemoveAll(i => i.PIMSPropertyCode == p.PIMSPropertyCode);
                list.Add(new PimsPropInfo
                {
                    PIMSPropertyCode = p.PIMSPropertyCode,
                    AssayManagerPropInstance = string.IsNullOrEmpty(p.PropertyName) ? null : new PimsPropertyInstance { Property = new PimsPropertyName { Name = p.PropertyName } }
                });
            }
            valvariaCase.IsDirty = true;
        }

        /// <summary>
        /// Recuts the crudes of the recut list (every crude of the branch when none is in it) whose
        /// assay is in the case and whose tower is in the tables. Each tower cut gives a result per
        /// mapped property code: Yield is the weight percent distilled between the cut's temperatures
        /// (linear interpolation on the assay's distillation curve) and Value the average of the
        /// assay's cut values, nulls left out, weighted by the yield of each assay cut's overlap with
        /// the tower cut. A property with no value over the cut gives no result.
        /// </summary>
        private static void Recut(IValvariaCase valvariaCase, PimsBranch branch)
        {
            var tables = valvariaCase.PIMSTables;
            var properties = Mapped(tables);
            branch.Results = new List<VALVARIARecuttingResult>();
            foreach (var crude in branch.Crudes.Any(c => c.InRecutList) ? branch.Crudes.Where(c => c.InRecutList) : branch.Crudes)
            {
                var assay = crude.AssayName == null ? null : valvariaCase.FindAssay(crude.AssayName) as ValvariaAssay;
                var tower = tables.Towers.FirstOrDefault(t => t.Name == crude.TowerName);
                if (assay == null || tower == null) continue;
                foreach (var cut in tower.Cuts)
                    foreach (var p in properties)
                    {
                        var value = assay.ValueOver(p.AssayManagerPropInstance.Property.Name, cut.InitialTemperature, cut.FinalTemperature);
                        if (value.HasValue)
                            branch.Results.Add(new VALVARIARecuttingResult
                            {
                                CrudeName = crude.Name, AssayName = assay.Name, TowerName = tower.Name, CutName = cut.Name,
                                InitialTemperature = cut.InitialTemperature, FinalTemperature = cut.FinalTemperature,
                                PropTag = p.PIMSPropertyCode, PropName = p.AssayManagerPropInstance.Property.Name,
                                Value = value.Value, Yield = assay.YieldBetween(cut.InitialTemperature, cut.FinalTemperature)
                            });
                    }
            }
            valvariaCase.IsDirty = true;
        }
    }
}
