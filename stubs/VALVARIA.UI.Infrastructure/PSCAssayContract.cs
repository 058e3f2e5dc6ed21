// Stand-in for the planning-model data contracts (PSCAssayContract), kept to the members the
// planning-model servicer needs to build branches, their crudes and their towers' cuts. The JSON:
//   library info      [{"Name":"Branch A"},{"Name":"Branch B"}]                  a branch per entry
//   Assays            {"Items":[{"Name":"BRT","AssayName":"Brent"},{"Name":"ARL"}]}  crudes, the assay feeding one if known
//   Supplies          {"Items":[{"Name":"BRT","Branch":"Branch A","Tower":"CDU1"}]}   crude BRT runs on tower CDU1 in Branch A
//   DistillationUnits {"Items":[{"Name":"CDU1","Cuts":[{"Name":"KERO","InitialTemperature":150,"FinalTemperature":250}]}]}
//   AssayExcelFiles   {"Files":["crudes.xlsx"]}
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PSCAssayContract
{
    [DataContract]
    public class EntityBase
    {
        [DataMember] public string Name { get; set; }
    }

    [DataContract]
    public class AssayExcelFiles
    {
        [DataMember] public List<string> Files { get; set; } = new List<string>();
    }

    [DataContract]
    public class Crude : EntityBase
    {
        [DataMember] public string AssayName { get; set; }
    }

    [DataContract]
    public class Assays
    {
        [DataMember] public List<Crude> Items { get; set; } = new List<Crude>();
    }

    /// <summary>A crude (Name) supplied to a branch and run on one of its towers.</summary>
    [DataContract]
    public class Supply : EntityBase
    {
        [DataMember] public string Branch { get; set; }
        [DataMember] public string Tower { get; set; }
    }

    [DataContract]
    public class Supplies
    {
        [DataMember] public List<Supply> Items { get; set; } = new List<Supply>();
    }

    /// <summary>A cut of a tower, between two true boiling temperatures (C).</summary>
    [DataContract]
    public class TowerCut : EntityBase
    {
        [DataMember] public double InitialTemperature { get; set; }
        [DataMember] public double FinalTemperature { get; set; }
    }

    [DataContract]
    public class DistillationUnit : EntityBase
    {
        [DataMember] public List<TowerCut> Cuts { get; set; } = new List<TowerCut>();
    }

    [DataContract]
    public class DistillationUnits
    {
        [DataMember] public List<DistillationUnit> Items { get; set; } = new List<DistillationUnit>();
    }
}
