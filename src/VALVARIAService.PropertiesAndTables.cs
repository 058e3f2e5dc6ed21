/*
 * Serves a case's calculation properties, property data, assay tables, assay characterization and
 * case saving through the VALVARIAService partial class. Each method that takes a case id resolves
 * the document from the Unity Container and finds the case view model by that id. Most methods
 * record the call with VALVARIAServiceTracer before doing their work. Table lookups walk a fixed
 * chain of child view models under the assay, ask the last one to run "ExportTableModel", and read
 * the answer back from a VALVARIACommandGeneralResult. Property data is fetched the same way,
 * through the property manager child of the library view model. When a lookup step finds nothing,
 * the methods return an empty dictionary, an empty string, null or false.
 */
using BelneLia.TorroRex.UI.Infrastructure;
using Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.Utility;

namespace BelneLia.TorroRex.ServiceHostWrapper
{
    public partial class VALVARIAService
    {
        /// <summary>
        /// 获取可以用于calculation的属性
        /// </summary>
        /// <param name="casevmid"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public Dictionary<string, List<VALVARIAIndepProp>> ListProperties(Guid casevmid, VALVARIAPropertyDisplaySource source)
        {
            // Keys are group names. A group is added only when its first passing property is
            // found, so a group with no passing properties is absent rather than mapped to an
            // empty list.
            Dictionary<string, List<VALVARIAIndepProp>> lstGroup = new Dictionary<string, List<VALVARIAIndepProp>>();

            // The null-conditional call makes afamcase null both when no view model has this id
            // and when its data object is not an IValvariaCase. Either way the empty dictionary is
            // returned.
            IValvariaCase afamcase = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid)?.GetDataObject() as IValvariaCase;
            if (afamcase == null)
            {
                return lstGroup;
            }
            // The trace records the case's own uuid rather than the view model id that was passed
            // in. The name list labels the first argument "casevmid" and gives the second an empty
            // label.
            VALVARIAServiceTracer.AddInformation("ListProperties", new List<Type> { typeof(Guid), typeof(VALVARIAPropertyDisplaySource) }, new ArrayList { afamcase.uuid, source }, new List<string> { "casevmid", string.Empty });


            // Maps each group name to the property names allowed for this display source. Its keys
            // decide which groups are visited besides "User Defined", and its lists decide which
            // non-formula properties are taken.
            Dictionary<string, List<string>> requiredgrouplist = VALVARIAPropertyFilter.GetCorrectProperties(source);

            IValvariaPropertyGroupList groups = Container.Resolve<IValvariaPropertyList>().GroupList;

            // Used below to turn a property's default parameter value into a component display
            // name.
            VALVARIAComponentMap map = new VALVARIAComponentMap(Container);

            foreach(IValvariaPropertyGroup group in groups.Groups)
            {
                // "User Defined" is visited even when the filter has no entry for it. In that case
                // only its formula properties can pass the test inside the loop.
                if(group.Name.Equals("User Defined") || requiredgrouplist.ContainsKey(group.Name))
                {
                    bool iscomponent = false;
                    // Only the "GC Properties" group sets iscomponent. For that group the default
                    // parameter value is copied as plain text, while every other group sends it
                    // through map.GetComponentDisplayNameByName.
                    if (string.Equals(group.Name, "GC Properties"))
                    {
                        iscomponent = true;
                    }
                    Container.Resolve<IValvariaPropertyFilter>();
                    foreach(IValvariaProperty prop in group.Properties)
                    {
                        // IsFormula is tested first, so formula properties are taken without
                        // looking the group up in the filter. Only non-formula properties are
                        // checked against the filter's name list for this group; a group with no
                        // list there takes none of them.
                        if (prop.IsFormula || (requiredgrouplist.ContainsKey(group.Name) && requiredgrouplist[group.Name].Contains(prop.Name)))
                        {
                            // Dimension and ParameterDimension fall back to an empty string when
                            // the property has no units or no parameter units. The unit lists and
                            // current units are filled in afterwards.
                            VALVARIAIndepProp newprop = new VALVARIAIndepProp
                            {
                                PropertyName = prop.Name,
                                Method = prop.Method,
                                ParameterName = prop.ParameterName,
                                ParameterValue = iscomponent ? prop.ParameterDefaultValue.ToString() : map.GetComponentDisplayNameByName(prop.ParameterDefaultValue.ToString()),
                                Dimension = prop.Units == null ? string.Empty : prop.Units.Name,
                                ParameterDimension = prop.ParameterUnits == null ? string.Empty : prop.ParameterUnits.Name
                            };

                            // PropUnitList receives every unit name of the property's dimension,
                            // in the order Units.Values yields them. PropertyUnit is then read for
                            // this case through GetCurrentUnitPrivate, using the property's unit
                            // dimension name.
                            if (prop.Units != null)
                            {
                                foreach(IValvariaUnitValue unit in prop.Units.Values)
                                {
                                    newprop.PropUnitList.Add(unit.Name);
                                }
                                newprop.PropertyUnit = GetCurrentUnitPrivate(casevmid, prop.UnitDimensionName);
                            }

                            // Parameter units are filled only when the property has both a
                            // non-empty parameter name and parameter units. Otherwise ParaUnitList
                            // and ParameterUnit keep whatever the new object starts with.
                            if(!string.IsNullOrEmpty(prop.ParameterName) && prop.ParameterUnits != null)
                            {
                                foreach(IValvariaUnitValue unit in prop.ParameterUnits.Values)
                                {
                                    newprop.ParaUnitList.Add(unit.Name);
                                }
                                newprop.ParameterUnit = GetCurrentUnitPrivate(casevmid, prop.ParameterUnitDimensionName);
                            }

                            //add method options
                            if (prop.Methods.Count() > 0)
                            {
                                // This test reads prop.GroupName, not the name of the group being
                                // looped over. Only properties whose GroupName is exactly "Index"
                                // or "Distillation" get their method options copied. Other
                                // properties leave MethodList untouched even when they have
                                // methods.
                                if (string.Equals("Index", prop.GroupName) || string.Equals(prop.GroupName, "Distillation"))
                                {
                                    newprop.MethodList.AddRange(prop.Methods);
                                }
                            }
                            // Example: two passing properties in "GC Properties" produce one
                            // entry. The first property creates the list and the second is
                            // appended to it, so their order matches group.Properties.
                            if (lstGroup.ContainsKey(group.Name))
                            {
                                lstGroup[group.Name].Add(newprop);
                            }
                            else
                            {
                                List<VALVARIAIndepProp> lst = new List<VALVARIAIndepProp>();
                                lst.Add(newprop);
                                lstGroup.Add(group.Name, lst);
                            }
                        }
                    }
                }
            }

            // Returns the groups that took at least one property; this is empty when no group or
            // property passed.
            return lstGroup;
        }

        /// <summary>
        /// Updates the log files.
        /// </summary>
        /// <param name="pIMSCaseFile"></param>
        /// <param name="logFile"></param>
        /// <param name="updatefile"></param>
        /// <returns></returns>
        public string UpdateLogFile(string pIMSCaseFile, string logFile, string updatefile)
        {
            // Passes all three arguments straight to the tracer and returns its string unchanged.
            // Unlike the other methods here, this call is not itself recorded with AddInformation.
            return VALVARIAServiceTracer.UpdateLogFile(pIMSCaseFile, logFile, updatefile);
        }

        /// <summary>
        /// 根据属性名称返回属性数据
        /// </summary>
        /// <param name="propname"></param>
        /// <returns></returns>
        public string GetPropertyDataByPropertyName(string propname)
        {
            // The single argument is traced with a null label.
            VALVARIAServiceTracer.AddInformation("GetPropertyDataByPropertyName", new List<Type> { typeof(string) }, new ArrayList { propname }, new List<string> { null });


            IValvariaDocument doc = Container.Resolve<IValvariaDocument>();
            VALVARIACommandGeneralResult cmdresult = new VALVARIACommandGeneralResult();
            // The document looks up a view model by this type name and leaves the answer in
            // cmdresult.Result. Only an answer that is an IValvariaViewModel leads on to the
            // property manager.
            cmdresult.Parameter = "VALVARIALibraryViewModel";
            doc.RunCommand("RetrieveViewModelByType", cmdresult);
            if(cmdresult.Result is IValvariaViewModel)//library vm
            {
                // The property manager is found as a child of the library view model by its type
                // name. Without it, the method falls through to the empty string.
                IValvariaViewModel propertymanagervm = (cmdresult.Result as IValvariaViewModel).GetChildByType("VALVARIAPropertyManagerViewModel");
                if(propertymanagervm != null)
                {
                    VALVARIACommandGeneralResult cmdresult1 = new VALVARIACommandGeneralResult();
                    cmdresult1.Parameter = propname;
                    // "GetPropertyData" receives the property name in Parameter. A non-null Result
                    // is returned through ToString, so the text is whatever that object's ToString
                    // gives.
                    propertymanagervm.RunCommand("GetPropertyData", cmdresult1);
                    if(cmdresult1.Result != null)
                    {
                        return cmdresult1.Result.ToString();
                    }
                }
            }

            // Reached when the library view model, the property manager or a result is missing.
            return string.Empty;
        }

        /// <summary>
        /// 根据属性名称返回Utilities.VALVARIAPropertyData对象，ToString用于显示，Value[0]为初始温度,Value[1]为结束温度,Value[2]为目标温度
        /// </summary>
        /// <param name="propname"></param>
        /// <returns></returns>
        public VALVARIAPropertyData GetPropertyDataInstanceByPropertyName(string propname)
        {
            // Follows the same lookup path as GetPropertyDataByPropertyName but runs
            // "GetPropertyDataInstance" and returns an object instead of text.
            VALVARIAServiceTracer.AddInformation("GetPropertyDataInstanceByPropertyName", new List<Type> { typeof(string) }, new ArrayList { propname }, new List<string> { null });


            IValvariaDocument doc = Container.Resolve<IValvariaDocument>();
            VALVARIACommandGeneralResult cmdresult = new VALVARIACommandGeneralResult();
            cmdresult.Parameter = "VALVARIALibraryViewModel";
            doc.RunCommand("RetrieveViewModelByType", cmdresult);
            if (cmdresult.Result is IValvariaViewModel)//library vm
            {
                IValvariaViewModel propertymanagervm = (cmdresult.Result as IValvariaViewModel).GetChildByType("VALVARIAPropertyManagerViewModel");
                if (propertymanagervm != null)
                {
                    VALVARIACommandGeneralResult cmdresult1 = new VALVARIACommandGeneralResult();
                    cmdresult1.Parameter = propname;
                    propertymanagervm.RunCommand("GetPropertyDataInstance", cmdresult1);
                    if (cmdresult1.Result != null)
                    {
                        // Because the result is cast with as, a non-null result of another type is
                        // also returned as null.
                        return cmdresult1.Result as VALVARIAPropertyData;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 获取虚拟组分表
        /// </summary>
        /// <param name="casevmid"></param>
        /// <param name="assayvmid"></param>
        public TableModel GetAssayPureComponentTable(Guid casevmid, Guid assayvmid)
        {
            // The table getters return null at once when no view model has this case id.
            IValvariaViewModel casevm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);
            if(casevm == null)
            {
                return null;
            }
            IValvariaCase afamcase = casevm.GetDataObject() as IValvariaCase;
            // The assay id and the JSON description are computed for the trace before the assay is
            // looked up. Both therefore run even when assayvmid matches no child of the case.
            VALVARIAServiceTracer.AddInformation("GetAssayPureComponentTable", new List<Type> { typeof(Guid), typeof(Guid) }, new ArrayList { afamcase.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid) }, new List<string> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid) });


            IValvariaViewModel vm = casevm.GetChildByUUID(assayvmid);
            if(vm != null)
            {
                // Only the first child of type "VALVARIAInputViewModel" under the assay is used.
                IValvariaViewModel vminput = vm.Children.FirstOrDefault(n => string.Equals(n.Type, "VALVARIAInputViewModel"));
                if(vminput != null)
                {
                    // The path is case, then assay, then its input view model, then the pure
                    // component child found by type.
                    IValvariaViewModel vmpurecomp = vminput.GetChildByType("VALVARIAPureComponentViewModel");
                    if(vmpurecomp != null)
                    {
                        VALVARIACommandGeneralResult cmdresult = new VALVARIACommandGeneralResult();
                        // "ExportTableModel" is run with no Parameter set. Only a TableModel
                        // result is returned; any other result ends in null.
                        vmpurecomp.RunCommand("ExportTableModel", cmdresult);
                        if (cmdresult.Result is TableModel)
                        {
                            return cmdresult.Result as TableModel;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 获取Characterized虚拟组分表
        /// </summary>
        /// <param name="casevmid"></param>
        /// <param name="assayvmid"></param>
        public TableModel GetAssayCharacterizedPureComponentTable(Guid casevmid, Guid assayvmid)
        {
            // Same null-on-missing-case rule as the uncharacterized table getters.
            IValvariaViewModel casevm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);
            if (casevm == null)
            {
                return null;
            }
            IValvariaCase afamcase = casevm.GetDataObject() as IValvariaCase;
            VALVARIAServiceTracer.AddInformation("GetAssayCharacterizedPureComponentTable", new List<Type> { typeof(Guid), typeof(Guid) }, new ArrayList { afamcase.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid) }, new List<string> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid) });


            IValvariaViewModel vm = casevm.GetChildByUUID(assayvmid);
            if (vm != null)
            {
                // Characterized tables come from the first child typed
                // "ValvariaCharacterizationViewModel". The comparison is exact, including letter
                // case, so this spelling must match the child's Type.
                IValvariaViewModel vmcha = vm.Children.FirstOrDefault(n => string.Equals(n.Type, "ValvariaCharacterizationViewModel"));
                if(vmcha != null)
                {
                    // The GC data view model under characterization provides the characterized
                    // pure component table.
                    IValvariaViewModel vmpurecomp = vmcha.GetChildByType("VALVARIACharacterizationGCDataViewModel");
                    if (vmpurecomp != null)
                    {
                        VALVARIACommandGeneralResult cmdresult = new VALVARIACommandGeneralResult();
                        vmpurecomp.RunCommand("ExportTableModel", cmdresult);
                        if (cmdresult.Result is TableModel)
                        {
                            return cmdresult.Result as TableModel;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 获取馏程表
        /// </summary>
        /// <param name="casevmid"></param>
        /// <param name="assayvmid"></param>
        public TableModel GetAssayDistillationTable(Guid casevmid, Guid assayvmid)
        {
            IValvariaViewModel casevm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);
            if (casevm == null)
            {
                return null;
            }
            IValvariaCase afamcase = casevm.GetDataObject() as IValvariaCase;
            // Here the assay is looked up before tracing, while the other getters trace first. The
            // trace arguments come from the two helper calls, not from vm, so this order does not
            // change what is traced.
            IValvariaViewModel vm = casevm.GetChildByUUID(assayvmid);

            VALVARIAServiceTracer.AddInformation("GetAssayDistillationTable", new List<Type> { typeof(Guid), typeof(Guid) }, new ArrayList { afamcase.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid) }, new List<string> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid) });

            if (vm != null)
            {
                IValvariaViewModel vminput = vm.Children.FirstOrDefault(n => string.Equals(n.Type, "VALVARIAInputViewModel"));
                if (vminput != null)
                {
                    // The distillation table comes from the input view model's
                    // "VALVARIADistillationViewModel" child.
                    IValvariaViewModel vmdistillation = vminput.GetChildByType("VALVARIADistillationViewModel");
                    if (vmdistillation != null)
                    {
                        VALVARIACommandGeneralResult cmdresult = new VALVARIACommandGeneralResult();
                        vmdistillation.RunCommand("ExportTableModel", cmdresult);
                        // As in the other getters, only a TableModel result is returned.
                        if (cmdresult.Result is TableModel)
                        {
                            return cmdresult.Result as TableModel;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 获取Characterized馏程表
        /// </summary>
        /// <param name="casevmid"></param>
        /// <param name="assayvmid"></param>
        public TableModel GetAssayCharacterizedDistillationTable(Guid casevmid, Guid assayvmid)
        {
            IValvariaViewModel casevm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);
            if (casevm == null)
            {
                return null;
            }
            IValvariaCase afamcase = casevm.GetDataObject() as IValvariaCase;
            VALVARIAServiceTracer.AddInformation("GetAssayCharacterizedDistillationTable", new List<Type> { typeof(Guid), typeof(Guid) }, new ArrayList { afamcase.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid) }, new List<string> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid) });


            IValvariaViewModel vm = casevm.GetChildByUUID(assayvmid);
            if (vm != null)
            {
                IValvariaViewModel vmcha = vm.Children.FirstOrDefault(n => string.Equals(n.Type, "ValvariaCharacterizationViewModel"));
                if(vmcha != null)
                {
                    // The characterized distillation table comes from the characterization child,
                    // not from the input child.
                    IValvariaViewModel vmdistillation = vmcha.GetChildByType("VALVARIACharacterizationDistillationViewModel");
                    if (vmdistillation != null)
                    {
                        VALVARIACommandGeneralResult cmdresult = new VALVARIACommandGeneralResult();
                        vmdistillation.RunCommand("ExportTableModel", cmdresult);
                        if (cmdresult.Result is TableModel)
                        {
                            return cmdresult.Result as TableModel;
                        }
                    }
                }

            }

            return null;
        }

        /// <summary>
        /// 获取Characterized Validation表
        /// </summary>
        /// <param name="casevmid"></param>
        /// <param name="assayvmid"></param>
        public TableModel GetAssayCharacterizedValidationTable(Guid casevmid, Guid assayvmid)
        {
            IValvariaViewModel casevm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);
            if (casevm == null)
            {
                return null;
            }
            IValvariaCase afamcase = casevm.GetDataObject() as IValvariaCase;
            VALVARIAServiceTracer.AddInformation("GetAssayCharacterizedValidationTable", new List<Type> { typeof(Guid), typeof(Guid) }, new ArrayList { afamcase.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid) }, new List<string> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid) });


            IValvariaViewModel vm = casevm.GetChildByUUID(assayvmid);
            if (vm != null)
            {
                IValvariaViewModel vmcha = vm.Children.FirstOrDefault(n => string.Equals(n.Type, "ValvariaCharacterizationViewModel"));
                if (vmcha != null)
                {
                    // The validation table exists only on the characterization branch.
                    IValvariaViewModel vmvalidation = vmcha.GetChildByType("VALVARIACharacterizationValidationViewModel");
                    if (vmvalidation != null)
                    {
                        VALVARIACommandGeneralResult cmdresult = new VALVARIACommandGeneralResult();
                        vmvalidation.RunCommand("ExportTableModel", cmdresult);
                        // A missing child at any level or a non-TableModel result gives null.
                        if (cmdresult.Result is TableModel)
                        {
                            return cmdresult.Result as TableModel;
                        }
                    }
                }

            }

            return null;
        }

        /// <summary>
        /// 运行计算
        /// </summary>
        /// <param name="casevmid"></param>
        /// <param name="assayvmidlist"></param>
        /// <param name="isMatchCut"></param>
        public void CharacterizeAssay(Guid casevmid, List<Guid> assayvmidlist, bool isMatchCut)
        {
            // Returns without tracing or running anything when the case view model is not found.
            IValvariaViewModel casevm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);
            if (casevm == null)
            {
                return;
            }
            IValvariaCase afamcase = casevm.GetDataObject() as IValvariaCase;
            // The list overloads of GetAssayIDByAssayVMID and GetJsonDescriptionByAssayVMID record
            // every requested assay. The third argument, isMatchCut, gets a null label.
            VALVARIAServiceTracer.AddInformation("CharacterizeAssay", new List<Type> { typeof(Guid), typeof(List<Guid>), typeof(bool) }, new ArrayList { afamcase.uuid, GetAssayIDByAssayVMID(casevmid, assayvmidlist), isMatchCut}, new List<string> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmidlist), null });


            // Characterization runs through the case's "VALVARIAAssaysViewModel". Without that
            // child, the call returns after tracing and does nothing else.
            IValvariaViewModel vm = casevm.Children.FirstOrDefault(n => string.Equals(n.Type, "VALVARIAAssaysViewModel"));
            if(vm == null)
            {
                return;
            }
            // Ids that are not children of the case are dropped, and the remaining ones keep their
            // order. Example: [a, x, b], where x is unknown, becomes [a, b]. A repeated id is
            // added once for each time it appears.
            List<IValvariaViewModel> list = new List<IValvariaViewModel>();
            foreach(Guid vmid in assayvmidlist)
            {
                IValvariaViewModel vmclicked = casevm.GetChildByUUID(vmid);
                if(vmclicked != null)
                {
                    list.Add(vmclicked);
                }
            }
            // The characterize commands below are passed null, so this selection is the only assay
            // list the assays view model is given.
            vm.RunCommand("SelectAssay", list);
            // isMatchCut chooses between "CharacterMatchCut" and "CharacterMatchWholeCrude". In
            // each branch the same name is first set as the characterize method and then run as a
            // command.
            if(isMatchCut)
            {
                vm.RunCommand("SetAssayCharacterizeMethod", "CharacterMatchCut");
                vm.RunCommand("CharacterMatchCut", null);

            }
            else
            {
                vm.RunCommand("SetAssayCharacterizeMethod", "CharacterMatchWholeCrude");
                vm.RunCommand("CharacterMatchWholeCrude", null);
            }


            // After the run, each selected assay is stamped with the "User" option as
            // CharacterizedBy. The stamp is skipped when options cannot be resolved or the user
            // value is null or empty, which leaves the previous value in place.
            IValvariaOptions options = Container.Resolve<IValvariaOptions>();
            if(options != null)
            {
                object objUserName = options.GetDataObject("User");
                string username = objUserName == null ? string.Empty : objUserName.ToString();
                foreach(IValvariaViewModel vmp in list)
                {
                    // vmp comes from the filtered list, so this covers every assay that was
                    // selected for characterization.
                    IValvariaAssay assay = vmp.GetDataObject() as IValvariaAssay;
                    if(!string.IsNullOrEmpty(username))
                    {
                        assay.Description.CharacterizedBy = username;
                    }
                }
            }

            // The selection is cleared only after stamping, which still needed the list's
            // contents. SelectAssay is then sent again with the now-empty list.
            list.Clear();
            vm.RunCommand("SelectAssay", list);
        }

        /// <summary>
        /// Savecase用于interface外部调用
        /// </summary>
        /// <param name="casevmid"></param>
        /// <param name="filepath"></param>
        public bool SaveCase(Guid casevmid, string filepath)
        {
            // Returns false when the view model is missing, its data is not a case, or the case
            // manager cannot be resolved.
            IValvariaViewModel casevm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);
            if (casevm == null)
            {
                return false;
            }
            IValvariaCase afamcase = casevm.GetDataObject() as IValvariaCase;
            if (afamcase == null)
            {
                return false;
            }
            // Tracing happens only after the case has been validated, so failed lookups leave no
            // trace entry.
            VALVARIAServiceTracer.AddInformation("SaveCase", new List<Type> { typeof(Guid), typeof(string) }, new ArrayList { afamcase.uuid, filepath}, new List<string> { "casevmid", null });


            IValvariaCaseManager casemgr = Container.Resolve<IValvariaCaseManager>();
            if (casemgr == null)
            {
                return false;
            }

            // The result of SaveAsWithoutOpen is returned unchanged as this method's result.
            return casemgr.SaveAsWithoutOpen(afamcase, filepath);
        }
    }
}
