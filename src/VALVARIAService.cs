/*
 * Runs the application without a user interface so outside callers can drive it. The constructor
 * makes missing assemblies load from the folder of the executing assembly. Initialize parses a
 * JSON argument string, runs the shell bootstrapper, copies user and unit settings into the
 * options, and stores the bootstrapper's Unity container. It also replaces progress, message and
 * logging output with silent versions. The other public methods all resolve documents, view models
 * and managers from that container, and they fail if Container has not been set first. Most of
 * them record the call through VALVARIAServiceTracer and pass data between view models through
 * RunCommand and VALVARIACommandGeneralResult objects.
 */
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Json;
using System.Linq;
using System.Reflection;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Localization;

namespace BelneLia.TorroRex.ServiceHostWrapper
{
    public partial class VALVARIAService
    {
        /// <summary>
        /// Backing field for PimsService. It stays null until that property is first read and then
        /// holds the single cached instance.
        /// </summary>
        private ValvariaPimsService _pimsService;

        /// <summary>
        /// Set from the ID in the UserInformation JSON during Initialize. It stays null when no
        /// user information was given.
        /// </summary>
        private string userID;

        /// <summary>
        /// Gets the Service Wrapper instance.
        /// </summary>
        public ValvariaPimsService PimsService
        {
            get 
            {
                // The instance is created and injected on first access only, so Container must
                // already be set (normally by Initialize) before PimsService is read.
                if (_pimsService == null)
                {
                    _pimsService = new ValvariaPimsService();
                    // Injection runs before the options are touched, because ValvariaOptions is
                    // only available once BuildUp has filled it in.
                    this.Container.BuildUp(_pimsService);
                    // Marks this instance's options for automation. The flag is set on the options
                    // object that BuildUp injected.
                    _pimsService.ValvariaOptions.IsAutoMation = true;
                }

                return _pimsService;
            }
        }

        /// <summary>
        /// The dlls in the same location of exe. 
        /// </summary>
        public VALVARIAService()
        {
            // Each new instance subscribes the static handler again for the whole AppDomain, so
            // loads that the runtime cannot satisfy fall back to the folder next to this assembly.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// Fix add-in can't load dll issue.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Returning null tells the runtime that this handler could not supply the assembly,
            // and resolution then continues or fails as usual.
            Assembly result = null;

            // This is the folder of the assembly containing this code, which need not be the
            // folder of the process executable.
            string executablePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (!string.IsNullOrEmpty(args.Name))
            {
                AssemblyName an = new AssemblyName(args.Name);
                string filename = Path.Combine(executablePath, an.Name + ".dll");
                if (File.Exists(filename))
                {
                    // LoadFile loads exactly this path, without probing anywhere else.
                    result = Assembly.LoadFile(filename);
                }
            }

            return result;
        }

        /// <summary>
        /// Holding container for VALVARIA.
        /// </summary>
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Initialize the calculation service like SR limit.  
        /// </summary>
        /// <param name="args"></param>
        /// <returns>if initialize succeed</returns>
        public bool Initialize(String args)
        {
            // Records the call with its raw argument string before any parsing happens.
            VALVARIAServiceTracer.AddInformation("Initialize",
                new List<System.Type> { typeof(string) }, new ArrayList { args }, new List<string> { null });

            //Default value.
            string unitSet = "SI";
            // Stays null when args is null or empty, and then none of the user-dependent options
            // below are touched.
            VALVARIAUserInformation userInfo = null;

            // parse arguments

            if (!string.IsNullOrEmpty(args))
            {
                // Anything that parses but is not a JSON object gives null here, which skips the
                // unit set. A missing "UnitSet" key keeps the default.
                var root = JsonObject.Parse(args) as JsonObject;

                // The key check here means GetUnitSet never takes its own empty-string branch on
                // this path.
                if (root != null && root.ContainsKey("UnitSet"))
                {
                    unitSet = GetUnitSet(root);
                }

                // Null when the JSON is not an object or has no "UserInformation" key; an empty
                // VALVARIAUserInformation when that key holds something other than an object.
                userInfo = root == null ? null : GetUserInformation(root);
            }

            //Init
            var shellBootstrapper = new VALVARIAShellBootstrapper();
            LoadAdditionalModule(shellBootstrapper);

            shellBootstrapper.Run();

            // Options are resolved only after Run, from the container the bootstrapper built.
            var options = shellBootstrapper.Container.Resolve<IValvariaOptions>();

            // A missing or empty ScdCalculationPath leaves the option's existing value in place.
            if (userInfo != null && !string.IsNullOrEmpty(userInfo.ScdCalculationPath))
            {
                options.ScdCalculationPath = userInfo.ScdCalculationPath;
            }
            SetRunModeInOption(options);
                
            // Unlike ScdCalculationPath, these fields are copied whether or not the JSON supplied
            // them, so a missing field writes the default of VALVARIAUserInformation into the
            // options.
            if (userInfo != null)
            {
                userID = userInfo.ID;
                options.CurrentId = userInfo.ID;
                options.CustomerPath = userInfo.CustomerPath;
                options.SetDataObject("User", userInfo.DisplayText);
            }

            // From here on every member resolves from this container, so this assignment must come
            // before SetPimsServiceRunTypeToFMB and all other public methods.
            Container = shellBootstrapper.Container;
            // The library configuration service is replaced before the document adds its library
            // model below.
            VALVARIALibraryConfiguration.SetLibraryConfigService(new NoPredefineLibraryConfigService());

            var documents = Container.Resolve<IValvariaDocument>();
            // Passes either "SI" or the JSON "UnitSet" value, for example "UnitSet": "Field" gives
            // "Field".
            documents.RunCommand("InitializeGlobalUnitSet", unitSet);
            documents.AddLibraryModel();

            SetPimsServiceRunTypeToFMB();

            // These four steps route progress, messages, background work and logging to silent
            // handlers, so that nothing waits for a user.
            VALVARIAProgressWindowHelp.InitializeService(new SilenceProgressService());
            VALVARIAMessageService.SetMessageService(new SilenceMessageService());

            System.Diagnostics.Trace.WriteLine("good");
            VALVARIABackgroundWorker.IsSilence = true;
            VALVARIALogExtensions.IsSilence = true;
            // Every path that reaches here returns true. Malformed JSON throws from the parse
            // instead of returning false.
            return true;
        }

        private void SetPimsServiceRunTypeToFMB()
        {
            // Resolves the servicer by its registration name and switches its run type to FMB.
            var service = Container.Resolve<IValvariaPimsServicer>("VALVARIAPimsServicer");
            service.RunType = VALVARIAPimsServicerRunType.FMB;
        }

        /// <summary>
        /// Get unitset from json.
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        private string GetUnitSet(JsonObject root)
        {
            // Returns an empty string when the key is absent. Initialize only calls this after
            // checking for the key itself.
            if (root.ContainsKey("UnitSet"))
            {
                return root["UnitSet"].ReadAs(typeof(string)).ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Get the userInformation from Json.
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        private VALVARIAUserInformation GetUserInformation(JsonObject root)
        {
            // A null result lets Initialize skip every user-dependent option.
            if (root.ContainsKey("UserInformation"))
            {
                VALVARIAUserInformation userInformation = new VALVARIAUserInformation();
                var userInfo = root["UserInformation"] as JsonObject;
                // A "UserInformation" value that is not an object still yields a non-null
                // instance, so Initialize copies its default fields.
                if (userInfo == null)
                {
                    return userInformation;
                }

                // Each field is copied only when the key exists and holds a value readable as a
                // string; missing fields keep the defaults of VALVARIAUserInformation.
                if (userInfo.ContainsKey("DisplayText") && userInfo["DisplayText"] != null && userInfo["DisplayText"].ReadAs(typeof(string)) != null)
                {
                    userInformation.DisplayText = userInfo["DisplayText"].ReadAs(typeof(string)).ToString();
                }

                if (userInfo.ContainsKey("DomainPath") && userInfo["DomainPath"] != null && userInfo["DomainPath"].ReadAs(typeof(string)) != null)
                {
                    userInformation.DomainPath = userInfo["DomainPath"].ReadAs(typeof(string)).ToString();
                }

                if (userInfo.ContainsKey("CustomerPath") && userInfo["CustomerPath"] != null && userInfo["CustomerPath"].ReadAs(typeof(string)) != null)
                {
                    userInformation.CustomerPath = userInfo["CustomerPath"].ReadAs(typeof(string)).ToString();
                }

                if (userInfo.ContainsKey("ID") && userInfo["ID"] != null && userInfo["ID"].ReadAs(typeof(string)) != null)
                {
                    userInformation.ID = userInfo["ID"].ReadAs(typeof(string)).ToString();
                }

                if (userInfo.ContainsKey("ScdCalculationPath") && userInfo["ScdCalculationPath"] != null && userInfo["ScdCalculationPath"].ReadAs(typeof(string)) != null)
                {
                    userInformation.ScdCalculationPath = userInfo["ScdCalculationPath"].ReadAs(typeof(string)).ToString();
                }

                return userInformation;

            }

            return null;
        }

        /// <summary>
        /// Create a new case.
        /// </summary>
        /// <param name="casename">the name of new case</param>
        /// <returns>new case viewmodel id</returns>
        public Guid CreateNewCase(string casename)
        {
            // Logs the requested name before the empty-name substitution below.
            VALVARIAServiceTracer.AddInformation("CreateNewCase",
                new List<System.Type> { typeof(string) }, new ArrayList { casename }, new List<string> { null });

            var documents = Container.Resolve<IValvariaDocument>();
            IValvariaViewModel vm = null;
            // A null or empty name creates a case called "test".
            if (string.IsNullOrEmpty(casename))
            {
                vm = documents.AddNewCase("test");
            }
            else
            {
                vm = documents.AddNewCase(casename);
            }

            // Guid.Empty signals that AddNewCase returned no view model. Otherwise the caller gets
            // the id that later methods pass as casevmid.
            Guid retVmId = Guid.Empty;
            if (vm != null)
            {
                retVmId = vm.DataId;
            }

            return retVmId;
        }

        /// <summary>
        /// Open existed case.
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public Guid OpenCaseFile(string filepath)
        {
            VALVARIAServiceTracer.AddInformation("OpenCaseFile",
                new List<System.Type> { typeof(string) }, new ArrayList { filepath }, new List<string> { null });

            // A missing file returns Guid.Empty without touching the document.
            if (!File.Exists(filepath))
            {
                return Guid.Empty;
            }

            var documents = Container.Resolve<IValvariaDocument>();
            var vm = documents.OpenDocument(filepath);

            // Guid.Empty also covers a file that exists but that OpenDocument could not turn into
            // a view model.
            if (vm == null)
            {
                return Guid.Empty;
            }

            return vm.DataId;
        }

        /// <summary>
        /// Get the assays of the case.
        /// </summary>
        /// <param name="casevmid"></param>
        /// <returns></returns>
        public List<Guid> GetAllAssayInCase(Guid casevmid)
        {
            var documents = Container.Resolve<IValvariaDocument>();
            var vm = documents.GetViewModelByUUID(casevmid);
            List<Guid> assayguidlist = new List<Guid>();
            // An unknown id, or a view model whose data object is not a case, gives an empty list
            // rather than null.
            if (vm == null)
            {
                return assayguidlist;
            }

            var valvariaCase = vm.GetDataObject() as IValvariaCase;
            if (valvariaCase == null)
            {
                return assayguidlist;
            }
                
            // The call is only traced once the case is found, and it records the case's uuid
            // labelled "casevmid" rather than the id that was passed in.
            VALVARIAServiceTracer.AddInformation("GetAllAssayInCase",
                new List<System.Type> { typeof(Guid) }, new ArrayList { valvariaCase.uuid }, new List<string> { "casevmid" });

            // The assays are the children of the first child whose Type is
            // "VALVARIAAssaysViewModel"; a case without one returns an empty list.
            var avm = vm.Children.FirstOrDefault(p => string.Equals(p.Type, "VALVARIAAssaysViewModel"));
            if (avm == null)
            {
                return assayguidlist;
            }

            // Collects the DataId of each assay view model, in the order the children are held.
            foreach (var child in avm.Children)
            {
                assayguidlist.Add(child.DataId);
            }

            return assayguidlist;
        }

        /// <summary>
        /// Get the libraries.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetLibraries()
        {
            VALVARIAServiceTracer.AddInformation("GetLibraries",
                new List<System.Type> {}, new ArrayList {}, new List<string> {});

            // Returns display texts, not internal names. InsertAssayFromLibrary maps a display
            // text back with GetLibraryNameByUIText.
            var libraryNames = VALVARIALibraryConfiguration.GetAllLibraryNames();
            List<string> ret = new List<string>();
            foreach (var library in libraryNames)
            {
                ret.Add(VALVARIALibraryConfiguration.GetUITextByLibraryName(library));
            }

            return ret;
        }

        /// <summary>
        /// Get region and country information.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<string>> GetRegionAndCountry()
        {
            VALVARIAServiceTracer.AddInformation("GetRegionAndCountry",
                new List<System.Type> {}, new ArrayList {}, new List<string> {});

            // The view model is resolved by name and set to the all-library source before the
            // query, so regions and countries cover every library.
            var alvm = Container.Resolve<IValvariaViewModel>("VALVARIAAssayLibraryManagerViewModel");

            (alvm as VALVARIAAssayLibraryManagerViewModel).SelectedLibrary = VALVARIABasicScreensResource.TextAllLibrarySource;
            
            var inputpara = new VALVARIACommandGeneralResult();
            // The command writes its output into inputpara.Result rather than returning it.
            alvm.RunCommand("RegionAndCountry", inputpara);

            // Any result that is not this exact dictionary type gives an empty dictionary.
            if (inputpara.Result is Dictionary<string,List<string>>)
            {
                return inputpara.Result as Dictionary<string,List<string>>;
            }

            return new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// Get the filter that can be used for library filter.
        /// </summary>
        /// <returns></returns>
        public TableModel GetAssayLibraryFilterTable()
        {
            VALVARIAServiceTracer.AddInformation("GetAssayLibraryFilterTable",
                new List<System.Type> {}, new ArrayList {}, new List<string> {});

            var alvm = Container.Resolve<IValvariaViewModel>("VALVARIAAssayLibraryManagerViewModel");
            var fivm = Container.Resolve<IValvariaViewModel>("VALVARIAPropertyFilterViewModel");

            VALVARIACommandGeneralResult generalResult = new VALVARIACommandGeneralResult();
            // The filter items flow from the library manager into the property filter view model,
            // which is then built and exported as a table.
            alvm.RunCommand("GetFilterItemsInfo", generalResult);
            fivm.RunCommand("SetFilterItemsInfo", generalResult.Result);

            fivm.BuildData();

            generalResult = new VALVARIACommandGeneralResult();
            fivm.RunCommand("ExportTableModel", generalResult);

            if (generalResult.Result is TableModel)
            {
                return generalResult.Result as TableModel;
            }

            // Null means the export produced no TableModel.
            return null;

        }

        /// <summary>
        /// Get the assays that filtered.
        /// </summary>
        /// <param name="filtermodel"></param>
        /// <returns></returns>
        public TableModel GetAllLibraryAssays(TableModel filtermodel)
        {
            VALVARIAServiceTracer.AddInformation("GetAllLibraryAssays",
                new List<System.Type> { typeof(TableModel) }, new ArrayList { filtermodel }, new List<string> { null });

            var alvm = Container.Resolve<IValvariaViewModel>("VALVARIAAssayLibraryManagerViewModel");

            var alvvm = alvm as VALVARIAAssayLibraryManagerViewModel;
            // Every library is selected before filtering, as in GetRegionAndCountry.
            alvvm.SelectedLibrary = VALVARIABasicScreensResource.TextAllLibrarySource;

            var fivm = Container.Resolve<IValvariaViewModel>("VALVARIAPropertyFilterViewModel");

            VALVARIACommandGeneralResult generalResult = new VALVARIACommandGeneralResult();
            alvm.RunCommand("GetFilterItemsInfo", generalResult);
            fivm.RunCommand("SetFilterItemsInfo", generalResult.Result);

            fivm.BuildData();

            // With a null filter model, DisplayUnits keeps whatever it held before this call.
            if (filtermodel != null)
            {
                alvvm.DisplayUnits = new List<string>();
                foreach (var row in filtermodel.Rows)
                {
                    // Only the fourth cell of each row is read, as the display unit. A row with
                    // five cells adds the string of its fourth cell, and a row with three is
                    // skipped.
                    if (row.RowData.Count >= 4)
                    {
                        alvvm.DisplayUnits.Add(row.RowData[3].ToString());
                    }
                }
            }

            // The filter is applied after the display units are set and before the export below.
            alvvm.ApplyFilter();


            generalResult = new VALVARIACommandGeneralResult();
            alvm.RunCommand("ExportTableModel", generalResult);

            if (generalResult.Result is TableModel)
            {
                return generalResult.Result as TableModel;
            }

            return null;

        }

        /// <summary>
        /// Insert assay from library.
        /// </summary>
        /// <param name="casevmid"></param>
        /// <param name="libraryname"></param>
        /// <param name="assayname"></param>
        /// <returns></returns>
        public List<Guid> InsertAssayFromLibrary(Guid casevmid, string libraryname, List<string> assayname)
        {
            // An unknown case id, a non-case view model, a missing manager or an unknown library
            // each return an empty list before anything is copied.
            var documents = Container.Resolve<IValvariaDocument>();
            var vm = documents.GetViewModelByUUID(casevmid);
            List<Guid> assayguidlist = new List<Guid>();
            if (vm == null)
            {
                return assayguidlist;
            }

            var valvariaCase = vm.GetDataObject() as IValvariaCase;
            if (valvariaCase == null)
            {
                return assayguidlist;
            }

            // Traces the case's uuid under the name "casevmid", together with the library name and
            // assay names as passed.
            VALVARIAServiceTracer.AddInformation("InsertAssayFromLibrary",
                new List<System.Type> { typeof(Guid), typeof(string), typeof(List<string>) }, new ArrayList { valvariaCase.uuid, libraryname, assayname }, new List<string> { "casevmid", null, null});

            // The caller passes the display text from GetLibraries, and it is translated to the
            // internal library name here.
            var realLibraryName = VALVARIALibraryConfiguration.GetLibraryNameByUIText(libraryname);
            var assayManager = Container.Resolve<IValvariaAssayLibraryManager>();
            if (assayManager == null)
            {
                return assayguidlist;
            }

            var library = VALVARIALibraryConfiguration.GetEngineLibraryObjectByLibraryName(assayManager, realLibraryName);
            if (library == null)
            {
                return assayguidlist;
            }

            // Copies happen between OpenForCopy and CloseOutLibrary; the library is closed even
            // when a copy throws.
            library.OpenForCopy();

            List<Guid> copyIds = new List<Guid>();
            try
            {
                //Loop the copy in to case.
                foreach (string name in assayname)
                {
                    // Picks a name that no assay already in the case uses, so a copy does not
                    // clash with an existing assay.
                    string newname = GetCorrectAssayName(name, valvariaCase);
                    var copiedAssay = library.CopyToCase(name, valvariaCase, newname);
                    // The copied data object's uuid is kept so the matching view model can be
                    // found after the children are refreshed.
                    copyIds.Add(copiedAssay.uuid);

                    // The source is recorded as the display text the caller gave, not the internal
                    // library name.
                    copiedAssay.Description.FromSource = libraryname;
                }
            }
            finally
            {
                library.CloseOutLibrary();
            }

            if (vm != null)
            {
                // The case's children are refreshed before the new assays are looked up by uuid
                // below.
                vm.UpdateChildren();
            }

            foreach (Guid id in copyIds)
            {
                // A copied assay without a view model is left out of the result. Each one that is
                // found has its input table made editable.
                var viewmodel = documents.GetAssayViewModelByUUID(id);
                if (viewmodel != null)
                {
                    assayguidlist.Add(viewmodel.DataId);
                    SetInputTableEditableForInner(casevmid, viewmodel.DataId);
                }
            }

            return assayguidlist;
        }

        /// <summary>
        /// Close the case.
        /// </summary>
        /// <param name="casevmid"></param>
        /// <param name="needsave"></param>
        public void CloseCase(Guid casevmid, Boolean needsave = false)
        {

            // An unknown id or a non-case view model returns without closing anything.
            var documents = Container.Resolve<IValvariaDocument>();
            var vm = documents.GetViewModelByUUID(casevmid);
            if (vm == null)
            {
                return;
            }

            var valvariaCase = vm.GetDataObject() as IValvariaCase;
            if (valvariaCase == null)
            {
                return;
            }

            VALVARIAServiceTracer.AddInformation("CloseCase",
                new List<System.Type> { typeof(Guid), typeof(Boolean) }, new ArrayList { valvariaCase.uuid, needsave }, new List<string> { "casevmid", null });

            // When a save is requested but no case manager resolves, the method returns without
            // closing the case.
            if (needsave)
            {
                //Save the case.
                var caseManager = Container.Resolve<IValvariaCaseManager>();
                if (caseManager == null)
                {
                    return;
                }

                caseManager.SaveCase(valvariaCase);
            }

            // Saving, when requested, always happens before the close.
            documents.CloseCase(valvariaCase);
        }

        /// <summary>
        /// Get the assay name that is valid.
        /// </summary>
        /// <param name="origName"></param>
        /// <param name="valvariaCase"></param>
        /// <returns></returns>
        private string GetCorrectAssayName(string origName, IValvariaCase valvariaCase)
        {
            // A null case returns the original name unchanged.
            string returnValue = origName;

            if (valvariaCase == null)
            {
                return returnValue;
            }
            int index = 1;
            
            //The name that is existed.
            while (valvariaCase.FindAssay(returnValue) != null)
            {
                // Each pass restarts from the original name, so suffixes never pile up. With
                // "Crude" taken the candidate is "Crude - 1", and with that also taken it is
                // "Crude - 2".
                returnValue = origName;

                //Only when the origname is end with " - Number", we need to remove this part.
                if (returnValue.Contains(" - "))
                {
                    //Get the "Number" part.
                    var tempname = returnValue.Substring(returnValue.IndexOf(" - ") + 2).Trim();
                    int tempnumber = 0;
                    // For "Crude - 3" the text after the first " - " trims to "3", which parses,
                    // so the base becomes "Crude" and the candidates are "Crude - 1", "Crude - 2"
                    // and so on. For "A - B - 2" the text "B - 2" does not parse, so the
                    // candidates are "A - B - 2 - 1" and on.
                    if (int.TryParse(tempname, out tempnumber)) //Can convert, then first part is the name.
                    {
                        returnValue = returnValue.Substring(0, returnValue.IndexOf(" - ")).Trim();
                    }
                }

                returnValue = returnValue + " - " + index.ToString();

                index++;
            }

            return returnValue;
        }

        /// <summary>
        /// Get the property summary of the assay in the specified case.
        /// Will merge the value/unit to one cell such as Density(kg/m3)
        /// </summary>
        /// <param name="casevmid"></param>
        /// <returns></returns>
        public string GetAssaysSummary(Guid casevmid)
        {
            // Every lookup failure returns an empty string, not null.
            var documents = Container.Resolve<IValvariaDocument>();
            var vm = documents.GetViewModelByUUID(casevmid);
            if (vm == null)
            {
                return string.Empty;
            }

            var valvariaCase = vm.GetDataObject() as IValvariaCase;
            if (valvariaCase == null)
            {
                return string.Empty;
            }

            VALVARIAServiceTracer.AddInformation("GetAssaysSummary",
                new List<System.Type> { typeof(Guid) }, new ArrayList { valvariaCase.uuid }, new List<string> { "casevmid" });

            // Uses the same assays view model that GetAllAssayInCase reads.
            var avm = vm.Children.FirstOrDefault(p => string.Equals(p.Type, "VALVARIAAssaysViewModel"));
            if (avm == null)
            {
                return string.Empty;
            }

            // Data is built before it is read, so the string reflects the case's current assays.
            avm.BuildData();

            return avm.GetDataString(null);
        }



    }
}
