/*
 * Serves case-level requests for the service host: each method looks up the case view model in the
 * container-resolved document by id, records the call through VALVARIAServiceTracer, then either
 * reads case state or drives named view models through string commands. Plot requests gather assay
 * ids from the case's view-model tree and default the property list to one density property. They
 * then pick a plot view model by PlotType and run "Initialize", sometimes "SetPlotSetting", and
 * then "GetDataSeriesCollection", reading the PlotData from the result object that command fills.
 * The methods here keep no state of their own; everything lives in the document and view models
 * resolved from Container.
 */
using BelneLia.TorroRex.UI.Infrastructure;
using Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BelneLia.TorroRex.ServiceHostWrapper
{
    public partial class VALVARIAService
    {
        /// <summary>
        /// Returns the component dictionary from the component manager view model; casevmid is used
        /// only to find the case for tracing and is never passed on, so the dictionary is not
        /// scoped to that case by anything here. If the id does not resolve to a case, reading
        /// valvariaCase.uuid throws NullReferenceException.
        /// </summary>
        public Dictionary<string, List<string>> GetComponentByGroup(Guid casevmid)
        {
            var doc = Container.Resolve<IValvariaDocument>();
            var vm = doc.GetViewModelByUUID(casevmid);
            var valvariaCase = vm.GetDataObject() as Infrastructure.IValvariaCase;
            // The tracer takes three parallel lists (parameter types, values, names), and the
            // value recorded is the case's own uuid rather than the view-model id the caller
            // passed.
            VALVARIAServiceTracer.AddInformation("GetComponentByGroup", new List<Type>() { typeof(Guid) }, new ArrayList() { valvariaCase.uuid }, new List<string>() { "casevmid" });
            var compvm = Container.Resolve<IValvariaViewModel>("VALVARIAComponentManagerViewModel");
            // InitializeComponentData runs first, with no argument, and GetComponentDic is then
            // read into cr; the `as` cast returns null if Result holds anything other than this
            // dictionary type.
            compvm.RunCommand("InitializeComponentData", null);
            VALVARIACommandGeneralResult cr = new VALVARIACommandGeneralResult();
            compvm.RunCommand("GetComponentDic", cr);
            return cr.Result as Dictionary<string, List<string>>;
        }
        /// <summary>
        /// Builds chart data for one case. When assayvmids is null, the first two children of the
        /// case's "VALVARIAAssaysViewModel" node are used. Otherwise each given view-model id is
        /// looked up under the case, and ids that don't resolve to an assay are skipped silently.
        /// When propertyparameters is null, a single standard liquid density property in kg/m3 is
        /// plotted. A PlotType without a case below returns null.
        /// </summary>
        public PlotData GetPlotData(Guid casevmid, PlotType type, List<Guid> assayvmids, object propertyparameters, string plotsetting = null)
        {
            var doc = Container.Resolve<IValvariaDocument>();
            var vm = doc.GetViewModelByUUID(casevmid);
            // The runtime type of propertyparameters goes into the trace's type list, with
            // typeof(object) standing in when it is null, since a null reference has no type to
            // ask for.
            var t = propertyparameters == null ? typeof(object) : propertyparameters.GetType();
            var valvariaCase = vm.GetDataObject() as Infrastructure.IValvariaCase;
            // The trace is written before the defaults below are applied, so it records the
            // caller's arguments, including a null assayvmids or propertyparameters.
            VALVARIAServiceTracer.AddInformation("GetPlotData", new List<Type>() { typeof(Guid), typeof(PlotType), typeof(List<Guid>), t, typeof(string) }, new ArrayList() { valvariaCase.uuid, type, GetAssayIDByAssayVMID(casevmid, assayvmids), propertyparameters, plotsetting }, new List<string>() { "casevmid", null, GetJsonDescriptionByAssayVMID(casevmid, assayvmids), null, null });

            List<Guid> assayids = new List<Guid>();
            if (assayvmids == null)
            {
                // FirstOrDefault yields null when the case has no child of that type, and the
                // indexing on the next line then throws; the node must also have at least two
                // children, or Children[1] throws.
                var assaysVM = vm.Children.FirstOrDefault(vmitem => string.Equals(vmitem.Type, "VALVARIAAssaysViewModel"));
                Infrastructure.IValvariaAssay assay = assaysVM.Children[0].GetDataObject() as Infrastructure.IValvariaAssay;
                // A child whose data object is not an assay is skipped, so the default list can
                // hold zero, one or two ids; with three assays under the node, only the first two
                // are ever used.
                if (assay != null)
                {
                    assayids.Add(assay.uuid);
                }
                assay = assaysVM.Children[1].GetDataObject() as Infrastructure.IValvariaAssay;
                if (assay != null)
                {
                    assayids.Add(assay.uuid);
                }
            }
            else
            {
                // Ids keep the caller's order and are not de-duplicated: passing the same
                // view-model id twice adds that assay's uuid twice.
                foreach (Guid uuid in assayvmids)
                {
                    var assayViewModel = vm.GetChildByUUID(uuid);
                    if (assayViewModel != null)
                    {
                        var assay = assayViewModel.GetDataObject() as Infrastructure.IValvariaAssay;
                        if (assay != null)
                        {
                            assayids.Add(assay.uuid);
                        }
                    }
                }
            }

            // Only a null argument is replaced. A non-null object of another type passes through
            // unchanged and becomes null at the `as` casts below when it is not the list type a
            // case expects.
            if (propertyparameters == null)
            {
                var parameter = new PlotProperty();
                parameter.Group = "Physical & Transport";
                parameter.Property = "StdLiquidDensity";
                parameter.Unit = "kg/m3";
                propertyparameters = new List<PlotProperty>();
                (propertyparameters as List<PlotProperty>).Add(parameter);
            }
            // ret is used twice per case: first to carry inputs (Parameter holds the assay ids,
            // Result holds the properties) into Initialize, then as a fresh object that
            // GetDataSeriesCollection fills with the output.
            VALVARIACommandGeneralResult ret = null;
            // The PlotProperty cases differ only in the container name of the view model they
            // resolve. The two MC cases cast to List<MCSegmentObject> and skip SetPlotSetting, so
            // plotsetting has no effect for them.
            switch (type)
            {
                case PlotType.CutYield:
                    {
                        var plotvm = Container.Resolve<IValvariaViewModel>("VALVARIACutYieldPlotViewModel");
                        ret = new VALVARIACommandGeneralResult();
                        ret.Parameter = assayids;
                        ret.Result = propertyparameters as List<PlotProperty>;
                        // Initialize receives the assay ids and properties before SetPlotSetting
                        // and before the series are requested; plotsetting is passed as given,
                        // including null.
                        plotvm.RunCommand("Initialize", ret);
                        plotvm.RunCommand("SetPlotSetting", plotsetting);
                        ret = new VALVARIACommandGeneralResult();
                        plotvm.RunCommand("GetDataSeriesCollection", ret);
                        // Returns null when the command leaves Result empty or of a type other
                        // than PlotData.
                        return ret.Result as PlotData;
                    }
                case PlotType.PropProfCut:
                    {
                        var plotvm = Container.Resolve<IValvariaViewModel>("VALVARIAPropertyProfileViewModel");
                        ret = new VALVARIACommandGeneralResult();
                        ret.Parameter = assayids;
                        ret.Result = propertyparameters as List<PlotProperty>;
                        plotvm.RunCommand("Initialize", ret);
                        plotvm.RunCommand("SetPlotSetting", plotsetting);
                        ret = new VALVARIACommandGeneralResult();
                        plotvm.RunCommand("GetDataSeriesCollection", ret);
                        return ret.Result as PlotData;
                    }
                case PlotType.CumulativeDistillationAssay:
                    {
                        var plotvm = Container.Resolve<IValvariaViewModel>("VALVARIACutDistillationPlotViewModel");
                        ret = new VALVARIACommandGeneralResult();
                        ret.Parameter = assayids;
                        ret.Result = propertyparameters as List<PlotProperty>;
                        plotvm.RunCommand("Initialize", ret);
                        plotvm.RunCommand("SetPlotSetting", plotsetting);
                        ret = new VALVARIACommandGeneralResult();
                        plotvm.RunCommand("GetDataSeriesCollection", ret);
                        return ret.Result as PlotData;
                    }
                case PlotType.ViscosityTemperatureProfPlot:
                    {
                        var plotvm = Container.Resolve<IValvariaViewModel>("VALVARIAViscosityTemperaturePlotViewModel");
                        ret = new VALVARIACommandGeneralResult();
                        ret.Parameter = assayids;
                        ret.Result = propertyparameters as List<PlotProperty>;
                        plotvm.RunCommand("Initialize", ret);
                        plotvm.RunCommand("SetPlotSetting", plotsetting);
                        ret = new VALVARIACommandGeneralResult();
                        plotvm.RunCommand("GetDataSeriesCollection", ret);
                        return ret.Result as PlotData;
                    }
                case PlotType.CutVisPlot:
                    {
                        var plotvm = Container.Resolve<IValvariaViewModel>("VALVARIACutViscosityPlotViewModel");
                        ret = new VALVARIACommandGeneralResult();
                        ret.Parameter = assayids;
                        ret.Result = propertyparameters as List<PlotProperty>;
                        plotvm.RunCommand("Initialize", ret);
                        plotvm.RunCommand("SetPlotSetting", plotsetting);
                        ret = new VALVARIACommandGeneralResult();
                        plotvm.RunCommand("GetDataSeriesCollection", ret);
                        return ret.Result as PlotData;
                    }
                case PlotType.PNAProf:
                    {
                        var plotvm = Container.Resolve<IValvariaViewModel>("AFAMPNAPlotViewModel");
                        ret = new VALVARIACommandGeneralResult();
                        ret.Parameter = assayids;
                        ret.Result = propertyparameters as List<PlotProperty>;
                        plotvm.RunCommand("Initialize", ret);
                        plotvm.RunCommand("SetPlotSetting", plotsetting);
                        ret = new VALVARIACommandGeneralResult();
                        plotvm.RunCommand("GetDataSeriesCollection", ret);
                        return ret.Result as PlotData;
                    }
                case PlotType.CutPropertyProf:
                    {
                        var plotvm = Container.Resolve<IValvariaViewModel>("VALVARIACutPropertyPlotViewModel");
                        ret = new VALVARIACommandGeneralResult();
                        ret.Parameter = assayids;
                        ret.Result = propertyparameters as List<PlotProperty>;
                        plotvm.RunCommand("Initialize", ret);
                        plotvm.RunCommand("SetPlotSetting", plotsetting);
                        ret = new VALVARIACommandGeneralResult();
                        plotvm.RunCommand("GetDataSeriesCollection", ret);
                        return ret.Result as PlotData;
                    }
                // Here the default property list built above is a List<PlotProperty>, so the cast
                // to List<MCSegmentObject> yields null and Initialize receives a null Result
                // unless the caller supplied segment objects.
                case PlotType.MCMoldistResultProf:
                    {
                        var plotvm = Container.Resolve<IValvariaViewModel>("AFAMMCMolDistResultPlotViewModel");
                        ret = new VALVARIACommandGeneralResult();
                        ret.Parameter = assayids;
                        ret.Result = propertyparameters as List<MCSegmentObject>;
                        plotvm.RunCommand("Initialize", ret);
                        ret = new VALVARIACommandGeneralResult();
                        plotvm.RunCommand("GetDataSeriesCollection", ret);
                        return ret.Result as PlotData;
                    }
                case PlotType.MCProbabilityProf:
                    {
                        var plotvm = Container.Resolve<IValvariaViewModel>("AFAMMCSegmentProbabilityPlotViewModel");
                        ret = new VALVARIACommandGeneralResult();
                        ret.Parameter = assayids;
                        ret.Result = propertyparameters as List<MCSegmentObject>;
                        plotvm.RunCommand("Initialize", ret);
                        ret = new VALVARIACommandGeneralResult();
                        plotvm.RunCommand("GetDataSeriesCollection", ret);
                        return ret.Result as PlotData;
                    }
            }
            // Reached for any PlotType without a case above, including the ones that only
            // GetPlotDataFromPims handles.
            return null;
        }
        /// <summary>
        /// casevmid serves only the trace; the change goes through UnitSetChanged with the unit-set
        /// name in both the first and last positions, "options" as the second argument and the
        /// document's SelectedUnitSetCase, not the case named by casevmid.
        /// </summary>
        public void SetCurrentUnitSet(Guid casevmid, string unitset)
        {
            var doc = Container.Resolve<IValvariaDocument>();
            var vm = doc.GetViewModelByUUID(casevmid);
            var valvariaCase = vm.GetDataObject() as Infrastructure.IValvariaCase;
            VALVARIAServiceTracer.AddInformation("SetCurrentUnitSet", new List<Type>() { typeof(Guid), typeof(string) }, new ArrayList() { valvariaCase.uuid, unitset }, new List<string>() { "casevmid", "unitset name" });
            doc.UnitSetChanged(unitset, "options", doc.SelectedUnitSetCase, unitset);
        }
        /// <summary>
        /// Reads IsDirty straight from the case data object; an id that does not resolve to a case
        /// throws at the trace call before the flag is read.
        /// </summary>
        public bool IsCaseDirty(Guid casevmid)
        {
            var doc = Container.Resolve<IValvariaDocument>();
            var vm = doc.GetViewModelByUUID(casevmid);
            var valvariaCase = vm.GetDataObject() as Infrastructure.IValvariaCase;
            VALVARIAServiceTracer.AddInformation("IsCaseDirty", new List<Type>() { typeof(Guid) }, new ArrayList() { valvariaCase.uuid }, new List<string>() { "casevmid" });
            return valvariaCase.IsDirty;
        }
        /// <summary>
        /// Clears the whole document through ClearDocument, with no id and no trace entry.
        /// </summary>
        public void ClearAll()
        {
            var doc = Container.Resolve<IValvariaDocument>();
            doc.ClearDocument();
        }

        /// <summary>
        /// Follows the same lookup, trace and assay-id defaults as GetPlotData. It then passes the
        /// mappings and recut result list to recut plot view models through a positional Parameters
        /// list and reads the output from the Results list.
        /// </summary>
        public PlotData GetPlotDataFromPims(Guid casevmid, PlotType type, List<Guid> assayvmids, object propertyparameters, VALVARIAServiceMapping newMapping, VALVARIAServiceMapping oldMapping, VALVARIARecuttingResultList resultList, string plotsetting = null)
        {
            var doc = Container.Resolve<IValvariaDocument>();
            var vm = doc.GetViewModelByUUID(casevmid);
            // As in GetPlotData, typeof(object) stands in for the type of a null
            // propertyparameters so the trace's type list keeps one entry per parameter.
            var t = propertyparameters == null ? typeof(object) : propertyparameters.GetType();
            var valvariaCase = vm.GetDataObject() as Infrastructure.IValvariaCase;
            VALVARIAServiceTracer.AddInformation("GetPlotDataFromPims", new List<Type>() { typeof(Guid), typeof(PlotType), typeof(List<Guid>), t, typeof(VALVARIAServiceMapping), typeof(VALVARIAServiceMapping), typeof(VALVARIARecuttingResultList), typeof(string) }, new ArrayList() { valvariaCase.uuid, type, GetAssayIDByAssayVMID(casevmid, assayvmids), propertyparameters, newMapping, oldMapping, resultList, plotsetting }, new List<string>() { "casevmid", null, GetJsonDescriptionByAssayVMID(casevmid, assayvmids), null, null, null, null, null });

            List<Guid> assayids = new List<Guid>();
            if (assayvmids == null)
            {
                // The same default applies: the assays node must exist and have at least two
                // children, and non-assay data objects are skipped.
                var assaysVM = vm.Children.FirstOrDefault(vmitem => string.Equals(vmitem.Type, "VALVARIAAssaysViewModel"));
                Infrastructure.IValvariaAssay assay = assaysVM.Children[0].GetDataObject() as Infrastructure.IValvariaAssay;
                if (assay != null)
                {
                    assayids.Add(assay.uuid);
                }
                assay = assaysVM.Children[1].GetDataObject() as Infrastructure.IValvariaAssay;
                if (assay != null)
                {
                    assayids.Add(assay.uuid);
                }
            }
            else
            {
                foreach (Guid uuid in assayvmids)
                {
                    var assayViewModel = vm.GetChildByUUID(uuid);
                    if (assayViewModel != null)
                    {
                        var assay = assayViewModel.GetDataObject() as Infrastructure.IValvariaAssay;
                        if (assay != null)
                        {
                            assayids.Add(assay.uuid);
                        }
                    }
                }
            }
            // The default density property is built as in GetPlotData; here it is passed on
            // uncast, so any non-null object reaches Initialize as it is.
            if (propertyparameters == null)
            {
                var parameter = new PlotProperty();
                parameter.Group = "Physical & Transport";
                parameter.Property = "StdLiquidDensity";
                parameter.Unit = "kg/m3";
                propertyparameters = new List<PlotProperty>();
                (propertyparameters as List<PlotProperty>).Add(parameter);
            }
            VALVARIACommandComplexResult ret = null;
            // The case is chosen by enum name, compared in lower case: for example
            // PlotType.CutQuality gives "CutQuality", which becomes "cutquality". Any other value,
            // including an undefined one whose ToString is a number, falls through to return null.
            switch (type.ToString().ToLowerInvariant())
            {
                case "cutquality":
                    {
                        var plotvm = Container.Resolve<IValvariaViewModel>("VALVARIACutQualityPlotViewModel");
                        ret = new VALVARIACommandComplexResult();
                        // The view model receives a copy of the assay id list rather than the list
                        // built above.
                        List<Guid> newAssayids = new List<Guid>();
                        newAssayids.AddRange(assayids);
                        // Entries are positional: assay ids, properties, new mapping, old mapping
                        // and result list, then basis and tower. Inserting or reordering an entry
                        // shifts what Initialize finds at each index.
                        ret.Parameters.Add(newAssayids);
                        ret.Parameters.Add(propertyparameters);
                        ret.Parameters.Add(newMapping);
                        ret.Parameters.Add(oldMapping);
                        ret.Parameters.Add(resultList);
                        string basis = null;
                        string tower = null;
                        // An empty or null setting leaves basis and tower null. A setting whose
                        // root is not a JSON object makes the `as` cast yield null, and
                        // ContainsKey then throws.
                        if (!string.IsNullOrEmpty(plotsetting))
                        {
                            var plot = System.Json.JsonValue.Parse(plotsetting) as System.Json.JsonObject;
                            if (plot.ContainsKey("Basis"))
                            {
                                // For {"Basis":"Weight","SelectedTower":"T1"}, basis becomes
                                // "Weight" and tower becomes "T1"; a missing key leaves its value
                                // null.
                                basis = plot["Basis"].ReadAs(typeof(string)).ToString();
                            }
                            if (plot.ContainsKey("SelectedTower"))
                            {
                                tower = plot["SelectedTower"].ReadAs(typeof(string)).ToString();
                            }
                        }
                        // Both values are always appended, even when null, so this case always
                        // passes seven parameters.
                        ret.Parameters.Add(basis);
                        ret.Parameters.Add(tower);
                        plotvm.RunCommand("Initialize", ret);
                        ret = new VALVARIACommandComplexResult();
                        plotvm.RunCommand("GetDataSeriesCollection", ret);
                        // Only the first entry of Results is returned; an empty list, or a first
                        // entry that is not PlotData, gives null.
                        if (ret.Results.Count > 0)
                            return ret.Results[0] as PlotData;
                        return null;
                    }
                // This case passes only the first five parameters and never reads plotsetting, so
                // the setting has no effect here.
                case "propprofrecut":
                    {
                        var plotvm = Container.Resolve<IValvariaViewModel>("VALVARIAReCutPropertyProfileViewModel");
                        ret = new VALVARIACommandComplexResult();
                        List<Guid> newAssayids = new List<Guid>();
                        newAssayids.AddRange(assayids);
                        ret.Parameters.Add(newAssayids);
                        ret.Parameters.Add(propertyparameters);
                        ret.Parameters.Add(newMapping);
                        ret.Parameters.Add(oldMapping);
                        ret.Parameters.Add(resultList);
                        plotvm.RunCommand("Initialize", ret);
                        ret = new VALVARIACommandComplexResult();
                        plotvm.RunCommand("GetDataSeriesCollection", ret);
                        if (ret.Results.Count > 0)
                            return ret.Results[0] as PlotData;
                        return null;
                    }
            }
            // Returned for every plot type whose lower-cased name matches neither case above.
            return null;
        }
    }
}
