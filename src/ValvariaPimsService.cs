/*
 * Turns calls from outside planning tools into named VALVARIAServicerCommand runs against a case.
 * The Unity container held in Container is the shared state: it supplies the document, the
 * options, the case manager and the two named servicers, and the document and options are resolved
 * once and cached in fields. A typical call finds the view model by Guid, casts its data object to
 * IValvariaCase, records the call with VALVARIAServiceTracer, fills the command's Input with typed
 * parameters and runs it. A few calls then read a result back from command.Output. Every public
 * method reads Container, so it has to be set before the first call.
 */
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using Unity;
using PSCAssayContract;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;

namespace BelneLia.TorroRex.ServiceHostWrapper
{
    /// <summary>
    /// Entry point for outside planning tools. Most calls look up a case by its view-model id,
    /// trace the call, and pass the case to the servicer registered as "VALVARIAServicer" as a named
    /// command. Calls whose case cannot be found return quietly without running a command.
    /// </summary>
    public class ValvariaPimsService
    {
        /// <summary>
        /// Cache for the ValvariaDocument property; it stays null until a read happens while
        /// Container is set.
        /// </summary>
        IValvariaDocument _valvariaDocument;
        /// <summary>
        /// Cache for the ValvariaOptions property, filled on first read.
        /// </summary>
        IValvariaOptions _valvariaOptions;

        /// <summary>
        /// Unity property injection: the container fills this when it builds or builds up the
        /// instance, so the object is meant to come from Unity rather than from a bare new.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        IValvariaDocument ValvariaDocument
        {
            get
            {
                // Both conditions are needed: with no Container the getter returns null and tries
                // again on the next read, so a later injection still takes effect.
                if (_valvariaDocument == null
                   && Container != null)
                {
                    _valvariaDocument = Container.Resolve<IValvariaDocument>();
                }
                return _valvariaDocument;
            }
        }

        public IValvariaOptions ValvariaOptions
        {
            get
            {
                // Unlike ValvariaDocument, there is no Container check here; the first read
                // resolves IValvariaOptions and every later read returns the same cached instance.
                if (_valvariaOptions == null)
                {
                    _valvariaOptions = Container.Resolve<IValvariaOptions>();
                }
                return _valvariaOptions;
            }
        }

        /// <summary>
        /// Runs the "IntializePimsData" command for one case with nine input parameters. A null
        /// pimsData, an unknown caseId, a view model without an IValvariaCase, or a missing branch
        /// name all end the call before the command runs.
        /// </summary>
        public void InitializePimsData(Guid caseId, VALVARIAPimsData pimsData)
        {
            if (pimsData == null)
            {
                return;
            }

            // The string form is converted before any of the Pims* properties are read below,
            // because the parameters are taken from them.
            pimsData.ConvertStringToPimsData();
            var service = Container.Resolve<IValvariaServicer>("VALVARIAServicer");
            VALVARIAServicerCommand command = new VALVARIAServicerCommand();
            command.Name = "IntializePimsData";
            var viewModel = ValvariaDocument.GetViewModelByUUID(caseId);
            if (viewModel == null)
            {
                return;
            }
            var valvariaCase = viewModel.GetDataObject() as IValvariaCase;
            if (valvariaCase == null)
            {
                return;
            }


            // The trace records the case's own uuid, not the caseId argument. The parallel lists
            // give each argument's type, value and label, and "casevmid" marks the Guid. The trace
            // is written before the branch check, so a call that stops for lack of a branch still
            // appears in it.
            VALVARIAServiceTracer.AddInformation("InitializePimsData", new System.Collections.Generic.List<Type>() { typeof(Guid), typeof(VALVARIAPimsData) }, new System.Collections.ArrayList() { valvariaCase.uuid, pimsData }, new System.Collections.Generic.List<string> { "casevmid", null });

            // Branch choice: a non-empty CurrentBranchName wins. Otherwise the Name of the first
            // assay library entry is used. For example, an empty CurrentBranchName with library
            // entries named "A" and "B" sends "A". With no entries the method returns without
            // running anything.
            var branchName = pimsData.CurrentBranchName;
            if (string.IsNullOrEmpty(branchName))
            {
                var assayLibrary = pimsData.PimsAssayLibraryInfo.FirstOrDefault();
                if (assayLibrary == null)
                {
                    return;
                }
                branchName = assayLibrary.Name;
            }
            // The parameters are added in the same order and with the same types as in
            // ResetPimsData; the only difference between the two methods is the command name.
            command.Input.AddParameter<IUnityContainer>(Container);
            command.Input.AddParameter<IValvariaDocument>(ValvariaDocument);
            command.Input.AddParameter<IValvariaCase>(valvariaCase);
            command.Input.AddParameter<AssayExcelFiles>(pimsData.PimsAssayExcelFiles);
            command.Input.AddParameter<System.Collections.Generic.IEnumerable<EntityBase>>(pimsData.PimsAssayLibraryInfo);
            command.Input.AddParameter<Assays>(pimsData.PimsAssays);
            command.Input.AddParameter<Supplies>(pimsData.PimsSupplies);
            command.Input.AddParameter<DistillationUnits>(pimsData.PimsDistillationUnits);
            command.Input.AddParameter<string>(branchName);
            service.RunCommand(command);

            // RunType is set only after RunCommand has returned. Any early return above leaves the
            // PIMS servicer's RunType as it was.
            var pimsService = Container.Resolve<IValvariaPimsServicer>("VALVARIAPimsServicer");
            pimsService.RunType = VALVARIAPimsServicerRunType.AddTablesRefreshGrid;
        }


        /// <summary>
        /// Same steps, checks and branch fallback as the case-bound InitializePimsData, but it
        /// sends the command named "ResetPimsData".
        /// </summary>
        public void ResetPimsData(Guid caseId, VALVARIAPimsData pimsData)
        {
            if (pimsData == null)
            {
                return;
            }

            pimsData.ConvertStringToPimsData();
            var service = Container.Resolve<IValvariaServicer>("VALVARIAServicer");
            VALVARIAServicerCommand command = new VALVARIAServicerCommand();
            command.Name = "ResetPimsData";
            var viewModel = ValvariaDocument.GetViewModelByUUID(caseId);
            if (viewModel == null)
            {
                return;
            }
            var valvariaCase = viewModel.GetDataObject() as IValvariaCase;
            if (valvariaCase == null)
            {
                return;
            }

            VALVARIAServiceTracer.AddInformation("ResetPimsData", new System.Collections.Generic.List<Type>() { typeof(Guid), typeof(VALVARIAPimsData) }, new System.Collections.ArrayList() { valvariaCase.uuid, pimsData }, new System.Collections.Generic.List<string> { "casevmid", null });

            var branchName = pimsData.CurrentBranchName;
            if (string.IsNullOrEmpty(branchName))
            {
                var assayLibrary = pimsData.PimsAssayLibraryInfo.FirstOrDefault();
                if (assayLibrary == null)
                {
                    return;
                }
                branchName = assayLibrary.Name;
            }
            command.Input.AddParameter<IUnityContainer>(Container);
            command.Input.AddParameter<IValvariaDocument>(ValvariaDocument);
            command.Input.AddParameter<IValvariaCase>(valvariaCase);
            command.Input.AddParameter<AssayExcelFiles>(pimsData.PimsAssayExcelFiles);
            command.Input.AddParameter<System.Collections.Generic.IEnumerable<EntityBase>>(pimsData.PimsAssayLibraryInfo);
            command.Input.AddParameter<Assays>(pimsData.PimsAssays);
            command.Input.AddParameter<Supplies>(pimsData.PimsSupplies);
            command.Input.AddParameter<DistillationUnits>(pimsData.PimsDistillationUnits);
            command.Input.AddParameter<string>(branchName);
            service.RunCommand(command);

            var pimsService = Container.Resolve<IValvariaPimsServicer>("VALVARIAPimsServicer");
            pimsService.RunType = VALVARIAPimsServicerRunType.AddTablesRefreshGrid;
        }

        /// <summary>
        /// Decodes a JSON string as UTF-8 into T with the data-contract serializer. A new
        /// serializer is built for each call, and the stream is not wrapped in a using block.
        /// </summary>
        private T Deserialize<T>(string data)
        {
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(data));
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            return (T)serializer.ReadObject(ms);
        }

        /// <summary>
        /// Reads JSON from a file in the folder of the executing assembly. The file must exist or
        /// FileStream throws; the file is closed either way.
        /// </summary>
        private T DeserializeFile<T>(string fileName)
        {
            // The path is built from the folder of the executing assembly's Location. A relative
            // fileName is therefore resolved next to the assembly, not against the process's
            // current directory.
            using (FileStream stream = new FileStream(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName), FileMode.Open, FileAccess.Read))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                return (T)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Sends a "ShowSetupWizard" command with no input parameters, no case lookup and no trace
        /// entry.
        /// </summary>
        public void ShowSetupWizard()
        {
            var service = Container.Resolve<IValvariaServicer>("VALVARIAServicer");
            VALVARIAServicerCommand command = new VALVARIAServicerCommand();
            command.Name = "ShowSetupWizard";
            service.RunCommand(command);
        }

        /// <summary>
        /// Saves the case under fileName through IValvariaCaseManager.SaveAsWithoutOpen. A missing
        /// Container, an unknown view model or a non-case data object returns without saving, and
        /// the caller is not told which happened.
        /// </summary>
        public void SaveCaseAs(Guid caseVmId, string fileName)
        {
            if (Container == null)
            {
                return;
            }
            // This method resolves IValvariaDocument directly instead of going through the cached
            // ValvariaDocument property, so the cached field is neither used nor filled here.
            var valvariaDocument = Container.Resolve<IValvariaDocument>();
            var viewModel = valvariaDocument.GetViewModelByUUID(caseVmId);
            if (viewModel == null)
            {
                return;
            }
            var valvariaCase = viewModel.GetDataObject() as IValvariaCase;
            if (valvariaCase == null)
            {
                return;
            }
            IValvariaCaseManager caseManager = Container.Resolve<IValvariaCaseManager>();
            caseManager.SaveAsWithoutOpen(valvariaCase, fileName);
        }

        /// <summary>
        /// Asks the servicer for the case's default assay branch. An unknown case, a non-case
        /// object, or output that does not hold exactly one parameter gives string.Empty.
        /// </summary>
        public string GetDefaultAssayBranchName(Guid caseId)
        {
            var viewModel = ValvariaDocument.GetViewModelByUUID(caseId);
            if (viewModel == null)
            {
                return string.Empty;
            }
            var valvariaCase = viewModel.GetDataObject() as IValvariaCase;
            if (valvariaCase == null)
            {
                return string.Empty;
            }
            var service = Container.Resolve<IValvariaServicer>("VALVARIAServicer");
            VALVARIAServicerCommand command = new VALVARIAServicerCommand();
            command.Name = "GetDefaultAssayBranchName";
            command.Input.AddParameter<IValvariaCase>(valvariaCase);
            service.RunCommand(command);

            if (command.Output != null && command.Output.ParameterLength == 1)
            {
                // The "as string" cast means a single output value of another type comes back as
                // null, not as string.Empty.
                return command.Output.Parameters.FirstOrDefault() as string;
            }

            return string.Empty;
        }

        /// <summary>
        /// Overload with no case. It sends only the container and the five assay collections, six
        /// parameters in all, with no document, case or branch name. pimsData is dereferenced on
        /// its first line, so it must not be null.
        /// </summary>
        public void InitializePimsData(VALVARIAPimsData pimsData)
        {
            pimsData.ConvertStringToPimsData();
            var service = Container.Resolve<IValvariaServicer>("VALVARIAServicer");
            VALVARIAServicerCommand command = new VALVARIAServicerCommand();
            command.Name = "IntializePimsData";
            // With no Guid argument, the only label is null.
            VALVARIAServiceTracer.AddInformation("InitializePimsData", new System.Collections.Generic.List<Type>() { typeof(VALVARIAPimsData) }, new System.Collections.ArrayList() { pimsData }, new System.Collections.Generic.List<string> { null });

            command.Input.AddParameter<IUnityContainer>(Container);
            command.Input.AddParameter<AssayExcelFiles>(pimsData.PimsAssayExcelFiles);
            command.Input.AddParameter<System.Collections.Generic.IEnumerable<EntityBase>>(pimsData.PimsAssayLibraryInfo);
            command.Input.AddParameter<Assays>(pimsData.PimsAssays);
            command.Input.AddParameter<Supplies>(pimsData.PimsSupplies);
            command.Input.AddParameter<DistillationUnits>(pimsData.PimsDistillationUnits);
            service.RunCommand(command);

            var pimsService = Container.Resolve<IValvariaPimsServicer>("VALVARIAPimsServicer");
            pimsService.RunType = VALVARIAPimsServicerRunType.AddTablesRefreshGrid;
        }

        /// <summary>
        /// Case-free counterpart of ResetPimsData, with the same six parameters as the case-free
        /// InitializePimsData.
        /// </summary>
        public void ResetPimsData(VALVARIAPimsData pimsData)
        {
            pimsData.ConvertStringToPimsData();
            var service = Container.Resolve<IValvariaServicer>("VALVARIAServicer");
            VALVARIAServicerCommand command = new VALVARIAServicerCommand();
            command.Name = "ResetPimsData";
            VALVARIAServiceTracer.AddInformation("ResetPimsData", new System.Collections.Generic.List<Type>() { typeof(VALVARIAPimsData) }, new System.Collections.ArrayList() { pimsData }, new System.Collections.Generic.List<string> { null });

            command.Input.AddParameter<IUnityContainer>(Container);
            command.Input.AddParameter<AssayExcelFiles>(pimsData.PimsAssayExcelFiles);
            command.Input.AddParameter<System.Collections.Generic.IEnumerable<EntityBase>>(pimsData.PimsAssayLibraryInfo);
            command.Input.AddParameter<Assays>(pimsData.PimsAssays);
            command.Input.AddParameter<Supplies>(pimsData.PimsSupplies);
            command.Input.AddParameter<DistillationUnits>(pimsData.PimsDistillationUnits);
            service.RunCommand(command);

            var pimsService = Container.Resolve<IValvariaPimsServicer>("VALVARIAPimsServicer");
            pimsService.RunType = VALVARIAPimsServicerRunType.AddTablesRefreshGrid;
        }

        /// <summary>
        /// Traces before the lookup, using the caseVmId argument as given, so calls for unknown
        /// cases are recorded too.
        /// </summary>
        public void SetupPimsDataMapping(Guid caseVmId, VALVARIAPimsDataMapping mapping)
        {
            VALVARIAServiceTracer.AddInformation("SetupPimsDataMapping", new System.Collections.Generic.List<Type>() { typeof(Guid), typeof(VALVARIAPimsDataMapping) }, new System.Collections.ArrayList() { caseVmId, mapping }, new System.Collections.Generic.List<string> { "casevmid", null });
            var viewModel = ValvariaDocument.GetViewModelByUUID(caseVmId);
            if (viewModel == null)
            {
                return;
            }
            // The case is not null-checked here. A view model holding no IValvariaCase passes null to
            // the command.
            var valvariaCase = viewModel.GetDataObject() as IValvariaCase;
            var service = Container.Resolve<IValvariaServicer>("VALVARIAServicer");
            VALVARIAServicerCommand command = new VALVARIAServicerCommand();
            command.Name = "SetupPimsDataMapping";
            command.Input.AddParameter<IValvariaCase>(valvariaCase);
            command.Input.AddParameter<VALVARIAPimsDataMapping>(mapping);
            service.RunCommand(command);
        }

        /// <summary>
        /// Follows the same pattern as SetupPimsDataMapping: it traces first, returns only when the
        /// view model is missing, and sends whatever the cast gives, including null, together with
        /// the VALVARIAServiceMapping.
        /// </summary>
        public void CreatePimsDataMapping(Guid caseVmId, VALVARIAServiceMapping mapping)
        {
            VALVARIAServiceTracer.AddInformation("CreatePimsDataMapping", new System.Collections.Generic.List<Type>() { typeof(Guid), typeof(VALVARIAServiceMapping) }, new System.Collections.ArrayList() { caseVmId, mapping }, new System.Collections.Generic.List<string> { "casevmid", null });
            var viewModel = ValvariaDocument.GetViewModelByUUID(caseVmId);
            if (viewModel == null)
            {
                return;
            }
            var valvariaCase = viewModel.GetDataObject() as IValvariaCase;
            var service = Container.Resolve<IValvariaServicer>("VALVARIAServicer");
            VALVARIAServicerCommand command = new VALVARIAServicerCommand();
            command.Name = "CreatePimsDataMapping";
            command.Input.AddParameter<IValvariaCase>(valvariaCase);
            command.Input.AddParameter<VALVARIAServiceMapping>(mapping);
            service.RunCommand(command);
        }

        /// <summary>
        /// The caseId is written to the trace, but the command is sent with no input parameters.
        /// </summary>
        public void BuildPimsTablesNode(Guid caseId)
        {
            VALVARIAServiceTracer.AddInformation("BuildPimsTablesNode", new System.Collections.Generic.List<Type>() { typeof(Guid) }, new System.Collections.ArrayList() { caseId }, new System.Collections.Generic.List<string> { "casevmid" });
            var service = Container.Resolve<IValvariaServicer>("VALVARIAServicer");
            VALVARIAServicerCommand command = new VALVARIAServicerCommand();
            command.Name = "BuildPimsTablesNode";
            service.RunCommand(command);
        }

        /// <summary>
        /// Opens a case file and returns the new view model's DataId, or Guid.Empty when
        /// OpenDocument gives null.
        /// </summary>
        public Guid OpenCase(string caseFileName)
        {
            VALVARIAServiceTracer.AddInformation("OpenCase", new System.Collections.Generic.List<Type>() { typeof(string) }, new System.Collections.ArrayList() { caseFileName }, new System.Collections.Generic.List<string> { null });
            // PimsModelPath is set to the case file's folder before the document is opened, and it
            // stays changed even if the open fails. For example, "models/plant.case" gives
            // "models". A bare file name gives an empty string.
            ValvariaOptions.PimsModelPath = Path.GetDirectoryName(caseFileName);
            var viewModel = ValvariaDocument.OpenDocument(caseFileName);
            if (viewModel == null)
            {
                return Guid.Empty;
            }
            return viewModel.DataId;
        }

        /// <summary>
        /// Forwards a mapping update. The mapping must be non-null with a non-empty BranchName, and
        /// the case must resolve; otherwise nothing is traced or run.
        /// </summary>
        public void UpdateMappingData(Guid caseId, VALVARIAServiceMapping mappingData)
        {
            if (mappingData == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(mappingData.BranchName))
            {
                return;
            }
            var viewModel = ValvariaDocument.GetViewModelByUUID(caseId);
            if (viewModel == null)
            {
                return;
            }
            var valvariaCase = viewModel.GetDataObject() as IValvariaCase;
            if (valvariaCase == null)
            {
                return;
            }
            // The trace is written only after every check passes, unlike SetupPimsDataMapping and
            // CreatePimsDataMapping, which trace on entry.
            VALVARIAServiceTracer.AddInformation("UpdateMappingData", new System.Collections.Generic.List<Type>() { typeof(Guid), typeof(VALVARIAServiceMapping) }, new System.Collections.ArrayList() { valvariaCase.uuid, mappingData }, new System.Collections.Generic.List<string> { "casevmid", null });
            var service = Container.Resolve<IValvariaServicer>("VALVARIAServicer");
            VALVARIAServicerCommand command = new VALVARIAServicerCommand();
            command.Name = "UpdateMappingData";
            command.Input.AddParameter<IValvariaCase>(valvariaCase);
            command.Input.AddParameter<VALVARIAServiceMapping>(mappingData);
            service.RunCommand(command);
        }

        /// <summary>
        /// Asks the servicer to recut the case for the given branch. assayBranchName is passed
        /// through unchecked, so null or empty reaches the command as is.
        /// </summary>
        public void Recut(Guid caseId, string assayBranchName)
        {
            var viewModel = ValvariaDocument.GetViewModelByUUID(caseId);
            if (viewModel == null)
            {
                return;
            }
            var valvariaCase = viewModel.GetDataObject() as IValvariaCase;
            if (valvariaCase == null)
            {
                return;
            }
            VALVARIAServiceTracer.AddInformation("Recut", new System.Collections.Generic.List<Type>() { typeof(Guid), typeof(string) }, new System.Collections.ArrayList() { valvariaCase.uuid, assayBranchName }, new System.Collections.Generic.List<string> { "casevmid", null });
            var service = Container.Resolve<IValvariaServicer>("VALVARIAServicer");
            VALVARIAServicerCommand command = new VALVARIAServicerCommand();
            command.Name = "Recut";
            command.Input.AddParameter<IValvariaCase>(valvariaCase);
            command.Input.AddParameter<string>(assayBranchName);
            service.RunCommand(command);
        }

        /// <summary>
        /// Holds the list returned by the most recent successful GetRecutResult. It is overwritten
        /// on each call that gets a VALVARIARecuttingResultList back.
        /// </summary>
        VALVARIARecuttingResultList recuttingResultList;
        /// <summary>
        /// Runs "GetRecutResult" and returns its list with each result's PropName replaced by the
        /// mapped property name where one exists. It returns null for an unknown case, a non-case
        /// object, output that does not have exactly one parameter, or a value of the wrong type.
        /// </summary>
        public VALVARIARecuttingResultList GetRecutResult(Guid caseId, string assayBranchName)
        {
            var viewModel = ValvariaDocument.GetViewModelByUUID(caseId);
            if (viewModel == null)
            {
                return null;
            }
            var valvariaCase = viewModel.GetDataObject() as IValvariaCase;
            if (valvariaCase == null)
            {
                return null;
            }

            VALVARIAServiceTracer.AddInformation("GetRecutResult", new System.Collections.Generic.List<Type>() { typeof(Guid), typeof(string) }, new System.Collections.ArrayList() { valvariaCase.uuid, assayBranchName }, new System.Collections.Generic.List<string> { "casevmid", null });

            var service = Container.Resolve<IValvariaServicer>("VALVARIAServicer");
            VALVARIAServicerCommand command = new VALVARIAServicerCommand();
            command.Name = "GetRecutResult";
            command.Input.AddParameter<IValvariaCase>(valvariaCase);
            command.Input.AddParameter<string>(assayBranchName);
            service.RunCommand(command);

            if (command.Output.ParameterLength != 1)
            {
                return null;
            }
            var objResult = command.Output.Parameters.ElementAt(0);
            if(!(objResult is VALVARIARecuttingResultList))
            {
                return null;
            }
            recuttingResultList = objResult as VALVARIARecuttingResultList;
            // Maps PIMSPropertyCode to the assay manager property's Name. Entries with no
            // AssayManagerPropInstance are skipped. Dictionary.Add throws ArgumentException if two
            // mapped entries share a code.
            Dictionary<string, string> propInfoDic = new Dictionary<string, string>();
            valvariaCase.PIMSTables.PropInfoList.ForEach(x =>
            {
                if (x.AssayManagerPropInstance != null)
                {
                    propInfoDic.Add(x.PIMSPropertyCode, x.AssayManagerPropInstance.Property.Name);
                }
            });

            // Results are changed in place, so the returned list and the cached field are the same
            // object. For example, a result tagged "SUL" becomes the property's name when a mapped
            // entry has PIMSPropertyCode "SUL".
            foreach (var recut in recuttingResultList.Results)
            {
                // A tag with no mapped property keeps the name the result came with.
                if (propInfoDic.TryGetValue(recut.PropTag, out var propName))
                {
                    recut.PropName = propName;
                }
            }

            return recuttingResultList;
        }

        /// <summary>
        /// Runs "UpdateAllPimsCrudesInRecutList" for the case and branch, with the same checks as
        /// Recut.
        /// </summary>
        public void UpdateAllPimsCrudesInRecutList(Guid caseId, string assayBranchName)
        {
            var viewModel = ValvariaDocument.GetViewModelByUUID(caseId);
            if (viewModel == null)
            {
                return;
            }
            var valvariaCase = viewModel.GetDataObject() as IValvariaCase;
            if (valvariaCase == null)
            {
                return;
            }
            // Here the trace records the caseId argument rather than valvariaCase.uuid, which the
            // other case-bound methods use.
            VALVARIAServiceTracer.AddInformation("UpdateAllPimsCrudesInRecutList", new System.Collections.Generic.List<Type>() { typeof(Guid), typeof(string) }, new System.Collections.ArrayList() { caseId, assayBranchName }, new System.Collections.Generic.List<string> { "casevmid", null });
            var service = Container.Resolve<IValvariaServicer>("VALVARIAServicer");
            VALVARIAServicerCommand command = new VALVARIAServicerCommand();
            command.Name = "UpdateAllPimsCrudesInRecutList";
            command.Input.AddParameter<IValvariaCase>(valvariaCase);
            command.Input.AddParameter<string>(assayBranchName);
            service.RunCommand(command);
        }
    }
}
