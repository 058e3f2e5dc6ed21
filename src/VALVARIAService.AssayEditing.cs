/*
 * Forwards edits and queries on one assay of an open case to the view models that hold that
 * assay's data. Most methods follow the same path. They resolve the document from Container and
 * find the case view model by casevmid, returning early if there is none. Next they trace the
 * call, find the assay child by assayvmid, then pick a child by its Type string and run a named
 * command on it. Values come back only through a VALVARIACommandGeneralResult that the command
 * fills in. GetDimensionUnits is the exception: it reads the unit table and needs no case.
 */
namespace BelneLia.TorroRex.ServiceHostWrapper {
	using System;
	using System.Collections.Generic;
	using System.Collections;
	using System.Xml.XPath;
	using System.Linq;
	using Unity;
	using BelneLia.TorroRex.UI.Infrastructure;
	using BelneLia.TorroRex.Infrastructure;
	
	public partial class VALVARIAService {
		/// <summary>
		/// Returns the FlashAssay exported by the assay's characterization child. It returns null
		/// when the case, the assay, that child or a FlashAssay result is missing.
		/// </summary>
		public FlashAssay GetFlashAssayData(Guid casevmid, Guid assayvmid) {
			// The document is resolved on each call rather than kept in a field, so each call
			// looks up the case against whatever document the container returns at that time.
			IValvariaViewModel vm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);

			if (vm == null) {
				return null;
			}

			// If the view model's data object is not an IValvariaCase, ac is null and reading
			// ac.uuid on the next line throws; every method below shares this rule.
			IValvariaCase ac = vm.GetDataObject() as IValvariaCase;
			// The fourth list runs parallel to the value list, one description per traced
			// argument. The case id is labelled "casevmid" and the assay id gets its JSON
			// description; arguments with no description get null in the other methods.
			VALVARIAServiceTracer.AddInformation("GetFlashAssayData", new List<Type> { typeof(Guid), typeof(Guid) }, new ArrayList() { ac.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid) }, new List<String> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid) });

			IValvariaViewModel avm = vm.GetChildByUUID(assayvmid);
			if (avm != null) {
				// The child is matched by exact, case-sensitive string comparison on Type. If
				// several children share that Type, the first in Children wins.
				IValvariaViewModel flashvm = avm.Children.FirstOrDefault(vm1 => string.Equals(vm1.Type, "ValvariaCharacterizationViewModel"));
				if (flashvm != null) {
					VALVARIACommandGeneralResult result = new VALVARIACommandGeneralResult();
					flashvm.RunCommand("ExportFlashAssay", result);
					// If the command leaves Result null or stores some other type, control falls
					// through to the final null return.
					if (result.Result is FlashAssay) {
						return result.Result as FlashAssay;
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// Returns the text that the input child's UpdateAssayStatusBar command places in Result.
		/// Each failure path returns string.Empty rather than null, so callers can use the value
		/// without a null check.
		/// </summary>
		public string GetAssayStatusMessage(Guid casevmid, Guid assayvmid) {
			IValvariaViewModel vm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);

			if (vm == null) {
				return string.Empty;
			}

			IValvariaCase ac = vm.GetDataObject() as IValvariaCase;
			VALVARIAServiceTracer.AddInformation("GetAssayStatusMessage", new List<Type> { typeof(Guid), typeof(Guid) }, new ArrayList() { ac.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid) }, new List<String> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid) });

			IValvariaViewModel avm = vm.GetChildByUUID(assayvmid);
			if (avm != null) {
				IValvariaViewModel inputvm = avm.Children.FirstOrDefault(vm1 => string.Equals(vm1.Type, "VALVARIAInputViewModel"));
				if (inputvm != null) {
					VALVARIACommandGeneralResult result = new VALVARIACommandGeneralResult();
					inputvm.RunCommand("UpdateAssayStatusBar", result);
					// Any non-null Result is turned into text with ToString, so a non-string
					// result still produces a message.
					if (result.Result != null) {
						return result.Result.ToString();
					}
				}
			}
			return string.Empty;
		}
		
		/// <summary>
		/// Lists the unit names of one dimension in the order dimension.Values yields them. It
		/// returns an empty list, never null, when the unit table or the dimension cannot be found.
		/// </summary>
		public List<String> GetDimensionUnits(String dimensionname) {
			// With no case involved, only the dimension name is traced, and its single description
			// entry is null.
			VALVARIAServiceTracer.AddInformation("GetDimensionUnits", new List<Type> { typeof(String) }, new ArrayList() { dimensionname }, new List<String> { null });
			List<String> result = new List<String>();
			IValvariaUnitTable unittable = Container.Resolve<IValvariaUnitTable>();
			if (unittable == null) {
				return result;
			}
			
			IValvariaUnitDimension dimension = unittable.FindDimension(dimensionname);
			if (dimension == null) {
				return result;
			}

			foreach (IValvariaUnitValue unitvalue in dimension.Values) {
				result.Add(unitvalue.Name);
			}
			
			return result;
		}
		
		/// <summary>
		/// Switches the assay's input table to edit mode by running EnableEdit with no argument.
		/// The caller gets no result back, even if a lookup fails.
		/// </summary>
		public void SetInputTableEditable(Guid casevmid, Guid assayvmid) {
			IValvariaViewModel vm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);

			if (vm == null) {
				return;
			}

			IValvariaCase ac = vm.GetDataObject() as IValvariaCase;
			VALVARIAServiceTracer.AddInformation("SetInputTableEditable", new List<Type> { typeof(Guid), typeof(Guid) }, new ArrayList() { ac.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid) }, new List<String> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid) });

			IValvariaViewModel avm = vm.GetChildByUUID(assayvmid);
			if (avm != null) {
				IValvariaViewModel inputvm = avm.Children.FirstOrDefault(vm1 => string.Equals(vm1.Type, "VALVARIAInputViewModel"));
				if (inputvm != null) {
					inputvm.RunCommand("EnableEdit", null);
				}
			}
		}

		/// <summary>
		/// Has the same body as SetInputTableEditable but is not public. It traces under the public
		/// method's name, so the trace log cannot tell the two apart.
		/// </summary>
		void SetInputTableEditableForInner(Guid casevmid, Guid assayvmid) {
			IValvariaViewModel vm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);

			if (vm == null) {
				return;
			}

			IValvariaCase ac = vm.GetDataObject() as IValvariaCase;
			VALVARIAServiceTracer.AddInformation("SetInputTableEditable", new List<Type> { typeof(Guid), typeof(Guid) }, new ArrayList() { ac.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid) }, new List<String> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid) });

			IValvariaViewModel avm = vm.GetChildByUUID(assayvmid);
			if (avm != null) {
				IValvariaViewModel inputvm = avm.Children.FirstOrDefault(vm1 => string.Equals(vm1.Type, "VALVARIAInputViewModel"));
				if (inputvm != null) {
					inputvm.RunCommand("EnableEdit", null);
				}
			}
		}

		/// <summary>
		/// Writes one cell of the table held by the child whose Type equals vmtype. Row, column,
		/// value and tag are packed into a VALVARIATableEditData. The value stays a string; any
		/// conversion happens inside the ModifyValue handler.
		/// </summary>
		public void ChangeTableValue(Guid casevmid, Guid assayvmid, String vmtype, Int32 rowindex, Int32 colindex, String value, String tag) {
			IValvariaViewModel vm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);

			if (vm == null) {
				return;
			}

			IValvariaCase ac = vm.GetDataObject() as IValvariaCase;
			// The type list, the value list and the description list must each have seven entries
			// in the same order. A new argument has to be added to all three.
			VALVARIAServiceTracer.AddInformation("ChangeTableValue", new List<Type> { typeof(Guid), typeof(Guid), typeof(String), typeof(Int32), typeof(Int32), typeof(String), typeof(String) }, new ArrayList() { ac.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid), vmtype, rowindex, colindex, value, tag }, new List<String> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid), null, null, null, null, null });

			IValvariaViewModel avm = vm.GetChildByUUID(assayvmid);
			if (avm != null) {
				IValvariaViewModel rvm = avm.GetChildByType(vmtype);
				if (rvm != null) {
					VALVARIATableEditData editdata = new VALVARIATableEditData();
					editdata.RowIndex = rowindex;
					editdata.ColIndex = colindex;
					editdata.Value = value;
					editdata.Tag = tag;
					rvm.RunCommand("ModifyValue", editdata);
				}
			}
		}
		/// <summary>
		/// This overload takes edit data that is already built and reports the outcome as a JSON
		/// string. The result is false with the message "No AAM Case" only when the case view model
		/// is missing.
		/// </summary>
		public String ChangeTableValue(Guid casevmid, Guid assayvmid, String vmtype, VALVARIATableEditData editdata) {
			List<String> messages = new List<string>();
			IValvariaViewModel vm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);

			if (vm == null) {
				messages.Add("No AAM Case");
				return JsonResultStringCreator.ResultLastString(false, messages);
			}

			IValvariaCase ac = vm.GetDataObject() as IValvariaCase;
			// editdata is traced as a whole object with a null description, like the other complex
			// arguments in this file.
			VALVARIAServiceTracer.AddInformation("ChangeTableValue", new List<Type> { typeof(Guid), typeof(Guid), typeof(String), typeof(VALVARIATableEditData) }, new ArrayList() { ac.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid), vmtype, editdata }, new List<String> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid), null, null });

			IValvariaViewModel avm = vm.GetChildByUUID(assayvmid);
			if (avm != null) {
				IValvariaViewModel rvm = avm.GetChildByType(vmtype);
				if (rvm != null) {
					rvm.RunCommand("ModifyValue", editdata);
				}
			}
			// True is returned here even when the assay or vmtype child was not found and
			// ModifyValue never ran. messages is always empty on this path.
			return JsonResultStringCreator.ResultLastString(true, messages);
		}
		
		/// <summary>
		/// Adds a cut column through the AddCut command. The temperatures go in as the caller's raw
		/// strings, and ColIndex is left unset, unlike ModifyCut. LowerTemplerature is the
		/// property's own spelling.
		/// </summary>
		public void AddNewCut(Guid casevmid, Guid assayvmid, String vmtype, String cutname, String lowertemp, String uppertemp) {
			IValvariaViewModel vm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);

			if (vm == null) {
				return;
			}

			IValvariaCase ac = vm.GetDataObject() as IValvariaCase;
			VALVARIAServiceTracer.AddInformation("AddNewCut", new List<Type> { typeof(Guid), typeof(Guid), typeof(String), typeof(String), typeof(String), typeof(String) }, new ArrayList() { ac.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid), vmtype, cutname, lowertemp, uppertemp }, new List<String> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid), null, null, null, null });

			IValvariaViewModel avm = vm.GetChildByUUID(assayvmid);
			if (avm != null) {
				IValvariaViewModel rvm = avm.GetChildByType(vmtype);
				if (rvm != null) {
					VALVARIACutData editdata = new VALVARIACutData();
					editdata.CutName = cutname;
					editdata.LowerTemplerature = lowertemp;
					editdata.UpperTemperature = uppertemp;
					rvm.RunCommand("AddCut", editdata);
				}
			}
		}
		
		/// <summary>
		/// Deletes the cut column at colindex from the vmtype child. Each missing lookup is a
		/// silent return.
		/// </summary>
		public void RemoveCut(Guid casevmid, Guid assayvmid, String vmtype, Int32 colindex) {
			IValvariaViewModel vm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);

			if (vm == null) {
				return;
			}

			IValvariaCase ac = vm.GetDataObject() as IValvariaCase;
			VALVARIAServiceTracer.AddInformation("RemoveCut", new List<Type> { typeof(Guid), typeof(Guid), typeof(String), typeof(Int32) }, new ArrayList() { ac.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid), vmtype, colindex }, new List<String> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid), null, null });

			IValvariaViewModel avm = vm.GetChildByUUID(assayvmid);
			if (avm != null) {
				IValvariaViewModel rvm = avm.GetChildByType(vmtype);
				if (rvm != null) {
					// The column index itself is the command argument here, not a VALVARIACutData
					// or VALVARIATableEditData.
					rvm.RunCommand("RemoveCut", colindex);
				}
			}
		}

		/// <summary>
		/// This overload runs RemoveProperty with the row index itself as the command argument.
		/// </summary>
		public void RemoveProperty(Guid casevmid, Guid assayvmid, String vmtype, Int32 rowindex) {
			IValvariaViewModel vm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);

			if (vm == null) {
				return;
			}

			IValvariaCase ac = vm.GetDataObject() as IValvariaCase;
			VALVARIAServiceTracer.AddInformation("RemoveProperty", new List<Type> { typeof(Guid), typeof(Guid), typeof(String), typeof(Int32) }, new ArrayList() { ac.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid), vmtype, rowindex }, new List<String> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid), null, null });

			IValvariaViewModel avm = vm.GetChildByUUID(assayvmid);
			if (avm != null) {
				IValvariaViewModel rvm = avm.GetChildByType(vmtype);
				if (rvm != null) {
					rvm.RunCommand("RemoveProperty", rowindex);
				}
			}
		}
		/// <summary>
		/// Under the same command name, the view model receives the whole edit data instead of a
		/// bare row index. RemoveProperty therefore arrives with either an Int32 or a
		/// VALVARIATableEditData, depending on which overload was called.
		/// </summary>
		public void	RemoveProperty(Guid casevmid, Guid assayvmid, String vmtype, VALVARIATableEditData editdata) {
			IValvariaViewModel vm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);

			if (vm == null) {
				return;
			}

			IValvariaCase ac = vm.GetDataObject() as IValvariaCase;
			VALVARIAServiceTracer.AddInformation("RemoveProperty", new List<Type> { typeof(Guid), typeof(Guid), typeof(String), typeof(VALVARIATableEditData) }, new ArrayList() { ac.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid), vmtype, editdata }, new List<String> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid), null, null });

			IValvariaViewModel avm = vm.GetChildByUUID(assayvmid);
			if (avm != null) {
				IValvariaViewModel rvm = avm.GetChildByType(vmtype);
				if (rvm != null) {
					rvm.RunCommand("RemoveProperty", editdata);
				}
			}
		}
		
		/// <summary>
		/// Builds the same VALVARIACutData as AddNewCut but also sets ColIndex, which selects the
		/// existing cut to change. For example, colindex 2 with name "Naphtha" sends ModifyCut for
		/// column 2.
		/// </summary>
		public void	ModifyCut(Guid casevmid, Guid assayvmid, String vmtype, Int32 colindex, String cutname, String lowertemp, String uppertemp) {
			IValvariaViewModel vm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);

			if (vm == null) {
				return;
			}

			IValvariaCase ac = vm.GetDataObject() as IValvariaCase;
			VALVARIAServiceTracer.AddInformation("ModifyCut", new List<Type> { typeof(Guid), typeof(Guid), typeof(String), typeof(Int32), typeof(String), typeof(String), typeof(String) }, new ArrayList() { ac.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid), vmtype, colindex, cutname, lowertemp, uppertemp }, new List<String> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid), null, null, null, null, null });

			IValvariaViewModel avm = vm.GetChildByUUID(assayvmid);
			if (avm != null) {
				IValvariaViewModel rvm = avm.GetChildByType(vmtype);
				if (rvm != null) {
					VALVARIACutData editdata = new VALVARIACutData();
					editdata.CutName = cutname;
					editdata.LowerTemplerature = lowertemp;
					editdata.UpperTemperature = uppertemp;
					editdata.ColIndex = colindex;
					rvm.RunCommand("ModifyCut", editdata);
				}
			}
		}
		
		/// <summary>
		/// Runs the flash calculation on the flash child, then resets the characterization child.
		/// The reset comes after the flash, so it sees the state the flash left behind.
		/// </summary>
		public void	DoFlashAssay(Guid casevmid, Guid assayvmid) {
			IValvariaViewModel vm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);

			if (vm == null) {
				return;
			}

			IValvariaCase ac = vm.GetDataObject() as IValvariaCase;
			VALVARIAServiceTracer.AddInformation("DoFlashAssay", new List<Type> { typeof(Guid), typeof(Guid) }, new ArrayList() { ac.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid) }, new List<String> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid) });

			IValvariaViewModel avm = vm.GetChildByUUID(assayvmid);
			if (avm != null) {
				// The flash view model is matched as VALVARIAFlashAssayViewModel while the
				// characterization one uses ValvariaCharacterizationViewModel; the casing differs
				// and must match each Type exactly.
				IValvariaViewModel flashvm = avm.GetChildByType("VALVARIAFlashAssayViewModel");
				if (flashvm != null) {
					flashvm.RunCommand("DoFlashAssay", null);
				}
				// The characterization child is read after the flash and reset whether or not the
				// flash child was found; an assay without it has nothing to reset.
				IValvariaViewModel characterizationvm = avm.GetChildByType("ValvariaCharacterizationViewModel");
				if (characterizationvm != null) {
					characterizationvm.RunCommand("ResetFlashVM", null);
				}
			}
		}
		
		/// <summary>
		/// Follows the same path as DoFlashAssay, but the flash child's RestoreFlashData command
		/// runs in place of the calculation.
		/// </summary>
		public void	RestoreFlashData(Guid casevmid, Guid assayvmid){
			IValvariaViewModel vm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);

			if (vm == null) {
				return;
			}

			IValvariaCase ac = vm.GetDataObject() as IValvariaCase;
			VALVARIAServiceTracer.AddInformation("RestoreFlashData", new List<Type> { typeof(Guid), typeof(Guid) }, new ArrayList() { ac.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid) }, new List<String> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid) });

			IValvariaViewModel avm = vm.GetChildByUUID(assayvmid);
			if (avm != null) {
				IValvariaViewModel flashvm = avm.GetChildByType("VALVARIAFlashAssayViewModel");
				if (flashvm != null) {
					flashvm.RunCommand("RestoreFlashData", null);
				}
				// As in DoFlashAssay, the characterization view model, if any, is reset after the
				// restore.
				IValvariaViewModel characterizationvm = avm.GetChildByType("ValvariaCharacterizationViewModel");
				if (characterizationvm != null) {
					characterizationvm.RunCommand("ResetFlashVM", null);
				}
			}
		}

		/// <summary>
		/// Asks the flash child whether a flash can run. The answer is true only when the command
		/// stores a boxed true in Result. A missing case, assay or child, or any other Result,
		/// gives false.
		/// </summary>
		public bool	CanDoFlashAssay(Guid casevmid, Guid assayvmid){
			IValvariaViewModel vm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);
			if (vm == null) {
				return false;
			}
			IValvariaCase ac = vm.GetDataObject() as IValvariaCase;
			VALVARIAServiceTracer.AddInformation("CanDoFlashAssay", new List<Type> { typeof(Guid), typeof(Guid) }, new ArrayList() { ac.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid) }, new List<String> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid) });
			
			IValvariaViewModel avm = vm.GetChildByUUID(assayvmid);
			if (avm != null) {
				IValvariaViewModel flashvm = avm.GetChildByType("VALVARIAFlashAssayViewModel");
				if (flashvm != null) {
					VALVARIACommandGeneralResult result = new VALVARIACommandGeneralResult();
					flashvm.RunCommand("CanDoFlashAssay", result);
					if (result.Result != null) {
						// A Result that is not a bool, such as the string "true", becomes a null
						// bool? through as, so HasValue is false and the method returns false.
						bool? flag = result.Result as bool?;
						if (flag.HasValue) {
							return flag.Value;
						}
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Sends the summary edit to the assay view model itself, not to a child.
		/// VALVARIACommandGeneralResult carries the input here: Parameter holds the attribute names
		/// and Result holds the new summary.
		/// </summary>
		public void	ChangeAssaySummary(Guid casevmid, Guid assayvmid, List<String> attributenames, AssaySummary changedata) {
			IValvariaViewModel vm = Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);
			if (vm == null) {
				return;
			}
			IValvariaCase ac = vm.GetDataObject() as IValvariaCase;
			VALVARIAServiceTracer.AddInformation("ChangeAssaySummary", new List<Type> { typeof(Guid), typeof(Guid), typeof(List<String>), typeof(AssaySummary) }, new ArrayList() { ac.uuid, GetAssayIDByAssayVMID(casevmid, assayvmid), attributenames, changedata }, new List<String> { "casevmid", GetJsonDescriptionByAssayVMID(casevmid, assayvmid), null, null });
			
			IValvariaViewModel avm = vm.GetChildByUUID(assayvmid);
			if (avm != null) {
				VALVARIACommandGeneralResult result = new VALVARIACommandGeneralResult();
				result.Parameter = attributenames;
				result.Result = changedata;
				// No output is read back from result after the command, so the caller cannot learn
				// whether the change was applied.
				avm.RunCommand("ChangeAssaySummary", result);
			}
		}
	}
}
