/*
 * Exposes service calls that read or change data for a case, which is found by its view-model id
 * in the document resolved from the container. Covered are overlap plots, the assays summary's
 * description, cut-property and column settings, unit conversion, blend assays, and custom
 * libraries. Most calls follow one path: resolve the case view model, log the call through the
 * tracer, find a child view model, then pass arguments to it with RunCommand on a result object
 * that the child fills in. The library calls create a new LibraryManageViewModel each time, so
 * this code keeps no library state between calls.
 */
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Json;
using System.Linq;
using BelneLia.TorroRex.LibraryMigration;

namespace BelneLia.TorroRex.ServiceHostWrapper
{
    public partial class VALVARIAService
    {
        /// <summary>
        /// Turns the given view-model ids into assay ids and then asks a cut quality plot view
        /// model for its data. Only a plot type whose name lowercases to "cutquality" can give a
        /// result. Any other type returns null, as does a cut quality run that produces no results.
        /// </summary>
        public PlotData GetOverlapPlotData(System.Guid casevmid, PlotType type, List<System.Guid> assayvmids, Dictionary<string, List<string>> tempRangeDic, bool isSharpSeparation, VALVARIARecuttingResultList recuttingresult, string branchname)
        {
            IValvariaViewModel casevm = Container.Resolve<IValvariaDocument>()
                .GetViewModelByUUID(casevmid);
            IValvariaCase valvariaCase = casevm.GetDataObject() as IValvariaCase;
            
            // The three tracer lists line up by position, one entry per parameter, so all seven
            // must stay in the same order as the signature. Assay view-model ids are logged as
            // assay ids, with a JSON description beside them.
            VALVARIAServiceTracer.AddInformation("GetOverlapPlotData",
                new List<Type>() { typeof(System.Guid), typeof(PlotType), typeof(List<System.Guid>), typeof(Dictionary<string, List<string>>), typeof(bool), typeof(VALVARIARecuttingResultList), typeof(string) },
                new ArrayList() { valvariaCase.uuid, type, GetAssayIDByAssayVMID(casevmid, assayvmids), tempRangeDic, isSharpSeparation, recuttingresult, branchname },
                new List<string>() { "casevmid", null, GetJsonDescriptionByAssayVMID(casevmid, assayvmids), null, null, null, null });

            // Holds the uuids of the assay data objects, not the view-model ids the caller passed
            // in.
            List<System.Guid> assayids = new List<System.Guid>();
            // A null assayvmids means the default selection of the first two children of the
            // assays view model. Missing children and children that are not assays are skipped, so
            // this can yield fewer than two ids.
            if (assayvmids == null)
            {   //default case

                // The assays view model is found by its Type string. If it is missing, the
                // null-conditional chains below leave assay null, and nothing is added.
                IValvariaViewModel assaysVM = casevm.Children.FirstOrDefault(vm => string.Equals(vm.Type, "VALVARIAAssaysViewModel"));
                //Defaulty, only select two assay
                IValvariaAssay assay = assaysVM?.Children.ElementAtOrDefault(0)?.GetDataObject() as IValvariaAssay;
                if (assay != null)
                {
                    assayids.Add(assay.uuid);
                }

                assay = assaysVM?.Children.ElementAtOrDefault(1)?.GetDataObject() as IValvariaAssay;
                if (assay != null)
                {
                    assayids.Add(assay.uuid);
                }
            }
            else
            {
                // Each explicit id is looked up as a child of the case. Ids that are unknown, or
                // whose data object is not an assay, are dropped without error. Caller order is
                // kept, and a repeated id adds its assay twice.
                foreach (var id in assayvmids)
                {
                    IValvariaViewModel assayvm = casevm.GetChildByUUID(id);
                    if (assayvm != null)
                    {
                        IValvariaAssay assay = assayvm.GetDataObject() as IValvariaAssay;
                        if (assay != null)
                        {
                            assayids.Add(assay.uuid);
                        }
                    }
                }
            }

            VALVARIACommandComplexResult comResult = null;
            // Comparing the lowercased enum name makes the match case-insensitive, so any member
            // whose name lowercases to "cutquality" takes the first branch.
            switch(type.ToString().ToLowerInvariant())
            {
                case "cutquality":
                    IValvariaViewModel cutQualityVM = Container.Resolve<IValvariaViewModel>("VALVARIACutQualityPlotViewModel");
                    comResult = new VALVARIACommandComplexResult();
                    // The ids are copied into a new list so the plot view model gets its own list
                    // rather than the local one.
                    List<System.Guid> newAssayids = new List<System.Guid>();
                    newAssayids.AddRange(assayids);
                    // These five parameters are positional: ids, the range dictionary, the
                    // sharp-separation flag, the recutting result and the branch name. Initialize
                    // receives them in exactly this order.
                    comResult.Parameters.Add(newAssayids);
                    comResult.Parameters.Add(tempRangeDic);
                    comResult.Parameters.Add(isSharpSeparation);
                    comResult.Parameters.Add(recuttingresult);
                    comResult.Parameters.Add(branchname);
                    cutQualityVM.RunCommand("Initialize", comResult);
                    // A fresh result object is used for the second command, so Results holds only
                    // what GetDataSeriesCollection adds and nothing left over from Initialize.
                    comResult = new VALVARIACommandComplexResult();
                    cutQualityVM.RunCommand("GetDataSeriesCollection", comResult);
                    if (comResult.Results.Count > 0)
                    {
                        // The "as" cast gives null if the first result is not PlotData.
                        return comResult.Results[0] as PlotData;
                    }
                    // Leaving the switch here ends at the final return null.
                    break;
                default:
                    return null;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the case has no assays view model. When the command leaves Result
        /// null, an empty list is returned instead. If Result holds some other type, the "as" cast
        /// also gives null.
        /// </summary>
        public List<VALVARIAAssayDescriptionInfo> GetAssayDescriptionDisplaySetting(Guid casevmid)
        {
            IValvariaViewModel casevm = Container.Resolve<IValvariaDocument>()
                .GetViewModelByUUID(casevmid);
            IValvariaCase valvariaCase = casevm.GetDataObject() as IValvariaCase;

            VALVARIAServiceTracer.AddInformation("GetAssayDescriptionDisplaySetting", new List<Type>() { typeof(System.Guid)},
                new ArrayList() { valvariaCase.uuid }, new List<string>() { "casevmid" });

            IValvariaViewModel assaysVM = casevm.GetChildByType("VALVARIAAssaysViewModel");
            if (assaysVM == null)
            {
                return null;
            }
            VALVARIACommandGeneralResult result = new VALVARIACommandGeneralResult();
            // The general result object carries the reply: the command writes the settings list
            // into Result.
            assaysVM.RunCommand("GetAssayDescriptionDisplaySetting", result);
            if (result.Result == null)
            {
                result.Result = new List<VALVARIAAssayDescriptionInfo>();
            }
            return result.Result as List<VALVARIAAssayDescriptionInfo>;
        }

        /// <summary>
        /// Sends one description setting to the assays view model. Index travels in Parameter and
        /// the list in Result, so the result object carries input here rather than output.
        /// </summary>
        public void SetAssayDescriptionDisplaySetting(Guid casevmid, int index, List<VALVARIAAssayDescriptionInfo> infos)
        {
            IValvariaViewModel casevm = Container.Resolve<IValvariaDocument>()
                .GetViewModelByUUID(casevmid);
            IValvariaCase valvariaCase = casevm.GetDataObject() as IValvariaCase;

            VALVARIAServiceTracer.AddInformation("SetAssayDescriptionDisplaySetting", new List<Type>() { typeof(System.Guid), typeof(int), typeof(List<VALVARIAAssayDescriptionInfo>) },
                new ArrayList() { valvariaCase.uuid, index, infos }, new List<string>() { "casevmid", null, null });

            IValvariaViewModel assaysVM = casevm.GetChildByType("VALVARIAAssaysViewModel");
            if (assaysVM == null)
            {
                return;
            }
            // Unlike the getter above, this setter and the cut-property and column calls below run
            // BuildData on the assays view model before sending their command.
            assaysVM.BuildData();

            VALVARIACommandGeneralResult result = new VALVARIACommandGeneralResult();
            result.Parameter = index;
            result.Result = infos;
            assaysVM.RunCommand("SetAssayDescriptionDisplaySetting", result);
        }

        /// <summary>
        /// Same pattern as the description setter, but the cut-property string goes in Result
        /// alongside the index in Parameter.
        /// </summary>
        public void SetCutPropertyDisplaySetting(Guid casevmid, int index, string cutproperty)
        {
            IValvariaViewModel casevm = Container.Resolve<IValvariaDocument>()
                .GetViewModelByUUID(casevmid);
            IValvariaCase valvariaCase = casevm.GetDataObject() as IValvariaCase;

            VALVARIAServiceTracer.AddInformation("SetCutPropertyDisplaySetting", new List<Type>() { typeof(System.Guid), typeof(int), typeof(string) },
                new ArrayList() { valvariaCase.uuid, index, cutproperty }, new List<string>() { "casevmid", null, null });

            IValvariaViewModel assaysVM = casevm.GetChildByType("VALVARIAAssaysViewModel");
            if (assaysVM == null)
            {
                return;
            }
            assaysVM.BuildData();

            VALVARIACommandGeneralResult result = new VALVARIACommandGeneralResult();
            result.Parameter = index;
            result.Result = cutproperty;
            assaysVM.RunCommand("SetCutPropertyDisplaySetting", result);
        }

        /// <summary>
        /// The column index is passed to RunCommand directly, without a wrapping result object.
        /// </summary>
        public void RemoveColumnInAssaysSummary(Guid casevmid, int columnindex)
        {
            IValvariaViewModel casevm = Container.Resolve<IValvariaDocument>()
                .GetViewModelByUUID(casevmid);
            IValvariaCase valvariaCase = casevm.GetDataObject() as IValvariaCase;

            VALVARIAServiceTracer.AddInformation("RemoveColumnInAssaysSummary", new List<Type>() { typeof(System.Guid), typeof(int) },
                new ArrayList() { valvariaCase.uuid, columnindex }, new List<string>() { "casevmid", null});

            IValvariaViewModel assaysVM = casevm.GetChildByType("VALVARIAAssaysViewModel");
            if (assaysVM == null)
            {
                return;
            }
            assaysVM.BuildData();

            assaysVM.RunCommand("RemoveColumnInAssaysSummary", columnindex);
        }

        /// <summary>
        /// Converts by way of SI: the value goes into SI through the old unit, then out of SI
        /// through the target unit. For example, if the old unit maps 2 to 2000 in SI and the
        /// target maps 2000 to 200000, result is 200000 and the method returns true. It returns
        /// false when the unit table, the dimension or either unit cannot be found.
        /// </summary>
        public bool ConvertValueToUnit(string dimensionname, string oldunit, double value, string targetunit, out double result)
        {
            // Result is set to 0 first, so every false return leaves it at 0. The tracer also logs
            // this 0 rather than the converted value.
            result = 0;
            VALVARIAServiceTracer.AddInformation("ConvertValueToUnit", new List<Type>() { typeof(string), typeof(string), typeof(double), typeof(string), typeof(double).MakeByRefType() },
                new ArrayList() { dimensionname, oldunit, value, targetunit, result }, new List<string>() { null, null ,null, null, null });

            IValvariaUnitTable unittable = Container.Resolve<IValvariaUnitTable>();
            if (unittable == null)
            {
                return false;
            }

            var unitdimension = unittable.FindDimension(dimensionname);
            if (unitdimension == null)
            {
                return false;
            }
            // Unit names are compared with ordinal, case-sensitive string.Equals, and the first
            // unit with a matching name is used.
            var oldunitvalue = unitdimension.Values.FirstOrDefault(u => string.Equals(u.Name, oldunit));
            var targetunitvalue = unitdimension.Values.FirstOrDefault(u => string.Equals(u.Name, targetunit));
            if (oldunitvalue != null && targetunitvalue != null)
            {
                var temp = oldunitvalue.ConvertToSI(value);
                result = targetunitvalue.ConvertSIToThis(temp);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the other setters, this one checks for the assays view model before tracing, so
        /// no trace entry is written when it is missing. It also does not call BuildData.
        /// </summary>
        public void EditCutPropertyDisplaySetting(Guid casevmid, int index, string cutproperty)
        {
            IValvariaViewModel casevm = Container.Resolve<IValvariaDocument>()
                .GetViewModelByUUID(casevmid);
            IValvariaViewModel assaysVM = casevm.GetChildByType("VALVARIAAssaysViewModel");
            if (assaysVM == null)
            {
                return;
            }
            IValvariaCase valvariaCase = casevm.GetDataObject() as IValvariaCase;

            VALVARIAServiceTracer.AddInformation("EditCutPropertyDisplaySetting", new List<Type>() { typeof(System.Guid), typeof(int), typeof(string) },
                new ArrayList() { valvariaCase.uuid, index, cutproperty }, new List<string>() { "casevmid", null, null });

            VALVARIACommandGeneralResult result = new VALVARIACommandGeneralResult();
            result.Parameter = index;
            result.Result = cutproperty;
            assaysVM.RunCommand("EditCutPropertyDisplaySetting", result);
        }

        /// <summary>
        /// Builds a new blends view model from the container and feeds it every assay with its
        /// fraction, then the fraction type, then the new assay name. When the case is missing, it
        /// returns a JSON object with IsSuccess and Message. Otherwise it returns the text form of
        /// whatever CreateBlendAssay leaves in Result.
        /// </summary>
        public string GenerateBlendingAssay(Guid casevmid, Dictionary<Guid, double> assayfraction, bool isweight, string assayname)
        {
            JsonObject retjson = new JsonObject();
            IValvariaViewModel casevm = Container.Resolve<IValvariaDocument>()
                .GetViewModelByUUID(casevmid);
            if (casevm == null)
            {
                // IsSuccess is written as the JSON string "false", not a JSON boolean, so readers
                // must compare text.
                retjson.Add("IsSuccess", new JsonPrimitive("false"));
                retjson.Add("Message", new JsonPrimitive("No AAM Case"));
                return retjson.ToString();
            }
            IValvariaCase valvariaCase = casevm.GetDataObject() as IValvariaCase;

            VALVARIAServiceTracer.AddInformation("GenerateBlendingAssay", new List<Type>() { typeof(System.Guid), typeof(Dictionary<System.Guid, double>), typeof(bool), typeof(string) },
                new ArrayList() { valvariaCase.uuid, GetAssayIDByAssayVMID(casevmid, assayfraction), isweight, assayname}, new List<string>() { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayfraction), null, null });

            //create a newVM
            IValvariaViewModel blendsVM = Container.Resolve<IValvariaViewModel>("VALVARIABlendsViewModel");
            // The keys are assay view-model ids looked up under the case. Entries whose data
            // object is not an assay are skipped, and the rest are added in the dictionary's
            // enumeration order.
            foreach (var id in assayfraction.Keys)
            {
                IValvariaAssay assay = casevm.GetChildByUUID(id).GetDataObject() as IValvariaAssay;
                if (assay != null)
                {
                    VALVARIACommandComplexResult result = new VALVARIACommandComplexResult();
                    result.Parameters.Add(assay);
                    result.Parameters.Add(assayfraction[id]);
                    blendsVM.RunCommand("AddAssayFraction", result);
                }
            }

            // The fraction type is set only after all fractions have been added, and before the
            // blend is created.
            blendsVM.RunCommand("SetFractionType", isweight);

            VALVARIACommandGeneralResult rs = new VALVARIACommandGeneralResult();
            rs.Parameter = assayname;
            blendsVM.RunCommand("CreateBlendAssay", rs);

            // The returned string is whatever ToString gives for the object CreateBlendAssay
            // placed in Result.
            return rs.Result.ToString();
        }

        /// <summary>
        /// Rebuilds an existing blend, found by blendassayvmid under the case, instead of creating
        /// a new blends view model. The steps and return values otherwise mirror
        /// GenerateBlendingAssay.
        /// </summary>
        public string UpdateBlendingAssay(Guid casevmid, Guid blendassayvmid, Dictionary<Guid, double> assayfraction, bool isweight, string assayname)
        {
            JsonObject retjson = new JsonObject();
            IValvariaViewModel casevm = Container.Resolve<IValvariaDocument>()
                .GetViewModelByUUID(casevmid);
            if (casevm == null)
            {
                retjson.Add("IsSuccess", new JsonPrimitive("false"));
                retjson.Add("Message", new JsonPrimitive("No AAM Case"));
                return retjson.ToString();
            }
            IValvariaCase valvariaCase = casevm.GetDataObject() as IValvariaCase;

            VALVARIAServiceTracer.AddInformation("UpdateBlendingAssay", new List<Type>() { typeof(System.Guid), typeof(System.Guid), typeof(Dictionary<System.Guid, double>), typeof(bool), typeof(string) },
                new ArrayList() { valvariaCase.uuid, GetAssayIDByAssayVMID(casevmid, blendassayvmid), GetAssayIDByAssayVMID(casevmid, assayfraction), isweight, assayname }, new List<string>() { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, blendassayvmid), GetJsonDescriptionByAssayVMID(casevmid, assayfraction), null, null });


            //first, clean the fraction
            IValvariaViewModel blendVM = casevm.GetChildByUUID(blendassayvmid);
            // Clearing first means the new dictionary replaces the old fractions completely. An
            // assay left out of assayfraction does not survive in the blend.
            blendVM.RunCommand("ClearAssayFraction", null);
            foreach (var id in assayfraction.Keys)
            {
                IValvariaAssay assay = casevm.GetChildByUUID(id).GetDataObject() as IValvariaAssay;
                if (assay != null)
                {
                    VALVARIACommandComplexResult result = new VALVARIACommandComplexResult();
                    result.Parameters.Add(assay);
                    result.Parameters.Add(assayfraction[id]);
                    blendVM.RunCommand("UpdateAssayFraction", result);
                }
            }
            // As in creation, the fraction type follows the fractions, and the blend update runs
            // last.
            blendVM.RunCommand("SetFractionType", isweight);

            VALVARIACommandGeneralResult rs = new VALVARIACommandGeneralResult();
            rs.Parameter = assayname;
            blendVM.RunCommand("UpdateBlendAssay", rs);

            return rs.Result.ToString();
        }

        /// <summary>
        /// Each call builds a fresh library manager and exports its table. Null is returned unless
        /// the command leaves a TableModel in Result.
        /// </summary>
        public TableModel GetCustomLibrarys()
        {
            VALVARIAServiceTracer.AddInformation("GetCustomLibrarys", new List<Type>() { },
                new ArrayList() { }, new List<string>() { });

            LibraryManageViewModel libManagerVM = new LibraryManageViewModel();
            // The manager is created with new rather than resolved, so Unity's BuildUp is what
            // injects its dependencies. It must run before BuildData.
            Container.BuildUp<LibraryManageViewModel>(libManagerVM);
            libManagerVM.BuildData();

            VALVARIACommandGeneralResult result = new VALVARIACommandGeneralResult();
            libManagerVM.RunCommand("ExportTableModel", result);

            if (result.Result is TableModel)
            {
                return result.Result as TableModel;
            }
            return null;
        }

        /// <summary>
        /// The add, create, remove and modify calls all repeat the same sequence: new manager,
        /// BuildUp, BuildData, then one command. They differ only in the lowercase command name and
        /// the argument.
        /// </summary>
        public void AddCustomLibrary(LibraryConfig lc)
        {
            VALVARIAServiceTracer.AddInformation("AddCustomLibrary", new List<Type>() { typeof(LibraryConfig) },
                new ArrayList() { lc }, new List<string>() { null});

            LibraryManageViewModel libManagerVM = new LibraryManageViewModel();
            Container.BuildUp<LibraryManageViewModel>(libManagerVM);
            libManagerVM.BuildData();
            libManagerVM.RunCommand("add", lc);
        }

        public void CreateCustomLibrary(LibraryConfig lc)
        {
            VALVARIAServiceTracer.AddInformation("CreateCustomLibrary", new List<Type>() { typeof(LibraryConfig) },
                new ArrayList() { lc }, new List<string>() { null });

            LibraryManageViewModel libManagerVM = new LibraryManageViewModel();
            Container.BuildUp<LibraryManageViewModel>(libManagerVM);
            libManagerVM.BuildData();
            // The single config is handed to the "create" command.
            libManagerVM.RunCommand("create", lc);
        }

        public void RemoveCustomLibrary(List<LibraryConfig> lcs)
        {
            VALVARIAServiceTracer.AddInformation("RemoveCustomLibrary", new List<Type>() { typeof(List<LibraryConfig>) },
                new ArrayList() { lcs }, new List<string>() { null });

            LibraryManageViewModel libManagerVM = new LibraryManageViewModel();
            Container.BuildUp<LibraryManageViewModel>(libManagerVM);
            libManagerVM.BuildData();
            // Unlike add and create, this passes a whole list of configs in one command.
            libManagerVM.RunCommand("remove", lcs);
        }

        public void ModifCustomLibrary(List<LibraryConfig> configs)
        {
            VALVARIAServiceTracer.AddInformation("ModifCustomLibrary", new List<Type>() { typeof(List<LibraryConfig>) },
                new ArrayList() { configs }, new List<string>() { null });

            LibraryManageViewModel libManagerVM = new LibraryManageViewModel();
            Container.BuildUp<LibraryManageViewModel>(libManagerVM);
            libManagerVM.BuildData();
            // The list of configs goes to the "modify" command as one argument.
            libManagerVM.RunCommand("modify", configs);
        }
    }
}
