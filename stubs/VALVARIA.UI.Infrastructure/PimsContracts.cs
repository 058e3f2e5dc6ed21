// Stand-in for the host application's planning-model types: the mappings and recut results the
// service passes on, and the planning-model tables a case keeps.
using System.Collections.Generic;
using System.Runtime.Serialization;
using BelneLia.TorroRex.UI.Infrastructure;

namespace BelneLia.TorroRex.UI.Infrastructure
{
    public class VALVARIACrudeMapping
    {
        public string CrudeName { get; set; }
        public string AssayName { get; set; }
    }

    public class VALVARIAPropertyMapping
    {
        public string PIMSPropertyCode { get; set; }
        public string PropertyName { get; set; }
    }

    public class VALVARIAServiceMapping
    {
        public string BranchName { get; set; }
        public List<VALVARIACrudeMapping> Crudes { get; set; } = new List<VALVARIACrudeMapping>();
        public List<VALVARIAPropertyMapping> Properties { get; set; } = new List<VALVARIAPropertyMapping>();
    }

    public class VALVARIAPimsDataMapping : VALVARIAServiceMapping
    {
    }

    public class VALVARIARecuttingResult
    {
        public string CrudeName { get; set; }
        public string AssayName { get; set; }
        public string TowerName { get; set; }
        public string CutName { get; set; }
        public double InitialTemperature { get; set; }
        public double FinalTemperature { get; set; }
        public string PropTag { get; set; }
        public string PropName { get; set; }
        public double Value { get; set; }
        /// <summary>Weight percent of the crude in the tower cut.</summary>
        public double Yield { get; set; }
    }

    public class VALVARIARecuttingResultList
    {
        public string BranchName { get; set; }
        public List<VALVARIARecuttingResult> Results { get; set; } = new List<VALVARIARecuttingResult>();
    }
}

namespace BelneLia.TorroRex.Infrastructure
{
    [DataContract]
    public class PimsPropertyInstance
    {
        [DataMember] public PimsPropertyName Property { get; set; }
    }

    [DataContract]
    public class PimsPropertyName
    {
        [DataMember] public string Name { get; set; }
    }

    [DataContract]
    public class PimsPropInfo
    {
        [DataMember] public string PIMSPropertyCode { get; set; }
        [DataMember] public PimsPropertyInstance AssayManagerPropInstance { get; set; }
    }

    [DataContract]
    public class PimsCrude
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string AssayName { get; set; }
        [DataMember] public string TowerName { get; set; }
        [DataMember] public bool InRecutList { get; set; }
    }

    [DataContract]
    public class PimsTowerCut
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public double InitialTemperature { get; set; }
        [DataMember] public double FinalTemperature { get; set; }
    }

    [DataContract]
    public class PimsTower
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public List<PimsTowerCut> Cuts { get; set; } = new List<PimsTowerCut>();
    }

    [DataContract]
    public class PimsBranch
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public List<PimsCrude> Crudes { get; set; } = new List<PimsCrude>();
        /// <summary>The results of the last recut of the branch.</summary>
        [DataMember] public List<VALVARIARecuttingResult> Results { get; set; } = new List<VALVARIARecuttingResult>();
    }

    [DataContract]
    public class PimsTables
    {
        [DataMember] public string CurrentBranch { get; set; }
        [DataMember] public List<PimsBranch> Branches { get; set; } = new List<PimsBranch>();
        [DataMember] public List<PimsTower> Towers { get; set; } = new List<PimsTower>();
        [DataMember] public List<PimsPropInfo> PropInfoList { get; set; } = new List<PimsPropInfo>();
        [DataMember] public List<string> ExcelFiles { get; set; } = new List<string>();

        [OnDeserialized]
        void Complete(StreamingContext context)
        {
            Branches = Branches ?? new List<PimsBranch>();
            Towers = Towers ?? new List<PimsTower>();
            PropInfoList = PropInfoList ?? new List<PimsPropInfo>();
            ExcelFiles = ExcelFiles ?? new List<string>();
            foreach (var b in Branches)
            {
                b.Crudes = b.Crudes ?? new List<PimsCrude>();
                b.Results = b.Results ?? new List<VALVARIARecuttingResult>();
            }
        }
    }
}
