// Stand-in for the host application's data objects: a case and its assays, kept as data contracts so
// that a case file and a library file are both written and read with DataContractJsonSerializer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace BelneLia.TorroRex.Infrastructure
{
    public enum ValvariaAssayStatus { Normal, Characterized }

    public interface IValvariaAssay
    {
        Guid uuid { get; }
        string Name { get; set; }
        AssayDescription Description { get; }
    }

    public interface IValvariaCase
    {
        Guid uuid { get; }
        string Name { get; }
        bool IsDirty { get; set; }
        IValvariaUnitSet CurrentUnits { get; }
        IValvariaAssay FindAssay(string name);
        PimsTables PIMSTables { get; }
    }

    [DataContract]
    public class AssayDescription
    {
        [DataMember] public ValvariaAssayStatus Status { get; set; }
        [DataMember] public string FromSource { get; set; }
        [DataMember] public string CharacterizedBy { get; set; }
        [DataMember] public string Country { get; set; }
        [DataMember] public string Region { get; set; }
        [DataMember] public string Comment { get; set; }
        [DataMember] public double API { get; set; }
        [DataMember] public double Sulfur { get; set; }
    }

    [DataContract]
    public class AssayCut
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public double InitialTemperature { get; set; }
        [DataMember] public double FinalTemperature { get; set; }
    }

    /// <summary>A property row of an assay: one value per cut, null where none was measured.</summary>
    [DataContract]
    public class AssayProperty
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public List<double?> Values { get; set; } = new List<double?>();
    }

    [DataContract]
    public class DistillationPoint
    {
        /// <summary>Cumulative percent distilled (weight basis) at Temperature (C).</summary>
        [DataMember] public double Percent { get; set; }
        [DataMember] public double Temperature { get; set; }
    }

    [DataContract]
    public class LightEnd
    {
        [DataMember] public string Component { get; set; }
        /// <summary>Weight percent of the whole crude.</summary>
        [DataMember] public double Value { get; set; }
    }

    [DataContract]
    public class ValvariaAssay : IValvariaAssay
    {
        [DataMember] public Guid uuid { get; set; } = Guid.NewGuid();
        [DataMember] public string Name { get; set; }
        [DataMember] public AssayDescription Description { get; set; } = new AssayDescription();
        [DataMember] public List<AssayCut> Cuts { get; set; } = new List<AssayCut>();
        [DataMember] public List<AssayProperty> Properties { get; set; } = new List<AssayProperty>();
        [DataMember] public List<DistillationPoint> Distillation { get; set; } = new List<DistillationPoint>();
        [DataMember] public List<LightEnd> LightEnds { get; set; } = new List<LightEnd>();
        [DataMember] public string CharacterizeMethod { get; set; }
        [DataMember] public List<AssayProperty> CharacterizedProperties { get; set; }
        [DataMember] public List<LightEnd> FlashedLightEnds { get; set; }
        [DataMember] public Dictionary<Guid, double> BlendFractions { get; set; }
        [DataMember] public bool BlendIsWeight { get; set; }

        [OnDeserialized]
        void Complete(StreamingContext context)
        {
            Description = Description ?? new AssayDescription();
            Cuts = Cuts ?? new List<AssayCut>();
            Properties = Properties ?? new List<AssayProperty>();
            Distillation = Distillation ?? new List<DistillationPoint>();
            LightEnds = LightEnds ?? new List<LightEnd>();
            foreach (var p in Properties)
                while (p.Values.Count < Cuts.Count) p.Values.Add(null);
        }

        public AssayProperty FindProperty(string name) => Properties.FirstOrDefault(p => p.Name == name);

        /// <summary>Percent distilled at a temperature, by linear interpolation on the distillation curve.</summary>
        public double PercentAt(double temperature)
        {
            var curve = Distillation.OrderBy(p => p.Temperature).ToList();
            if (curve.Count == 0) return 0;
            if (temperature <= curve[0].Temperature) return curve[0].Percent;
            for (int i = 1; i < curve.Count; i++)
                if (temperature <= curve[i].Temperature)
                    return Interpolate(temperature, curve[i - 1].Temperature, curve[i - 1].Percent, curve[i].Temperature, curve[i].Percent);
            return curve[curve.Count - 1].Percent;
        }

        /// <summary>Weight yield (percent of crude) between two temperatures.</summary>
        public double YieldBetween(double initial, double final) => PercentAt(final) - PercentAt(initial);

        /// <summary>
        /// A property over a temperature range: the cut values (nulls left out) averaged by the yield
        /// of each cut's overlap with the range, on the given basis (weight by default).
        /// </summary>
        public double? ValueOver(string property, double initial, double final, Func<double, double, double> yieldBetween = null)
        {
            double sum = 0, weight = 0;
            var row = FindProperty(property);
            for (int i = 0; i < Cuts.Count; i++)
            {
                double u = Math.Max(initial, Cuts[i].InitialTemperature), v = Math.Min(final, Cuts[i].FinalTemperature);
                var value = row?.Values.ElementAtOrDefault(i);
                var w = v > u ? (yieldBetween ?? YieldBetween)(u, v) : 0;
                if (!value.HasValue || w <= 0) continue;
                sum += w * value.Value;
                weight += w;
            }
            return weight > 0 ? sum / weight : (double?)null;
        }

        public static double Interpolate(double x, double x0, double y0, double x1, double y1) =>
            x1 == x0 ? y0 : y0 + (y1 - y0) * (x - x0) / (x1 - x0);

        public ValvariaAssay Copy(string name)
        {
            var copy = CaseFile.Clone(this);
            copy.uuid = Guid.NewGuid();
            copy.Name = name;
            return copy;
        }
    }

    [DataContract]
    public class ValvariaCase : IValvariaCase
    {
        [DataMember] public Guid uuid { get; set; } = Guid.NewGuid();
        [DataMember] public string Name { get; set; }
        [DataMember] public List<ValvariaAssay> Assays { get; set; } = new List<ValvariaAssay>();
        [DataMember] public string UnitSet { get; set; }
        [DataMember] public List<string> SummaryItems { get; set; }
        [DataMember] public List<string> CutPropertyItems { get; set; }
        [DataMember] public PimsTables PIMSTables { get; set; } = new PimsTables();

        public bool IsDirty { get; set; }
        public string FilePath { get; set; }
        public IValvariaUnitSet CurrentUnits => ValvariaUnitTable.Instance.FindUnitSet(UnitSet);

        [OnDeserialized]
        void Complete(StreamingContext context)
        {
            Assays = Assays ?? new List<ValvariaAssay>();
            PIMSTables = PIMSTables ?? new PimsTables();
        }

        public IValvariaAssay FindAssay(string name) => Assays.FirstOrDefault(a => a.Name == name);
        public ValvariaAssay FindAssay(Guid id) => Assays.FirstOrDefault(a => a.uuid == id);
    }

    /// <summary>Reads and writes case and library files.</summary>
    public static class CaseFile
    {
        public static ValvariaCase Read(string path)
        {
            var result = Load<ValvariaCase>(path);
            result.FilePath = path;
            return result;
        }

        /// <summary>Data contracts read from a JSON file.</summary>
        public static T Load<T>(string path)
        {
            using (var stream = File.OpenRead(path))
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
        }

        /// <summary>Data contracts written to a JSON file, its folder created when missing.</summary>
        public static void Write<T>(T value, string path)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            using (var stream = File.Create(path))
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
        }

        public static T Clone<T>(T value)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
