/*
 * Public service methods here each start from a case view model found by GUID in the document
 * resolved from the container, go down to the assays root child and pick an assay by name. The tab
 * methods then descend to one child view model, call BuildData and return its GetDataString(null);
 * a missing level at any step returns an empty string. The characterize methods run commands on an
 * assay or on the assays root and return a data string read back afterwards. Other members open a
 * case, forward recording and replay calls to VALVARIAServiceTracer, and set up bootstrapper
 * modules and option values through static helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using Unity;
using System.Xml;

namespace BelneLia.TorroRex.ServiceHostWrapper
{
    public partial class VALVARIAService
    {
        #region Assay Tab Methods

        /// <summary>
        /// Path is case, assays root, named assay, input view model, distillation child. Unlike the
        /// characterized tab methods, this one does not check assay status, so an assay with any
        /// status matches by name.
        /// </summary>
        public string GetAssayDistillationTabString(Guid casevmid, string assayname)
        {
            var feedstockdoc = this.Container.Resolve<IValvariaDocument>();
            // A null here and each later null lookup all return the same empty string, so a caller
            // cannot tell which level was missing.
            var casevm = feedstockdoc.GetViewModelByUUID(casevmid);
            if (casevm == null)
            {
                return string.Empty;
            }

            // string.Equals is an ordinal, case-sensitive comparison, so Type strings must match
            // exactly. The characterization type below is spelled "ValvariaCharacterization...",
            // not "VALVARIA...".
            var assayroot = casevm.Children.FirstOrDefault(vm => string.Equals(vm.Type, "VALVARIAAssaysViewModel"));
            if (assayroot == null)
            {
                return string.Empty;
            }

            // Takes the first child whose data object is an assay named assayname. Children that
            // hold no assay are skipped.
            var assayvm = assayroot.Children.FirstOrDefault(vm => 
                { 
                    var sourceassay = vm.GetDataObject() as IValvariaAssay;
                    return sourceassay != null && string.Equals(assayname, sourceassay.Name);
                });
            if (assayvm == null)
            {
                return string.Empty;
            }
         
            // The input view model is found among direct children by Type, while the distillation
            // view model is fetched through GetChildByType.
            var inputvm = assayvm.Children.FirstOrDefault(vm => string.Equals(vm.Type, "VALVARIAInputViewModel"));
            if (inputvm == null)
            {
                return string.Empty;
            }

            var distvm = inputvm.GetChildByType("VALVARIADistillationViewModel");
            if (distvm == null)
            {
                return string.Empty;
            }

            // Every tab method calls BuildData and then GetDataString(null) on the same view
            // model. Keep that pair and its order when adding another tab.
            distvm.BuildData();
            return distvm.GetDataString(null);
        }

        /// <summary>
        /// Only assays whose description status is Characterized match. An assay with the right
        /// name but another status gives an empty string. The string returned is that of the
        /// characterization view model itself, not of one of its children.
        /// </summary>
        public string GetAssayCharacterizedInputTabString(Guid casevmid, string assayname)
        {
            var feedstockdoc = this.Container.Resolve<IValvariaDocument>();
            var casevm = feedstockdoc.GetViewModelByUUID(casevmid);
            if (casevm == null)
            {
                return string.Empty;
            }

            var assayroot = casevm.Children.FirstOrDefault(vm => string.Equals(vm.Type, "VALVARIAAssaysViewModel"));
            if (assayroot == null)
            {
                return string.Empty;
            }

            var assayvm = assayroot.Children.FirstOrDefault(vm =>
                {
                    var sourceassay = vm.GetDataObject() as IValvariaAssay;
                    // The && chain short-circuits, so Description is read only after the cast has
                    // produced a non-null assay.
                    return sourceassay != null && sourceassay.Description.Status == ValvariaAssayStatus.Characterized
                                    && string.Equals(assayname, sourceassay.Name);
                });
            if (assayvm == null)
            {
                return string.Empty;
            }

            var charvm = assayvm.Children.FirstOrDefault(vm => string.Equals(vm.Type, "ValvariaCharacterizationViewModel"));
            if (charvm == null)
            {
                return string.Empty;
            }

            charvm.BuildData();
            return charvm.GetDataString(null);
        }

        /// <summary>
        /// Same path as GetAssayCharacterizedInputTabString, one level deeper, into the GC data
        /// child of the characterization view model.
        /// </summary>
        public string GetAssayCharacterizedPureComponentTabString(Guid casevmid, string assayname)
        {
            var feedstockdoc = this.Container.Resolve<IValvariaDocument>();
            var casevm = feedstockdoc.GetViewModelByUUID(casevmid);
            if (casevm == null)
            {
                return string.Empty;
            }

            var assayroot = casevm.Children.FirstOrDefault(vm => string.Equals(vm.Type, "VALVARIAAssaysViewModel"));
            if (assayroot == null)
            {
                return string.Empty;
            }

            var assayvm = assayroot.Children.FirstOrDefault(vm =>
            {
                var sourceassay = vm.GetDataObject() as IValvariaAssay;
                return sourceassay != null && sourceassay.Description.Status == ValvariaAssayStatus.Characterized
                                && string.Equals(assayname, sourceassay.Name);
            });
            if (assayvm == null)
            {
                return string.Empty;
            }

            var charvm = assayvm.Children.FirstOrDefault(vm => string.Equals(vm.Type, "ValvariaCharacterizationViewModel"));
            if (charvm == null)
            {
                return string.Empty;
            }

            var gcvm = charvm.GetChildByType("VALVARIACharacterizationGCDataViewModel");
            if (gcvm == null)
            {
                return string.Empty;
            }
            gcvm.BuildData();
            return gcvm.GetDataString(null);
        }

        /// <summary>
        /// This distillation child sits under the characterization view model. It is a different
        /// view model from the one under the input view model used by
        /// GetAssayDistillationTabString.
        /// </summary>
        public string GetAssayCharacterizedDistillationTabString(Guid casevmid, string assayname)
        {
            var feedstockdoc = this.Container.Resolve<IValvariaDocument>();
            var casevm = feedstockdoc.GetViewModelByUUID(casevmid);
            if (casevm == null)
            {
                return string.Empty;
            }

            var assayroot = casevm.Children.FirstOrDefault(vm => string.Equals(vm.Type, "VALVARIAAssaysViewModel"));
            if (assayroot == null)
            {
                return string.Empty;
            }

            var assayvm = assayroot.Children.FirstOrDefault(vm =>
            {
                var sourceassay = vm.GetDataObject() as IValvariaAssay;
                return sourceassay != null && sourceassay.Description.Status == ValvariaAssayStatus.Characterized
                                && string.Equals(assayname, sourceassay.Name);
            });
            if (assayvm == null)
            {
                return string.Empty;
            }

            var charvm = assayvm.Children.FirstOrDefault(vm => string.Equals(vm.Type, "ValvariaCharacterizationViewModel"));
            if (charvm == null)
            {
                return string.Empty;
            }

            var distvm = charvm.GetChildByType("VALVARIACharacterizationDistillationViewModel");
            if (distvm == null)
            {
                return string.Empty;
            }
            distvm.BuildData();
            return distvm.GetDataString(null);
        }

        /// <summary>
        /// Same path again, ending at the validation child of the characterization view model.
        /// </summary>
        public string GetAssayCharacterizedValidationTabString(Guid casevmid, string assayname)
        {
            var feedstockdoc = this.Container.Resolve<IValvariaDocument>();
            var casevm = feedstockdoc.GetViewModelByUUID(casevmid);
            if (casevm == null)
            {
                return string.Empty;
            }

            var assayroot = casevm.Children.FirstOrDefault(vm => string.Equals(vm.Type, "VALVARIAAssaysViewModel"));
            if (assayroot == null)
            {
                return string.Empty;
            }

            var assayvm = assayroot.Children.FirstOrDefault(vm =>
            {
                var sourceassay = vm.GetDataObject() as IValvariaAssay;
                return sourceassay != null && sourceassay.Description.Status == ValvariaAssayStatus.Characterized
                                && string.Equals(assayname, sourceassay.Name);
            });
            if (assayvm == null)
            {
                return string.Empty;
            }

            var charvm = assayvm.Children.FirstOrDefault(vm => string.Equals(vm.Type, "ValvariaCharacterizationViewModel"));
            if (charvm == null)
            {
                return string.Empty;
            }

            var validationvm = charvm.GetChildByType("VALVARIACharacterizationValidationViewModel");
            if (validationvm == null)
            {
                return string.Empty;
            }
            validationvm.BuildData();
            return validationvm.GetDataString(null);
        }

        public string GetPropertyList()
        {
            // The call is logged with empty type, value and name lists because the method takes no
            // parameters.
            VALVARIAServiceTracer.AddInformation("GetPropertyList", new List<Type>(), new ArrayList(), new List<string>());
            // The property manager is resolved from the container as a named registration, not
            // looked up in any case tree. Its data is requested in the "Json" format.
            var propertyMgtVm = this.Container.Resolve<IValvariaViewModel>("VALVARIAPropertyManagerViewModel");
            propertyMgtVm.BuildData();
            return propertyMgtVm.GetDataString("Json");
        }

        #endregion

        /// <summary>
        /// Fills the bootstrapper's extra assembly list. One fixed assembly from the executing
        /// assembly's folder is always added, then one entry per child of AdditionModules.xml when
        /// that file exists.
        /// </summary>
        private static void LoadAdditionalModule(VALVARIAShellBootstrapper bootstrapper)
        {
            // Paths are joined with a literal backslash rather than Path.Combine.
            var pimsmodulePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\VALVARIA.PIMSHostWrapper.dll";
            bootstrapper.ModuleCatalog.AdditionalAssemblies.Add(pimsmodulePath);

            var exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var dllPath = string.Format(@"{0}\AdditionModules.xml", exePath);
            XmlDocument xd = new XmlDocument();
            // When the XML file is absent, only the fixed assembly is added and no error is
            // raised.
            if (File.Exists(dllPath))
            {
                xd.Load(dllPath); 
                //All the AdditionalAssemblies is in the ModuleList node
                foreach(var assemblyNameEle in xd.SelectSingleNode("ModuleList").ChildNodes)
                {
                    var dllFileName = ((XmlElement)assemblyNameEle).GetAttribute("AssemblyName");
                    // Example: AssemblyName="Reports" becomes "Reports.dll", while "Reports.dll"
                    // is left as it is. The comparison is case-sensitive.
                    if (!dllFileName.EndsWith(".dll"))
                    {
                        dllFileName += ".dll";
                    }
                    
                    // The name is always placed under the executable's folder, e.g.
                    // "<exeDir>\Reports.dll".
                    dllFileName = string.Format(@"{0}\{1}", exePath, dllFileName);
                    bootstrapper.ModuleCatalog.AdditionalAssemblies.Add(dllFileName);
                }
            }
        }

        private static void SetRunModeInOption(IValvariaOptions option)
        {
            // Every caller gets JsonByWebDesign. There is no condition or parameter that selects
            // another mode.
            option.RunMode = VALVARIARunMode.JsonByWebDesign;
        }

        private static void SetUserInformationInOption(IValvariaOptions option, VALVARIAUserInformation userinfo)
        {
            // A null user info or an empty path falls back to LocalApplicationData\BelneLia\Aspen
            // Assay Management\. The trailing separator is kept so later code can append file
            // names.
            if (userinfo == null || string.IsNullOrEmpty(userinfo.CustomerPath))
            {
                option.CustomerPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData)
                                        + "\\" + "BelneLia" + "\\" + "Aspen Assay Management" + "\\";
                return;
            }
            else
            {
                option.CustomerPath = userinfo.CustomerPath;
            }
        }

        /// <summary>
        /// Runs CharacterMatchWholeCrude on one assay and returns its status text. It returns an
        /// empty string if the case, the assays root or the named assay is missing.
        /// </summary>
        public string CharacterizeAssay(Guid casevmid, string characterizemethod, string assayname)
        {
            var feedstockdoc = this.Container.Resolve<IValvariaDocument>();
            var casevm = feedstockdoc.GetViewModelByUUID(casevmid);
            if (casevm == null)
            {
                return string.Empty;
            }

            var assayroot = casevm.Children.FirstOrDefault(vm => string.Equals(vm.Type, "VALVARIAAssaysViewModel"));
            if (assayroot == null)
            {
                return string.Empty;
            }

            // This lookup matches by name only. An assay is picked whatever its status, unlike the
            // characterized tab lookups.
            var characterizeassay = assayroot.Children.FirstOrDefault(vm => 
                { 
                    var sourceassay = vm.GetDataObject() as IValvariaAssay;
                    return sourceassay != null && string.Equals(assayname, sourceassay.Name);
                });
            if (characterizeassay == null)
            {
                return string.Empty;
            }

            // The command runs on the assay view model with a null argument. The status string is
            // then read from that same view model, so it reflects the state after the command.
            characterizeassay.RunCommand("CharacterMatchWholeCrude", null);

            return characterizeassay.GetDataString("AssayStatus");
        }

        /// <summary>
        /// Characterizes several assays at once through the assays root. The matching assay view
        /// models are passed as the argument of SelectAssay, then CharacterMatchWholeCrude runs on
        /// the root with no argument, and the root's "SelectAssay" string is returned. Names in
        /// assaynames that match no assay are ignored.
        /// </summary>
        public string CharacterizeAssay(Guid casevmid, string characterizemethod, List<string> assaynames)
        {
            var feedstockdoc = this.Container.Resolve<IValvariaDocument>();
            var casevm = feedstockdoc.GetViewModelByUUID(casevmid);
            if (casevm == null)
            {
                return string.Empty;
            }

            var assayroot = casevm.Children.FirstOrDefault(vm => string.Equals(vm.Type, "VALVARIAAssaysViewModel"));
            if (assayroot == null)
            {
                return string.Empty;
            }

            // Where is deferred. The filter, including assaynames.Contains, runs only when the
            // SelectAssay command enumerates the sequence, and again each time it is enumerated.
            var characterizeassay = assayroot.Children.Where(vm =>
            {
                var sourceassay = vm.GetDataObject() as IValvariaAssay;
                return sourceassay != null && assaynames.Contains(sourceassay.Name);
            });
            
            // The selection is issued before the characterization command. The result is read only
            // after both have run.
            assayroot.RunCommand("SelectAssay", characterizeassay);

            assayroot.RunCommand("CharacterMatchWholeCrude", null);

            return assayroot.GetDataString("SelectAssay");
        }

        /// <summary>
        /// Looks up a characterized assay by name and returns its characterization view model's
        /// "FlashAssay" string. Unlike the tab methods, BuildData is not called first.
        /// </summary>
        public string GetFlashAssayString(Guid casevmid, string assayname)
        {
            var feedstockdoc = this.Container.Resolve<IValvariaDocument>();
            var casevm = feedstockdoc.GetViewModelByUUID(casevmid);
            if (casevm == null)
            {
                return string.Empty;
            }

            var assayroot = casevm.Children.FirstOrDefault(vm => string.Equals(vm.Type, "VALVARIAAssaysViewModel"));
            if (assayroot == null)
            {
                return string.Empty;
            }

            var assayvm = assayroot.Children.FirstOrDefault(vm =>
            {
                var sourceassay = vm.GetDataObject() as IValvariaAssay;
                if (sourceassay == null || sourceassay.Description.Status != ValvariaAssayStatus.Characterized)
                {
                    return false;
                }

                return sourceassay != null && string.Equals(assayname, sourceassay.Name);
            });
            if (assayvm == null)
            {
                return string.Empty;
            }

            var charvm = assayvm.Children.FirstOrDefault(vm => string.Equals(vm.Type, "ValvariaCharacterizationViewModel"));
            if (charvm == null)
            {
                return string.Empty;
            }

            return charvm.GetDataString("FlashAssay");
        }

        public Guid OpenCase(string caseFileName)
        {
            var docModel = this.Container.Resolve<IValvariaDocument>();
            // The document is opened before anything is logged. If OpenDocument throws, the call
            // is never recorded.
            var rootModel = docModel.OpenDocument(caseFileName);
            // The three lists hold one entry each, for the single parameter: its type, its value
            // and a null name.
            VALVARIAServiceTracer.AddInformation("OpenCase", new List<Type>(){typeof(string)}, new ArrayList(){caseFileName}, new List<string>(){null});
            var option = this.Container.Resolve<IValvariaOptions>();
            // PimsModelPath is set to the folder of caseFileName even when opening fails, because
            // this happens before the null check.
            option.PimsModelPath = Path.GetDirectoryName(caseFileName);
            if (rootModel == null)
            {
                return Guid.Empty;
            }
            // The returned DataId is the casevmid that the other methods here take to find this
            // case.
            return rootModel.DataId;
        }

        public void StartRecord(string fileAddress)
        {
            // An empty or null userID field is replaced by the literal text "null" before it is
            // passed to the tracer.
            if (string.IsNullOrEmpty(userID))
            {
                userID = "null";
            }
            VALVARIAServiceTracer.StartRecord(fileAddress, userID);
        }

        public void PouseRecord()
        {
            VALVARIAServiceTracer.PauseRecord();
        }

        public void ResumeRecord()
        {
            VALVARIAServiceTracer.ResumeRecord();
        }

        /// <summary>
        /// Replays recorded calls against this service instance. shouldStop is passed through
        /// unchanged to the tracer, which decides when to stop.
        /// </summary>
        public string InvokeMethodByJson(string fileAddress, ShouldStop shouldStop)
        {
            return VALVARIAServiceTracer.InvokeMethodsByJson(this, fileAddress, shouldStop);
        }

        // Get all assay viewmodelid
        public List<Guid> GetAllAssayInCaseForRecord(Guid casevmid)
        {
            var feedstockdoc = this.Container.Resolve<IValvariaDocument>();
            var casevm = feedstockdoc.GetViewModelByUUID(casevmid);
            var assayguids = new List<Guid>();
            if (casevm == null)
            {
                return assayguids;
            }

            var assayroot = casevm.Children.FirstOrDefault(vm => string.Equals(vm.Type, "VALVARIAAssaysViewModel"));
            if (assayroot == null)
            {
                return assayguids;
            }

            // Every child of the assays root is listed, including children whose data object is
            // not an assay, unlike the name-based lookups. A missing case or root gives an empty
            // list, never null.
            foreach(var assayvm in assayroot.Children)
            {
                assayguids.Add(assayvm.DataId);
            }

            return assayguids;
        }

        /// <summary>
        /// Rekeys a map from assay view model ids to assay uuids, keeping each value. For example
        /// {vmA: 0.4} becomes {uuidA: 0.4}. View models are looked up with GetChildByUUID on the
        /// case view model.
        /// </summary>
        private Dictionary<Guid, double> GetAssayIDByAssayVMID(Guid casevmid, Dictionary<Guid, double> assayvmiddic)
        {
            var feedstockdoc = this.Container.Resolve<IValvariaDocument>();
            var casevm = feedstockdoc.GetViewModelByUUID(casevmid);
            var results = new Dictionary<Guid, double>();
            foreach (var assaypair in assayvmiddic)
            {
                var assayvm = casevm.GetChildByUUID(assaypair.Key);
                var assay = assayvm.GetDataObject() as IValvariaAssay;
                // Dictionary.Add throws ArgumentException if two view model ids resolve to the
                // same assay uuid.
                results.Add(assay.uuid, assaypair.Value);
            }
            return results;
        }
    }
}
