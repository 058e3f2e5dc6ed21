// Stand-in for the planning-model data contracts (PSCAssayContract), kept to the members the
// planning-model servicer needs.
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
    public class Assays
    {
        [DataMember] public List<EntityBase> Items { get; set; } = new List<EntityBase>();
    }

    [DataContract]
    public class Supplies
    {
        [DataMember] public List<EntityBase> Items { get; set; } = new List<EntityBase>();
    }

    [DataContract]
    public class DistillationUnits
    {
        [DataMember] public List<EntityBase> Items { get; set; } = new List<EntityBase>();
    }
}
