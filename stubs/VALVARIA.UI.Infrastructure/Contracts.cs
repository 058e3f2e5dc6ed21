// Stand-in for the host assay-management application: the interfaces, commands, results and small
// data types that the service host wrapper uses. Everything here is plain data; the work is done in the
// model, view-model and host files beside this file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public interface IValvariaViewModel
    {
        Guid DataId { get; }
        string Name { get; set; }
        string Type { get; }
        IList<IValvariaViewModel> Children { get; }
        bool IsDirty { get; set; }
        object GetDataObject();
        IValvariaViewModel GetChildByUUID(Guid id);
        IValvariaViewModel GetChildByType(string type);
        void BuildData();
        string GetDataString(string key);
        void UpdateChildren();
        void RunCommand(string name, object arg);
    }

    public interface IValvariaDocument
    {
        void RunCommand(string name, object arg);
        void AddLibraryModel();
        IValvariaViewModel AddNewCase(string name);
        IValvariaViewModel OpenDocument(string path);
        IValvariaViewModel GetViewModelByUUID(Guid id);
        IValvariaViewModel GetAssayViewModelByUUID(Guid assayId);
        IValvariaViewModel GetCurrentCaseModel();
        IValvariaCase GetCurrentCase();
        IValvariaViewModel GetPimsTableModel();
        void CloseCase(IValvariaCase valvariaCase);
        void ClearDocument();
        string SelectedUnitSetCase { get; }
        void UnitSetChanged(string unitSet, string source, string scope, string newUnitSet);
    }

    public interface IValvariaOptions
    {
        VALVARIARunMode RunMode { get; set; }
        string CurrentId { get; set; }
        string CustomerPath { get; set; }
        string ScdCalculationPath { get; set; }
        string PimsModelPath { get; set; }
        bool IsAutoMation { get; set; }
        void SetDataObject(string key, object value);
        object GetDataObject(string key);
    }

    public enum VALVARIARunMode { Normal, JsonByWebDesign }

    public class VALVARIAUserInformation
    {
        public string DisplayText { get; set; }
        public string DomainPath { get; set; }
        public string CustomerPath { get; set; }
        public string ID { get; set; }
        public string ScdCalculationPath { get; set; }
    }

    public class VALVARIACommandGeneralResult
    {
        public object Parameter { get; set; }
        public object Result { get; set; }
    }

    public class VALVARIACommandComplexResult
    {
        public List<object> Parameters { get; } = new List<object>();
        public List<object> Results { get; } = new List<object>();
    }

    [DataContract]
    public class TableRow
    {
        public TableRow() { }
        public TableRow(IEnumerable<string> cells) { RowData.AddRange(cells); }
        [DataMember] public List<string> RowData { get; set; } = new List<string>();
    }

    [DataContract]
    public class TableModel
    {
        [DataMember] public List<TableRow> Rows { get; set; } = new List<TableRow>();
        public TableModel AddRow(params string[] cells) { Rows.Add(new TableRow(cells)); return this; }
        public override string ToString() => string.Join("\n", Rows.Select(r => string.Join("\t", r.RowData)));
    }

    public class VALVARIATableEditData
    {
        public int RowIndex { get; set; }
        public int ColIndex { get; set; }
        public string Value { get; set; }
        public string Tag { get; set; }
    }

    public class VALVARIACutData
    {
        public string CutName { get; set; }
        public string LowerTemplerature { get; set; }
        public string UpperTemperature { get; set; }
        public int ColIndex { get; set; }
    }

    public class AssaySummary
    {
        public string Name { get; set; }
        public string Status { get; set; }
        public string FromSource { get; set; }
        public string CharacterizedBy { get; set; }
        public string Country { get; set; }
        public string Region { get; set; }
        public string Comment { get; set; }
        public double API { get; set; }
        public double Sulfur { get; set; }
    }

    public class VALVARIAAssayDescriptionInfo
    {
        public string Name { get; set; }
        public bool IsDisplay { get; set; }
    }

    public class FlashAssay
    {
        public string AssayName { get; set; }
        public bool IsFlashed { get; set; }
        public List<string> Components { get; set; } = new List<string>();
        public List<double> Values { get; set; } = new List<double>();
        public double FlashedFraction { get; set; }
    }

    public static class JsonResultStringCreator
    {
        static string Quote(string s) => "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        static string Array(IEnumerable<string> items) => "[" + string.Join(",", (items ?? Enumerable.Empty<string>()).Select(Quote)) + "]";

        public static string ResultLastString(bool success, List<string> messages) =>
            "{\"IsSuccess\":" + (success ? "true" : "false") + ",\"Message\":" + Array(messages) + "}";

        public static string ResultAllString(bool success, Dictionary<string, List<string>> values)
        {
            var sb = new StringBuilder("{\"IsSuccess\":" + (success ? "true" : "false"));
            foreach (var kv in values)
                sb.Append("," + Quote(kv.Key) + ":" + Array(kv.Value));
            return sb.Append("}").ToString();
        }
    }

    public enum VALVARIAAssayTemplate { AssayTemplate, CrudeManager }

    public interface IValvariaImportExternalAssay
    {
        List<string> GetAssayNameFromFile(VALVARIAAssayTemplate template, string path);
        void ExecuteImportExternalAssaySilence(VALVARIAAssayTemplate template, string path, List<string> names, List<Guid> ids);
    }

    public enum VALVARIAPropertyDisplaySource { All, Input, Result }

    public class VALVARIAIndepProp
    {
        public string PropertyName { get; set; }
        public string Method { get; set; }
        public string ParameterName { get; set; }
        public string ParameterValue { get; set; }
        public string Dimension { get; set; }
        public string ParameterDimension { get; set; }
        public string PropertyUnit { get; set; }
        public string ParameterUnit { get; set; }
        public List<string> PropUnitList { get; set; } = new List<string>();
        public List<string> ParaUnitList { get; set; } = new List<string>();
        public List<string> MethodList { get; set; } = new List<string>();
    }

    // Planning-model servicer commands.
    public class VALVARIAServicerParameters
    {
        private readonly List<object> _parameters = new List<object>();
        public void AddParameter<T>(T value) { _parameters.Add(value); }
        public IEnumerable<object> Parameters => _parameters;
        public int ParameterLength => _parameters.Count;
    }

    public class VALVARIAServicerCommand
    {
        public string Name { get; set; }
        public VALVARIAServicerParameters Input { get; } = new VALVARIAServicerParameters();
        public VALVARIAServicerParameters Output { get; } = new VALVARIAServicerParameters();
    }

    public interface IValvariaServicer
    {
        void RunCommand(VALVARIAServicerCommand command);
    }

    public enum VALVARIAPimsServicerRunType { None, FMB, AddTablesRefreshGrid }

    public interface IValvariaPimsServicer : IValvariaServicer
    {
        VALVARIAPimsServicerRunType RunType { get; set; }
    }
}
