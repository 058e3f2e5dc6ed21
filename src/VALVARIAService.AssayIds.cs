/*
 * Converts between assay view IDs and stored assay IDs for a case, and builds JSON descriptions of
 * assays. Each lookup resolves IValvariaDocument from the Container and finds the case view model
 * by its ID. It then finds each assay as a child of that case. The JSON builders give one object
 * per assay, holding its stored ID, its position index and its name. ParaType supplies the outer
 * keys. Reverse lookups take stored IDs through GetAssayViewModelByUUID and return the view
 * model's DataId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using System.ServiceModel;
using BelneLia.TorroRex.UI;
using System.Json;
using BelneLia.TorroRex.Utility;

namespace BelneLia.TorroRex.ServiceHostWrapper
{
    /// <summary>
    /// String constants used as JSON property names by the description builders. The assayvmiddic
    /// constant holds the longer text "assayvmiddictionary".
    /// </summary>
    internal class ParaType
    {
        public const string casevmid = "casevmid";
        public const string assayvmidlist = "assayvmidlist";
        public const string assayvmid = "assayvmid";
        public const string assayvmiddic = "assayvmiddictionary";
    }

    public partial class VALVARIAService
    {
        /// <summary>
        /// Keeps input order and duplicates, turning each view ID into the uuid of its child's
        /// assay data object. A null list returns an empty list rather than null.
        /// </summary>
        private List<Guid> GetAssayIDByAssayVMID(Guid casevmid, List<Guid> assayvmidlist)
        {
            IValvariaViewModel caseViewModel = this.Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);
            List<Guid> result = new List<Guid>();
            if (assayvmidlist != null)
            {
                foreach (Guid vmid in assayvmidlist)
                {
                    IValvariaAssay assayData = caseViewModel.GetChildByUUID(vmid).GetDataObject() as IValvariaAssay;
                    result.Add(assayData.uuid);
                }
            }

            return result;
        }

        /// <summary>
        /// Single-ID form of the list overload. It fetches the case view model again on every call.
        /// </summary>
        private Guid GetAssayIDByAssayVMID(Guid casevmid, Guid assayvmid)
        {
            IValvariaViewModel caseViewModel = this.Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);
            return (caseViewModel.GetChildByUUID(assayvmid).GetDataObject() as IValvariaAssay).uuid;
        }

        /// <summary>
        /// Wraps a single assay in a one-element array under the "assayvmid" key, using the same
        /// object shape as the list overload.
        /// </summary>
        private string GetJsonDescriptionByAssayVMID(Guid casevmid, Guid assayvmid)
        {
            IValvariaViewModel caseViewModel = this.Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);
            IValvariaViewModel assayViewModel = caseViewModel.GetChildByUUID(assayvmid);
            JsonObject des = new JsonObject();
            JsonArray jar = new JsonArray();

            JsonObject assayJo = new JsonObject();
            // The value stored under the "assayvmid" key is the stored assay uuid, not the view ID
            // that was passed in. The index is a string, and it is "-1" when the view ID is not in
            // the case's record list.
            assayJo.Add(ParaType.assayvmid, GetAssayIDByAssayVMID(casevmid, assayvmid));
            assayJo.Add("index", GetIndexByAssayVMID(casevmid, assayvmid));
            assayJo.Add("name", assayViewModel.Name);
            jar.Add(assayJo);
            des.Add(ParaType.assayvmid, jar);
            return des.ToString();
        }

        public string GetDescriptionByAssayVMID(Guid casevmid, List<Guid> assayvmidList)
        {
            // Records the call for tracing with parallel lists of parameter types, values and
            // names. The list parameter's name is given as null.
            VALVARIAServiceTracer.AddInformation("GetDescriptionByAssayVMID", new List<Type>() { typeof(Guid), typeof(List<Guid>) }, new ArrayList() { casevmid, assayvmidList }, new List<string>() { "casevmid", null });
            return this.GetJsonDescriptionByAssayVMID(casevmid, assayvmidList);
        }

        /// <summary>
        /// A null list yields {"assayvmidlist":[]}. Each entry calls two helpers, and each helper
        /// looks up the case again. The index helper also rebuilds the full assay array for every
        /// entry.
        /// </summary>
        private string GetJsonDescriptionByAssayVMID(Guid casevmid, List<Guid> assayvmidList)
        {
            IValvariaViewModel caseViewModel = this.Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);
            JsonObject des = new JsonObject();
            JsonArray jar = new JsonArray();
            if (assayvmidList != null)
            {
                foreach (Guid vmid in assayvmidList)
                {
                    IValvariaViewModel assayViewModel = caseViewModel.GetChildByUUID(vmid);
                    JsonObject assayJo = new JsonObject();
                    assayJo.Add(ParaType.assayvmid, GetAssayIDByAssayVMID(casevmid, vmid));
                    assayJo.Add("index", GetIndexByAssayVMID(casevmid, vmid));
                    assayJo.Add("name", assayViewModel.Name);
                    jar.Add(assayJo);
                }
            }

            des.Add(ParaType.assayvmidlist, jar);
            return des.ToString();
        }

        /// <summary>
        /// Same as the list overload, plus a "value" field for each dictionary value. The array
        /// follows the dictionary's enumeration order.
        /// </summary>
        private string GetJsonDescriptionByAssayVMID(Guid casevmid, Dictionary<Guid, double> assayvmiddictionary)
        {
            IValvariaViewModel caseViewModel = this.Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);
            JsonObject des = new JsonObject();
            JsonArray jar = new JsonArray();
            foreach (KeyValuePair<Guid, double> kvp in assayvmiddictionary)
            {
                IValvariaViewModel assayViewModel = caseViewModel.GetChildByUUID(kvp.Key);
                JsonObject assayJo = new JsonObject();
                assayJo.Add(ParaType.assayvmid, GetAssayIDByAssayVMID(casevmid, kvp.Key));
                assayJo.Add("index", GetIndexByAssayVMID(casevmid, kvp.Key));
                assayJo.Add("name", assayViewModel.Name);
                assayJo.Add("value", kvp.Value);
                jar.Add(assayJo);
            }

            des.Add(ParaType.assayvmiddic, jar);
            return des.ToString();
        }

        /// <summary>
        /// Result keys are view IDs; a stored ID with no view model is left out. Add throws if two
        /// stored IDs map to the same view ID.
        /// </summary>
        public Dictionary<Guid, double> GetAssayVMIDByAssayID(Dictionary<Guid, double> assayiddic)
        {
            IValvariaDocument document = this.Container.Resolve<IValvariaDocument>();
            Dictionary<Guid, double> resultdictionary = new Dictionary<Guid, double>();
            foreach (KeyValuePair<Guid, double> kvp in assayiddic)
            {
                IValvariaViewModel model = document.GetAssayViewModelByUUID(kvp.Key);
                if (model != null)
                {
                    // Keys are DataId values. Because Add is used, two entries must not produce
                    // the same DataId.
                    resultdictionary.Add(model.DataId, kvp.Value);
                }
            }

            return resultdictionary;
        }

        public List<Guid> GetAssayVMIDByAssayID(List<Guid> assayidlist)
        {
            IValvariaDocument document = this.Container.Resolve<IValvariaDocument>();
            List<Guid> result = new List<Guid>();
            foreach (Guid vid in assayidlist)
            {
                IValvariaViewModel model = document.GetAssayViewModelByUUID(vid);
                // Guid.Empty fills the place of an unresolved ID, so the output stays aligned
                // position by position with the input. For example, [a, b] where only a resolves
                // gives [DataId of a, Guid.Empty]. The dictionary overload instead drops
                // unresolved entries.
                result.Add(model == null ? Guid.Empty : model.DataId);
            }

            return result;
        }

        public Guid GetAssayVMIDByAssayID(Guid assayid)
        {
            IValvariaViewModel assayVm = this.Container.Resolve<IValvariaDocument>().GetAssayViewModelByUUID(assayid);
            if (assayVm == null)
            {
                // Guid.Empty is the not-found signal shared with the other reverse lookups.
                return Guid.Empty;
            }

            return assayVm.DataId;
        }

        /// <summary>
        /// The name match is ordinal and case-sensitive. The first match under the
        /// "VALVARIAAssaysViewModel" child wins. Guid.Empty means no open case, no assays node or
        /// no match.
        /// </summary>
        public Guid GetAssayVMIDByAssayName(string assayName)
        {
            IValvariaViewModel caseViewModel = this.Container.Resolve<IValvariaDocument>().GetCurrentCaseModel();
            if (caseViewModel == null)
            {
                return Guid.Empty;
            }

            // Only the first child whose Type is exactly "VALVARIAAssaysViewModel" is searched.
            // Any later child of the same type is ignored.
            IValvariaViewModel assaysViewModel = caseViewModel.Children.FirstOrDefault(vm => String.Equals(vm.Type, "VALVARIAAssaysViewModel"));
            if (assaysViewModel == null)
            {
                return Guid.Empty;
            }

            foreach (IValvariaViewModel assayVm in assaysViewModel.Children)
            {
                if (string.Equals(assayVm.Name, assayName))
                {
                    return assayVm.DataId;
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Returns the current unit name for a dimension of the case. An empty string means one of
        /// these: the case view model is missing, its data object is not an IValvariaCase,
        /// CurrentUnits is null, dimensionname is null or empty, or no unit value exists for that
        /// dimension.
        /// </summary>
        private string GetCurrentUnitPrivate(Guid casevmid, string dimensionname)
        {
            IValvariaViewModel caseViewModel = this.Container.Resolve<IValvariaDocument>().GetViewModelByUUID(casevmid);
            if (caseViewModel == null)
            {
                return string.Empty;
            }

            IValvariaCase valvariaCase = caseViewModel.GetDataObject() as IValvariaCase;
            if (valvariaCase != null && valvariaCase.CurrentUnits != null && !String.IsNullOrEmpty(dimensionname))
            {
                IValvariaUnitValue unitValue = valvariaCase.CurrentUnits.GetUnitValueForDimension(dimensionname);
                if (unitValue != null)
                {
                    return unitValue.Name;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Get assay index
        /// </summary>
        private string GetIndexByAssayVMID(Guid casevmid, Guid assayvmid)
        {
            // The index is the position in the list returned by GetAllAssayInCaseForRecord. That
            // list is built again on every call.
            var assayVMIDArray = GetAllAssayInCaseForRecord(casevmid).ToArray();
            int arrayNum = -1;
            // The loop does not stop at a match, so the last occurrence wins. For example, [x, y,
            // x] with x gives "2", and a missing ID leaves -1.
            for (int i = 0; i < assayVMIDArray.Length; ++i)
            {
                if (assayVMIDArray[i] == assayvmid)
                {
                    arrayNum = i;
                }
            }

            return arrayNum.ToString();
        }

        public Guid GetAssayVMIDByIndex(int index)
        {
            IValvariaDocument document = this.Container.Resolve<IValvariaDocument>();
            // With no current case, Guid.Empty is passed as the case ID. This reverses
            // GetIndexByAssayVMID for the current case only.
            var assayVMIDArray = GetAllAssayInCaseForRecord(document.GetCurrentCaseModel()?.DataId ?? Guid.Empty).ToArray();
            // An index outside the array returns Guid.Empty. For example, an array of 3 IDs and
            // index 3 gives Guid.Empty, and index 2 gives the last ID.
            if (index < 0 || index >= assayVMIDArray.Count())
            {
                return Guid.Empty;
            }

            return assayVMIDArray[index];
        }
    }
}
