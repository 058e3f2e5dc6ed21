/*
 * Exposes service entry points that find a case view model by id in the document resolved from the
 * Container, then locate child assay or library view models and either read data from them or act
 * on them. Most operations run a named command on a view model and read its outcome from the
 * Result of a VALVARIACommandGeneralResult passed in, checking the type before returning it.
 * Library operations turn the UI text of a library into a library name through
 * VALVARIALibraryConfiguration, then get the engine library object from a library manager resolved
 * from the Container. Most methods record the call with VALVARIAServiceTracer, passing parameter
 * types, values with view model ids replaced by case and assay data ids, and per-argument
 * descriptions. When a view model, manager or library is not found, the method returns early with
 * null, false, Guid.Empty, String.Empty or nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;
using Unity;

namespace BelneLia.TorroRex.ServiceHostWrapper {
    public partial class VALVARIAService {
        /// <summary>
        /// Writes each listed assay into the named engine library and then flags the library view
        /// models as dirty. Assay ids that are not children of the case view model are skipped.
        /// </summary>
        public void InsertAssayToLibrary(Guid casevmid, String libraryname, List<Guid> assayvmids) {
            IValvariaDocument document = this.Container.Resolve<IValvariaDocument>();
            IValvariaViewModel caseVM = document.GetViewModelByUUID(casevmid);
            if (null == caseVM)
                return;
            // If the case view model's data object is not a case, the method returns before any
            // tracing or library change.
            IValvariaCase @case = caseVM.GetDataObject() as IValvariaCase;
            if (null == @case)
                return;
            // The trace records the case data uuid rather than the view model id, and ids and JSON
            // descriptions derived from the assay view model ids. The library name's description
            // slot is null.
            VALVARIAServiceTracer.AddInformation("InsertAssayToLibrary",
                                             new List<Type> {typeof(Guid), typeof(String), typeof(List<Guid>)}, new ArrayList {@case.uuid, libraryname, this.GetAssayIDByAssayVMID(casevmid, assayvmids)},
                                             new List<String> {"casevmid", null, this.GetJsonDescriptionByAssayVMID(casevmid, assayvmids)});
            List<Guid> tobeinserted = new List<Guid>();
            foreach (Guid assayvmid in assayvmids) {
                IValvariaViewModel assayVM = caseVM.GetChildByUUID(assayvmid);
                if (null != assayVM) {
                    IValvariaAssay assay = assayVM.GetDataObject() as IValvariaAssay;
                    tobeinserted.Add(assay.uuid);
                }
            }

            // The same UI-text-to-name translation is used in IsSameNameExistInLibrary and
            // GetAssayFromLibrary. This lets the later lookup of the summary item by Name line up
            // with the engine library chosen here.
            String libname = VALVARIALibraryConfiguration.GetLibraryNameByUIText(libraryname);

            IValvariaAssayLibraryManager afamassaylibmanager = this.Container.Resolve<IValvariaAssayLibraryManager>();
            if (null == afamassaylibmanager)
                return;
            // Tracing has already happened at this point. A missing manager or library returns
            // without changing anything.
            IValvariaAssayLibrary afamassaylib = VALVARIALibraryConfiguration.GetEngineLibraryObjectByLibraryName(afamassaylibmanager, libname);
            if (null == afamassaylib)
                return;
            foreach (Guid assayvmid in assayvmids) {
                IValvariaViewModel assayVM = caseVM.GetChildByUUID(assayvmid);
                if (null != assayVM) {
                    IValvariaAssay assay = assayVM.GetDataObject() as IValvariaAssay;
                    // Only assays whose description status is Normal are written. Others are
                    // skipped and cause no dirty marking.
                    if (assay.Description.Status == ValvariaAssayStatus.Normal) {
                        // The name decides between update and add. For example, with library names
                        // {"A", "B"}, an assay named "B" goes to UpdateAssayInLibrary("B", assay),
                        // while one named "C" goes to AddToLibrary. List.Contains uses default
                        // string equality, which is exact and case-sensitive.
                        if (afamassaylib.AssayNames.ToList().Contains(assay.Name)) {
                            afamassaylib.UpdateAssayInLibrary(assay.Name, assay);
                        }
                        else {
                            afamassaylib.AddToLibrary(assay);
                        }

                        // The library view model is obtained by having the document run
                        // RetrieveViewModelByType with the type name as Parameter, and the found
                        // view model comes back in Result. This retrieval repeats for every assay
                        // written in the loop.
                        VALVARIACommandGeneralResult cmdretrieveresult = new VALVARIACommandGeneralResult();
                        cmdretrieveresult.Parameter = "VALVARIALibraryViewModel";
                        document.RunCommand("RetrieveViewModelByType", cmdretrieveresult);
                        if (cmdretrieveresult.Result is IValvariaViewModel) {
                            IValvariaViewModel libraryvm = cmdretrieveresult.Result as IValvariaViewModel;
                            // Both the library view model and its summary item whose Name equals
                            // libname are marked dirty. If the summary child or the matching item
                            // is absent, only the library view model is flagged.
                            libraryvm.IsDirty = true;
                            IValvariaViewModel libsummaryvm = libraryvm.GetChildByType("VALVARIAAssayLibrarySummaryViewModel");
                            if (null != libsummaryvm) {
                                IValvariaViewModel libsumitemvm = libsummaryvm.Children.FirstOrDefault(v => String.Equals(v.Name, libname));
                                if (null != libsumitemvm) {
                                    libsumitemvm.IsDirty = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the manager, the library, the case view model, the assay view
        /// model and the assay data object all exist and the library already holds an assay with
        /// the same Name. Because the library is resolved first, a missing library returns false
        /// before anything is traced.
        /// </summary>
        public Boolean IsSameNameExistInLibrary(Guid casevmid, String libraryname, Guid assayvmid) {
            String libname = VALVARIALibraryConfiguration.GetLibraryNameByUIText(libraryname);

            IValvariaAssayLibraryManager afamassaylibmanager = this.Container.Resolve<IValvariaAssayLibraryManager>();
            if (null == afamassaylibmanager)
                return false;
            IValvariaAssayLibrary afamassaylib = VALVARIALibraryConfiguration.GetEngineLibraryObjectByLibraryName(afamassaylibmanager, libname);
            if (null == afamassaylib)
                return false;

            IValvariaDocument document = this.Container.Resolve<IValvariaDocument>();
            IValvariaViewModel caseVM = document.GetViewModelByUUID(casevmid);
            if (null == caseVM)
                return false;
            IValvariaCase @case = caseVM.GetDataObject() as IValvariaCase;
            // Uses the single-id overloads of the id and description helpers, unlike the list
            // overloads in InsertAssayToLibrary.
            VALVARIAServiceTracer.AddInformation("IsSameNameExistInLibrary",
                                             new List<Type> {typeof(Guid), typeof(String), typeof(Guid)}, new ArrayList {@case.uuid, libraryname, this.GetAssayIDByAssayVMID(casevmid, assayvmid)},
                                             new List<String> {"casevmid", null, this.GetJsonDescriptionByAssayVMID(casevmid, assayvmid)});
            IValvariaViewModel assayVM = caseVM.GetChildByUUID(assayvmid);
            if (null != assayVM) {
                IValvariaAssay assay = assayVM.GetDataObject() as IValvariaAssay;
                if (null != assay) {
                    // Exact, case-sensitive name match against the library's current assay names.
                    return afamassaylib.AssayNames.ToList().Contains(assay.Name);
                }
            }

            return false;
        }

        /// <summary>
        /// Takes the first direct child of the case view model whose Type is
        /// "VALVARIAAssaysViewModel" and has it export its table. Returns null when no such child
        /// exists.
        /// </summary>
        public TableModel GetAssaysSummaryTableModel(Guid casevmid) {
            IValvariaDocument document = this.Container.Resolve<IValvariaDocument>();
            IValvariaViewModel caseVM = document.GetViewModelByUUID(casevmid);
            if (null == caseVM)
                return null;
            IValvariaCase @case = caseVM.GetDataObject() as IValvariaCase;
            VALVARIAServiceTracer.AddInformation("GetAssaysSummaryTableModel",
                                             new List<Type> {typeof(Guid)}, new ArrayList {@case.uuid}, new List<String> {"casevmid"});
            IValvariaViewModel assaysSummaryVM = caseVM.Children.FirstOrDefault(vm => String.Equals(vm.Type, "VALVARIAAssaysViewModel"));
            if (null == assaysSummaryVM)
                return null;

            VALVARIACommandGeneralResult cmdreturn = new VALVARIACommandGeneralResult();
            // ExportTableModel fills Result, and the as cast yields null if Result is not a
            // TableModel.
            assaysSummaryVM.RunCommand("ExportTableModel", cmdreturn);
            return cmdreturn.Result as TableModel;
        }

        /// <summary>
        /// Runs the Copy command on the assay view model and returns the Guid it reports.
        /// Guid.Empty covers a missing case, a missing assay, and a result that is not a Guid.
        /// </summary>
        public Guid CopyAssay(Guid casevmid, Guid sourceassayvmid) {
            IValvariaDocument document = this.Container.Resolve<IValvariaDocument>();
            IValvariaViewModel caseVM = document.GetViewModelByUUID(casevmid);
            if (null == caseVM)
                return Guid.Empty;
            IValvariaCase @case = caseVM.GetDataObject() as IValvariaCase;
            VALVARIAServiceTracer.AddInformation("CopyAssay",
                                             new List<Type> {typeof(Guid), typeof(Guid)}, new ArrayList {@case.uuid, this.GetAssayIDByAssayVMID(casevmid, sourceassayvmid)},
                                             new List<String> {"casevmid", this.GetJsonDescriptionByAssayVMID(casevmid, sourceassayvmid)});
            IValvariaViewModel assayVM = caseVM.GetChildByUUID(sourceassayvmid);
            if (null != assayVM) {
                VALVARIACommandGeneralResult cmdresult = new VALVARIACommandGeneralResult();
                assayVM.RunCommand("Copy", cmdresult);
                // as Guid? unboxes a boxed Guid and yields null for null or any other type, so
                // HasValue is false in those cases.
                Guid? result = cmdresult.Result as Guid?;
                if (result.HasValue)
                    return result.Value;
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Runs the Delete command on the assay view model. The result object is not read
        /// afterwards, so the caller gets no report of success.
        /// </summary>
        public void DeleteAssay(Guid casevmid, Guid sourceassayvmid) {
            IValvariaDocument document = this.Container.Resolve<IValvariaDocument>();
            IValvariaViewModel caseVM = document.GetViewModelByUUID(casevmid);
            if (null == caseVM)
                return;
            IValvariaCase @case = caseVM.GetDataObject() as IValvariaCase;
            VALVARIAServiceTracer.AddInformation("DeleteAssay",
                                             new List<Type> {typeof(Guid), typeof(Guid)}, new ArrayList {@case.uuid, this.GetAssayIDByAssayVMID(casevmid, sourceassayvmid)},
                                             new List<String> {"casevmid", this.GetJsonDescriptionByAssayVMID(casevmid, sourceassayvmid)});
            // An assay id that is not a child of the case leaves everything unchanged.
            IValvariaViewModel assayVM = caseVM.GetChildByUUID(sourceassayvmid);
            if (null != assayVM) {
                VALVARIACommandGeneralResult cmdresult = new VALVARIACommandGeneralResult();
                assayVM.RunCommand("Delete", cmdresult);
            }
        }

        /// <summary>
        /// Unlike the other commands, Rename receives the new name directly as its argument instead
        /// of a result object.
        /// </summary>
        public void RenameAssay(Guid casevmid, Guid sourceassayvmid, String newname) {
            IValvariaDocument document = this.Container.Resolve<IValvariaDocument>();
            IValvariaViewModel caseVM = document.GetViewModelByUUID(casevmid);
            if (null == caseVM)
                return;
            IValvariaCase @case = caseVM.GetDataObject() as IValvariaCase;
            VALVARIAServiceTracer.AddInformation("RenameAssay", new List<Type> {typeof(Guid), typeof(Guid), typeof(String)},
                                             new ArrayList {@case.uuid, this.GetAssayIDByAssayVMID(casevmid, sourceassayvmid), newname},
                                             new List<String> {"casevmid", this.GetJsonDescriptionByAssayVMID(casevmid, sourceassayvmid), null});
            IValvariaViewModel assayVM = caseVM.GetChildByUUID(sourceassayvmid);
            if (null != assayVM) {
                assayVM.RunCommand("Rename", newname);
            }
        }

        /// <summary>
        /// Returns the AssaySummary exported by the assay view model's ExportAssaySummary command.
        /// It returns null when the case or assay is missing or the result has another type.
        /// </summary>
        public AssaySummary GetAssaySummary(Guid casevmid, Guid sourceassayvmid) {
            IValvariaDocument document = this.Container.Resolve<IValvariaDocument>();
            IValvariaViewModel caseVM = document.GetViewModelByUUID(casevmid);
            if (null == caseVM)
                return null;
            IValvariaCase @case = caseVM.GetDataObject() as IValvariaCase;
            VALVARIAServiceTracer.AddInformation("GetAssaySummary",
                                             new List<Type> {typeof(Guid), typeof(Guid)}, new ArrayList {@case.uuid, this.GetAssayIDByAssayVMID(casevmid, sourceassayvmid)},
                                             new List<String> {"casevmid", this.GetJsonDescriptionByAssayVMID(casevmid, sourceassayvmid)});
            IValvariaViewModel assayVM = caseVM.GetChildByUUID(sourceassayvmid);
            if (null != assayVM) {
                VALVARIACommandGeneralResult cmdresult = new VALVARIACommandGeneralResult();
                assayVM.RunCommand("ExportAssaySummary", cmdresult);
                if (cmdresult.Result is AssaySummary)
                    return cmdresult.Result as AssaySummary;
            }

            return null;
        }

        /// <summary>
        /// Traces first, before any lookup, with only the raw library UI text. It reads the table
        /// from the library summary item view model whose Name equals the translated library name.
        /// The engine library manager is not consulted here.
        /// </summary>
        public TableModel GetAssayFromLibrary(String libraryname) {
            VALVARIAServiceTracer.AddInformation("GetAssayFromLibrary", new List<Type> {typeof(String)}, new ArrayList {libraryname}, new List<String> {null});
            IValvariaDocument document = this.Container.Resolve<IValvariaDocument>();
            String libname = VALVARIALibraryConfiguration.GetLibraryNameByUIText(libraryname);
            VALVARIACommandGeneralResult cmdgetlibraryVM = new VALVARIACommandGeneralResult();
            cmdgetlibraryVM.Parameter = "VALVARIALibraryViewModel";
            document.RunCommand("RetrieveViewModelByType", cmdgetlibraryVM);
            // Any Result that is not a view model, including null, falls through to the final
            // null.
            if (cmdgetlibraryVM.Result is IValvariaViewModel) {
                IValvariaViewModel libsummaryvm = (cmdgetlibraryVM.Result as IValvariaViewModel).GetChildByType("VALVARIAAssayLibrarySummaryViewModel");
                if (null != libsummaryvm) {
                    IValvariaViewModel libsumitemvm = libsummaryvm.Children.FirstOrDefault(v => String.Equals(v.Name, libname));
                    if (null != libsumitemvm) {
                        VALVARIACommandGeneralResult cmdresult = new VALVARIACommandGeneralResult();
                        libsumitemvm.RunCommand("ExportTableModel", cmdresult);
                        if (cmdresult.Result is TableModel)
                            return cmdresult.Result as TableModel;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Exports the table of the "VALVARIAPropertyManagerViewModel" child of the library view
        /// model. No library name or case is involved, so the tracer gets empty type, value and
        /// description lists.
        /// </summary>
        public TableModel GetPropertyFromLibrary() {
            VALVARIAServiceTracer.AddInformation("GetPropertyFromLibrary", new List<Type> {}, new ArrayList {}, new List<String> {});
            IValvariaDocument document = this.Container.Resolve<IValvariaDocument>();
            VALVARIACommandGeneralResult cmdgetlibraryVM = new VALVARIACommandGeneralResult();
            cmdgetlibraryVM.Parameter = "VALVARIALibraryViewModel";
            document.RunCommand("RetrieveViewModelByType", cmdgetlibraryVM);
            if (cmdgetlibraryVM.Result is IValvariaViewModel) {
                IValvariaViewModel proliblistvm = (cmdgetlibraryVM.Result as IValvariaViewModel).GetChildByType("VALVARIAPropertyManagerViewModel");
                if (null != proliblistvm) {
                    VALVARIACommandGeneralResult cmdgetproplist = new VALVARIACommandGeneralResult();
                    proliblistvm.RunCommand("ExportTableModel", cmdgetproplist);
                    // Returns Result cast with as, so a result of another type becomes null.
                    return cmdgetproplist.Result as TableModel;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the Name of the unit that the case's CurrentUnits gives for the named dimension.
        /// String.Empty stands for a missing case view model, a non-case data object, null
        /// CurrentUnits, or a null or empty dimension name.
        /// </summary>
        public String GetCurrentUnit(Guid casevmid, String dimensionname) {
            IValvariaDocument document = this.Container.Resolve<IValvariaDocument>();
            IValvariaViewModel caseVM = document.GetViewModelByUUID(casevmid);
            if (null == caseVM)
                return String.Empty;
            IValvariaCase @case = caseVM.GetDataObject() as IValvariaCase;
            if (null == @case)
                return String.Empty;
            VALVARIAServiceTracer.AddInformation("GetCurrentUnit",
                                             new List<Type> {typeof(Guid), typeof(String)}, new ArrayList {@case.uuid, dimensionname},
                                             new List<String> {"casevmid", null});
            // A null or empty dimensionname returns String.Empty without calling
            // GetUnitValueForDimension.
            if (null != @case && null != @case.CurrentUnits && !String.IsNullOrEmpty(dimensionname)) {
                return @case.CurrentUnits.GetUnitValueForDimension(dimensionname).Name;
            }

            return String.Empty;
        }

        /// <summary>
        /// Finds the first direct child of the assay view model whose Type is
        /// "VALVARIAInputViewModel" and returns its exported table, or null if any step fails.
        /// </summary>
        public TableModel GetAssayInputTable(Guid casevmid, Guid assayvmid) {
            IValvariaDocument document = this.Container.Resolve<IValvariaDocument>();
            IValvariaViewModel caseVM = document.GetViewModelByUUID(casevmid);
            if (null == caseVM)
                return null;
            IValvariaCase @case = caseVM.GetDataObject() as IValvariaCase;
            VALVARIAServiceTracer.AddInformation("GetAssayInputTable",
                                             new List<Type> {typeof(Guid), typeof(Guid)}, new ArrayList {@case.uuid, this.GetAssayIDByAssayVMID(casevmid, assayvmid)},
                                             new List<String> {"casevmid", this.GetJsonDescriptionByAssayVMID(casevmid, assayvmid)});
            IValvariaViewModel assayVM = caseVM.GetChildByUUID(assayvmid);
            if (null != assayVM) {
                IValvariaViewModel assayinputvm = assayVM.Children.FirstOrDefault(vm => String.Equals(vm.Type, "VALVARIAInputViewModel"));
                if (null != assayinputvm) {
                    // BuildData runs before ExportTableModel on every call, so the export works
                    // from data built at call time.
                    assayinputvm.BuildData();
                    VALVARIACommandGeneralResult cmdresult = new VALVARIACommandGeneralResult();
                    assayinputvm.RunCommand("ExportTableModel", cmdresult);
                    if (cmdresult.Result is TableModel)
                        return cmdresult.Result as TableModel;
                }
            }

            return null;
        }

        /// <summary>
        /// Follows the same steps as GetAssayInputTable but uses the
        /// "ValvariaCharacterizationViewModel" child. Its Type string is cased differently from the
        /// other view model types, and String.Equals here is ordinal, so it must match exactly.
        /// </summary>
        public TableModel GetAssayCharacterizedInputTable(Guid casevmid, Guid assayvmid) {
            IValvariaDocument document = this.Container.Resolve<IValvariaDocument>();
            IValvariaViewModel caseVM = document.GetViewModelByUUID(casevmid);
            if (null == caseVM)
                return null;
            IValvariaCase @case = caseVM.GetDataObject() as IValvariaCase;
            VALVARIAServiceTracer.AddInformation("GetAssayCharacterizedInputTable",
                                             new List<Type> {typeof(Guid), typeof(Guid)}, new ArrayList {@case.uuid, this.GetAssayIDByAssayVMID(casevmid, assayvmid)},
                                             new List<String> {"casevmid", this.GetJsonDescriptionByAssayVMID(casevmid, assayvmid)});
            IValvariaViewModel assayVM = caseVM.GetChildByUUID(assayvmid);
            if (null != assayVM) {
                IValvariaViewModel assaycharinputvm = assayVM.Children.FirstOrDefault(vm => String.Equals(vm.Type, "ValvariaCharacterizationViewModel"));
                if (null != assaycharinputvm) {
                    assaycharinputvm.BuildData();
                    VALVARIACommandGeneralResult cmdresult = new VALVARIACommandGeneralResult();
                    assaycharinputvm.RunCommand("ExportTableModel", cmdresult);
                    if (cmdresult.Result is TableModel)
                        return cmdresult.Result as TableModel;
                }
            }

            return null;
        }

        /// <summary>
        /// These three getters differ only in the VALVARIAPropertyDisplaySource they pass to
        /// ListProperties: All, Input or Result. Each returns whatever ListProperties produces for
        /// the case view model id.
        /// </summary>
        public Dictionary<String, List<VALVARIAIndepProp>> GetAllProperty(Guid casevmid) {
            return this.ListProperties(casevmid, VALVARIAPropertyDisplaySource.All);
        }

        public Dictionary<String, List<VALVARIAIndepProp>> GetInputProperty(Guid casevmid) {
            return this.ListProperties(casevmid, VALVARIAPropertyDisplaySource.Input);
        }

        public Dictionary<String, List<VALVARIAIndepProp>> GetResultProperty(Guid casevmid) {
            return this.ListProperties(casevmid, VALVARIAPropertyDisplaySource.Result);
        }
    }
}
