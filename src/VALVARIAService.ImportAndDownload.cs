/*
 * Connects callers to the assay library manager, the document's view-model tree and named view
 * models resolved from the Unity container. Most methods first record their call name, parameter
 * types and values with VALVARIAServiceTracer. They then either call a resolved service directly,
 * or fill a VALVARIACommandGeneralResult, run a named command and read back its Result. Library
 * deletion and import go through the library manager and an import service, then mark view models
 * dirty or map the returned uuids to view-model DataIds. Tab-string and branch lookups walk
 * view-model children by Type or Name and return an empty string or Guid.Empty when a step is
 * missing.
 */
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.LibraryMigration;
using BelneLia.TorroRex.UI;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelneLia.TorroRex.ServiceHostWrapper
{
    public partial class VALVARIAService
    {
        /// <summary>
        /// Removes each named assay from the engine library matching a UI library name, then flags
        /// the library view model and its summary entry dirty. It returns silently when the
        /// manager, library, case view model or case data object can't be found, so the caller gets
        /// no sign that nothing was removed.
        /// </summary>
        public void DeleteAssayFromLibrary(Guid casevmid, string libraryname, List<string> assaynames)
        {
            // The engine library is found through the real name converted here, while the summary
            // entry further down is matched against the original UI text passed in.
            string realLibraryName = VALVARIALibraryConfiguration.GetLibraryNameByUIText(libraryname);
            IValvariaAssayLibraryManager manager = Container.Resolve<IValvariaAssayLibraryManager>();
            if (manager == null) return;
            IValvariaAssayLibrary library = VALVARIALibraryConfiguration.GetEngineLibraryObjectByLibraryName(manager, realLibraryName);
            if (library == null) return;
            var document = Container.Resolve<IValvariaDocument>();
            IValvariaViewModel caseValvaria = document.GetViewModelByUUID(casevmid);
            if (caseValvaria == null) return;
            IValvariaCase afamcase = caseValvaria.GetDataObject() as IValvariaCase;
            if (afamcase == null) return;
            // Tracing runs only after every lookup has succeeded, and it logs the case data
            // object's uuid in place of the casevmid argument, labelled "casevmid".
            VALVARIAServiceTracer.AddInformation("DeleteAssayFromLibrary", new List<Type>() { typeof(Guid), typeof(string), typeof(List<string>) }, new ArrayList() { afamcase.uuid, libraryname, assaynames }, new List<string>() { "casevmid", null, null });
            // Names are removed in list order and handed to the library as given, with no check
            // here that the library holds them.
            foreach (var assayname in assaynames)
            {
                library.RemoveFromLibrary(assayname);
            }
            // The library view model is fetched by a document command: Parameter carries the
            // view-model type name and Result carries the match back, so a non-view-model Result
            // skips all dirty flags.
            VALVARIACommandGeneralResult result = new VALVARIACommandGeneralResult();
            result.Parameter = "VALVARIALibraryViewModel";
            document.RunCommand("RetrieveViewModelByType", result);
            if (result.Result is IValvariaViewModel)
            {
                IValvariaViewModel libraryvm = result.Result as IValvariaViewModel;
                libraryvm.IsDirty = true;
                IValvariaViewModel summaryvm = libraryvm.GetChildByType("VALVARIAAssayLibrarySummaryViewModel");
                if (summaryvm != null)
                {
                    // The summary item is matched by exact, case-sensitive Name against the UI
                    // library name; a missing summary or item only skips that flag, while the
                    // library view model stays flagged.
                    IValvariaViewModel libsumitemvm = summaryvm.Children.FirstOrDefault(v => string.Equals(v.Name, libraryname));
                    if (libsumitemvm != null)
                    {
                        libsumitemvm.IsDirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the configured libraries whose IsBuildIn flag is false, in configuration order;
        /// the list is empty when every library is built in.
        /// </summary>
        public List<LibraryConfig> GetAllCostumerConfigs()
        {
            VALVARIAServiceTracer.AddInformation("GetAllCostumerConfigs", new List<Type>() { }, new ArrayList() { }, new List<string>() { });
            var output = new List<LibraryConfig>();
            foreach (LibraryConfig lc in VALVARIALibraryConfiguration.Libraries)
            {
                if (!lc.IsBuildIn)
                {
                    output.Add(lc);
                }
            }
            return output;
        }

        /// <summary>
        /// Imports the named assays from a file and returns a JSON string whose flag is true only
        /// when the import produced at least one uuid. For Excel assay templates the entries of
        /// assaynames are overwritten in place with sheet names, so the caller's list changes and
        /// the returned AssayNames hold those sheet names.
        /// </summary>
        public string ImportFiles(VALVARIAAssayTemplate importtype, string fullpath, List<string> assaynames)
        {
            VALVARIAServiceTracer.AddInformation("ImportFiles", new List<Type>() { typeof(VALVARIAAssayTemplate), typeof(string), typeof(List<string>) }, new ArrayList() { importtype, fullpath, assaynames }, new List<string>() { null, null, null });
            // Both flags need the AssayTemplate type, and the extension test ignores case, so
            // ".XLSX" counts; other templates or extensions skip the sheet mapping and pass the
            // names through unchanged.
            bool isexcel2003 = importtype == VALVARIAAssayTemplate.AssayTemplate && string.Equals(".xls", Path.GetExtension(fullpath), StringComparison.CurrentCultureIgnoreCase);
            bool isexcel2007 = importtype == VALVARIAAssayTemplate.AssayTemplate && string.Equals(".xlsx", Path.GetExtension(fullpath), StringComparison.CurrentCultureIgnoreCase);
            if (isexcel2003 || isexcel2007)
            {
                FlexCel.XlsAdapter.XlsFile excelFile = new FlexCel.XlsAdapter.XlsFile(fullpath);
                var sheets = new Dictionary<string, string>();
                // FlexCel sheet, row and column indexes start at 1, so each pass reads cells A1,
                // B1 and C1 of sheet i.
                for (int i = 1; i <= excelFile.SheetCount; i++)
                {
                    int rowIndex = -1;
                    var objnameA1 = excelFile.GetCellValue(i, 1, 1, ref rowIndex);
                    string nameA1 = objnameA1 != null ? objnameA1.ToString().Trim().ToUpperInvariant() : "";
                    var objvalueB1 = excelFile.GetCellValue(i, 1, 2, ref rowIndex);
                    string valueB1 = objvalueB1 != null ? objvalueB1.ToString().Trim() : "";
                    var objerrorC1 = excelFile.GetCellValue(i, 1, 3, ref rowIndex);
                    string errorC1 = objerrorC1 != null ? objerrorC1.ToString().Trim() : "";
                    // A sheet qualifies when trimmed, upper-cased A1 is "ASSAY NAME", B1 is not
                    // empty and C1 is empty. For example, A1 " assay name ", B1 "Alpha" and a
                    // blank C1 on sheet "Sheet2" map "Alpha" to "Sheet2".
                    if (nameA1 == "ASSAY NAME" && !string.IsNullOrEmpty(valueB1) && string.IsNullOrEmpty(errorC1))
                    {
                        sheets.Add(excelFile.GetSheetName(i), valueB1);
                    }
                }

                // A requested name equal to some sheet's B1 value, compared case-sensitively, is
                // replaced by that sheet's name; unmatched names stay as passed. After a
                // replacement, later entries in the loop are compared against the new sheet name.
                for (int i = 0; i < assaynames.Count; i++)
                {
                    foreach (KeyValuePair<string, string> kv in sheets)
                    {
                        if (string.Equals(assaynames[i], kv.Value))
                        {
                            assaynames[i] = kv.Key;
                        }
                    }
                }
            }
            // The import service fills ids with the uuids it created; the list is passed in empty
            // and read back afterwards.
            var ids = new List<Guid>();
            var importexternal = Container.Resolve<IValvariaImportExternalAssay>();
            importexternal.ExecuteImportExternalAssaySilence(importtype, fullpath, assaynames, ids);
            var assayvmids = new List<string>();
            if (ids.Count > 0)
            {
                var document = Container.Resolve<IValvariaDocument>();
                // Each uuid is mapped to its assay view model's DataId as a string; uuids with no
                // view model are dropped, so Message can hold fewer entries than ids.
                foreach (var id in ids)
                {
                    IValvariaViewModel assayvm = document.GetAssayViewModelByUUID(id);
                    if (assayvm != null)
                        assayvmids.Add(assayvm.DataId.ToString());
                }

                var keyvalue = new Dictionary<string, List<string>>();
                keyvalue.Add("Message", assayvmids);
                keyvalue.Add("AssayNames", assaynames);
                return JsonResultStringCreator.ResultAllString(true, keyvalue);
            }
            else
            {
                // With no uuids, the same two keys are returned with an empty Message list and a
                // false flag.
                var keyvalue = new Dictionary<string, List<string>>();
                keyvalue.Add("Message", assayvmids);
                keyvalue.Add("AssayNames", assaynames);
                return JsonResultStringCreator.ResultAllString(false, keyvalue);
            }
        }

        public List<string> GetAssayNameFromFile(VALVARIAAssayTemplate importtype, string fullpath)
        {
            VALVARIAServiceTracer.AddInformation("GetAssayNameFromFile", new List<Type>() { typeof(VALVARIAAssayTemplate), typeof(string) }, new ArrayList() { importtype, fullpath }, new List<string>() { null, null });
            var importexternal = Container.Resolve<IValvariaImportExternalAssay>();
            return importexternal.GetAssayNameFromFile(importtype, fullpath);
        }

        /// <summary>
        /// InitializeDownloadHistory runs before GetAllDownloadAssay on every call; the method
        /// returns null when the command's Result is not a TableModel.
        /// </summary>
        public TableModel GetAllDownloadAssay()
        {
            VALVARIAServiceTracer.AddInformation("GetAllDownloadAssay", new List<Type>() { }, new ArrayList() { }, new List<string>() { });
            var downloadvm = Container.Resolve<IValvariaViewModel>("VALVARIADownloadAssayViewModel");
            VALVARIACommandGeneralResult downloadresult = new VALVARIACommandGeneralResult();
            downloadvm.RunCommand("InitializeDownloadHistory", null);
            downloadvm.RunCommand("GetAllDownloadAssay", downloadresult);
            if (downloadresult.Result is TableModel)
            {
                return downloadresult.Result as TableModel;
            }
            return null;
        }

        /// <summary>
        /// Returns the DataIds of the downloaded assays' view models, or null rather than an empty
        /// list when caseid is Guid.Empty. Apart from that check and the trace, caseid takes no
        /// part in the download.
        /// </summary>
        public List<Guid> DownloadAssay(Guid caseid, List<string> assayurl)
        {
            VALVARIAServiceTracer.AddInformation("DownloadAssay", new List<Type>() { typeof(Guid), typeof(List<string>) }, new ArrayList() { caseid, assayurl }, new List<string>() { "casevmid", null });
            if (Equals(caseid, Guid.Empty))
            {
                return (null);
            }
            var downloadvm = Container.Resolve<IValvariaViewModel>("VALVARIADownloadAssayViewModel");
            VALVARIACommandGeneralResult downloadresult = new VALVARIACommandGeneralResult();
            // The URL list goes in through Parameter, and the command is expected to put a
            // List<Guid> of assay view-model uuids in Result.
            downloadresult.Parameter = assayurl;
            downloadvm.RunCommand("InitializeDownloadHistory", null);
            downloadvm.RunCommand("DownloadAssay", downloadresult);
            var resultids = downloadresult.Result as List<Guid>;
            List<Guid> ret = new List<Guid>();
            var document = Container.Resolve<IValvariaDocument>();
            // No id list gives an empty list; an id with no assay view model is left out.
            foreach (Guid assayvmid in resultids ?? new List<Guid>())
            {
                IValvariaViewModel assayvm = document.GetAssayViewModelByUUID(assayvmid);
                if (assayvm != null)
                {
                    ret.Add(assayvm.DataId);
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns true whenever the file exists, even if no configured library has that path, and
        /// false otherwise. This method writes no trace entry.
        /// </summary>
        public bool UpdateCustomLibrary(string filepath, string libraryname)
        {
            if (File.Exists(filepath))
            {
                string filename = Path.GetFileNameWithoutExtension(filepath);
                if (string.IsNullOrEmpty(libraryname))
                {
                    libraryname = filename;
                }
                var manager = Container.Resolve<IValvariaAssayLibraryManager>();
                foreach (LibraryConfig lc in VALVARIALibraryConfiguration.Libraries)
                {
                    // Paths are compared ignoring case. Each matching config is marked loaded, and
                    // its privilege is refreshed from the manager under the key built from the
                    // config's own path and file name.
                    if (string.Equals(filepath, lc.GetFullPath(), StringComparison.OrdinalIgnoreCase))
                    {
                        lc.IsLoaded = true;
                        string libkey = VALVARIAUtility.GetCustomAssayLibraryKeyByFilePath(manager, lc.FilePath, lc.FileName);
                        lc.OtherPartPrivilege = manager.GetUserLibraryPrivilege(libkey);
                        // Access stores the integer value of the access type parsed from the
                        // privilege string just fetched.
                        lc.Access = (int)PrivilegeStringHelper.GetAccessType(lc.OtherPartPrivilege);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// A new LibraryManageViewModel is created on every call. BuildUp injects its dependencies
        /// and BuildData fills it before the "delete" command receives the configs to remove.
        /// </summary>
        public void DeleteCustomLibrary(List<LibraryConfig> lcs)
        {
            VALVARIAServiceTracer.AddInformation("DeleteCustomLibrary", new List<Type>() { typeof(List<LibraryConfig>) }, new ArrayList() { lcs }, new List<string>() { null });
            LibraryManageViewModel libraryvm = new LibraryManageViewModel();
            Container.BuildUp(libraryvm);
            libraryvm.BuildData();
            libraryvm.RunCommand("delete", lcs);
        }

        /// <summary>
        /// Returns the DataId of the branch whose Name equals branchname (case-sensitive) under the
        /// PIMS table's branches view model. It returns Guid.Empty when the table, the branches
        /// view model or the branch is missing.
        /// </summary>
        public Guid GetReCutViewModelId(string branchname)
        {
            var document = Container.Resolve<IValvariaDocument>();
            var pimstable = document.GetPimsTableModel();
            if (pimstable == null)
            {
                return Guid.Empty;
            }
            var branchesvm = pimstable.GetChildByType("VALVARIAPimsAssayBranchesViewModel");
            if (branchesvm == null)
            {
                return Guid.Empty;
            }
            var branch = branchesvm.Children.FirstOrDefault(c => string.Equals(c.Name, branchname));
            if (branch == null)
            {
                return Guid.Empty;
            }
            return branch.DataId;
        }

        /// <summary>
        /// Returns the name of the created property, or an empty string when the command yields no
        /// IValvariaProperty.
        /// </summary>
        public string CreateUserProperty(VALVARIAPropertyData propData)
        {
            VALVARIAServiceTracer.AddInformation("CreateUserProperty", new List<Type>() { typeof(VALVARIAPropertyData) }, new ArrayList() { propData }, new List<string>() { null });
            var propertymanager = Container.Resolve<IValvariaViewModel>("VALVARIAPropertyManagerViewModel");
            VALVARIACommandGeneralResult createresult = new VALVARIACommandGeneralResult();
            createresult.Parameter = propData;
            // The command is CreateFormulaProperty; the property data goes in Parameter and the
            // created property comes back in Result.
            propertymanager.RunCommand("CreateFormulaProperty", createresult);
            IValvariaProperty propAdded = createresult.Result as IValvariaProperty;
            if (propAdded != null)
            {
                return propAdded.Name;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the name of the updated property, or an empty string when the command yields no
        /// IValvariaProperty.
        /// </summary>
        public string UpdateUserProperty(VALVARIAPropertyData propData)
        {
            VALVARIAServiceTracer.AddInformation("UpdateUserProperty", new List<Type>() { typeof(VALVARIAPropertyData) }, new ArrayList() { propData }, new List<string>() { null });
            var propertymanager = Container.Resolve<IValvariaViewModel>("VALVARIAPropertyManagerViewModel");
            VALVARIACommandGeneralResult updateresult = new VALVARIACommandGeneralResult();
            updateresult.Parameter = propData;
            // Same exchange as creation, but through the UpdateUserProperty command.
            propertymanager.RunCommand("UpdateUserProperty", updateresult);
            IValvariaProperty propUpdated = updateresult.Result as IValvariaProperty;
            if (propUpdated != null)
            {
                return propUpdated.Name;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Unlike create and update, this method checks that the property manager was resolved, and
        /// it returns nothing, so the command's Result is ignored.
        /// </summary>
        public void UpdateAllAssaysWithProperty(VALVARIAPropertyData propData)
        {
            VALVARIAServiceTracer.AddInformation("UpdateAllAssaysWithProperty", new List<Type>() { typeof(VALVARIAPropertyData) }, new ArrayList() { propData }, new List<string>() { null });
            var propertymanager = Container.Resolve<IValvariaViewModel>("VALVARIAPropertyManagerViewModel");
            if (propertymanager != null)
            {
                VALVARIACommandGeneralResult updateresult = new VALVARIACommandGeneralResult();
                updateresult.Parameter = propData;
                propertymanager.RunCommand("UpdateAllAssaysWithProperty", updateresult);
            }
        }

        /// <summary>
        /// Walks from the case view model to its first child of Type VALVARIAAssaysViewModel, then
        /// to the first assay whose data object name matches exactly, then to that assay's input
        /// view model. BuildData runs before GetDataString(null), and any missing step yields an
        /// empty string.
        /// </summary>
        public string GetAssayInputTabString(Guid casevmid, string assayname)
        {
            var document = Container.Resolve<IValvariaDocument>();
            IValvariaViewModel vm = document.GetViewModelByUUID(casevmid);
            if (vm == null)
            {
                return string.Empty;
            }
            IValvariaViewModel assayroot = vm.Children.FirstOrDefault(vm2 => string.Equals(vm2.Type, "VALVARIAAssaysViewModel"));
            if (assayroot == null)
            {
                return string.Empty;
            }
            // Children whose data object is not an IValvariaAssay are skipped, and the first name
            // match wins if names repeat.
            IValvariaViewModel afamvm = assayroot.Children.FirstOrDefault(vm2 =>
            {
                var valvaria = vm2.GetDataObject() as IValvariaAssay;
                return valvaria != null && string.Equals(assayname, valvaria.Name);
            });
            if (afamvm != null)
            {
                var inputvm = afamvm.Children.FirstOrDefault(vm2 => string.Equals(vm2.Type, "VALVARIAInputViewModel"));
                if (inputvm != null)
                {
                    inputvm.BuildData();
                    return inputvm.GetDataString(null);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Follows the same path as GetAssayInputTabString, then goes one step deeper to the input
        /// view model's pure-component child, building and reading that child instead.
        /// </summary>
        public string GetAssayPureComponentTabString(Guid casevmid, string assayname)
        {
            var document = Container.Resolve<IValvariaDocument>();
            IValvariaViewModel vm = document.GetViewModelByUUID(casevmid);
            if (vm == null)
            {
                return string.Empty;
            }
            IValvariaViewModel assayroot = vm.Children.FirstOrDefault(vm2 => string.Equals(vm2.Type, "VALVARIAAssaysViewModel"));
            if (assayroot == null)
            {
                return string.Empty;
            }
            IValvariaViewModel afamvm = assayroot.Children.FirstOrDefault(vm2 =>
            {
                var valvaria = vm2.GetDataObject() as IValvariaAssay;
                return valvaria != null && string.Equals(assayname, valvaria.Name);
            });
            if (afamvm != null)
            {
                var inputvm = afamvm.Children.FirstOrDefault(vm2 => string.Equals(vm2.Type, "VALVARIAInputViewModel"));
                if (inputvm != null)
                {
                    var purecomponentvm = inputvm.GetChildByType("VALVARIAPureComponentViewModel");
                    if (purecomponentvm != null)
                    {
                        purecomponentvm.BuildData();
                        return purecomponentvm.GetDataString(null);
                    }
                }
            }
            return string.Empty;
        }
    }
}
