// Stand-in for the host application's unit table and property list: a few dimensions with linear
// conversions through the stored (SI) unit, named unit sets, and the property groups the assays use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelneLia.TorroRex.Infrastructure
{
    public interface IValvariaUnitValue
    {
        string Name { get; }
        double ConvertToSI(double value);
        double ConvertSIToThis(double value);
    }

    public interface IValvariaUnitDimension
    {
        string Name { get; }
        IEnumerable<IValvariaUnitValue> Values { get; }
    }

    public interface IValvariaUnitSet
    {
        string Name { get; }
        IValvariaUnitValue GetUnitValueForDimension(string dimension);
    }

    public interface IValvariaUnitTable
    {
        IValvariaUnitDimension FindDimension(string name);
        IValvariaUnitSet FindUnitSet(string name);
        IEnumerable<string> UnitSetNames { get; }
    }

    /// <summary>A unit whose value in the stored unit is value * Factor + Offset.</summary>
    public class ValvariaUnitValue : IValvariaUnitValue
    {
        public ValvariaUnitValue(string name, double factor, double offset = 0) { Name = name; Factor = factor; Offset = offset; }
        public string Name { get; }
        public double Factor { get; }
        public double Offset { get; }
        public double ConvertToSI(double value) => value * Factor + Offset;
        public double ConvertSIToThis(double value) => (value - Offset) / Factor;
    }

    public class ValvariaUnitDimension : IValvariaUnitDimension
    {
        public ValvariaUnitDimension(string name, params ValvariaUnitValue[] values) { Name = name; Units = values.ToList(); }
        public string Name { get; }
        public List<ValvariaUnitValue> Units { get; }
        public IEnumerable<IValvariaUnitValue> Values => Units;
    }

    public class ValvariaUnitSet : IValvariaUnitSet
    {
        private readonly Dictionary<string, string> _units;
        public ValvariaUnitSet(string name, Dictionary<string, string> units) { Name = name; _units = units; }
        public string Name { get; }
        public IValvariaUnitValue GetUnitValueForDimension(string dimension)
        {
            var dim = ValvariaUnitTable.Instance.FindDimension(dimension);
            if (dim == null) return null;
            return _units.TryGetValue(dimension, out var unit) ? dim.Values.First(u => u.Name == unit) : dim.Values.First();
        }
    }

    public class ValvariaUnitTable : IValvariaUnitTable
    {
        public static readonly ValvariaUnitTable Instance = new ValvariaUnitTable();

        private readonly List<ValvariaUnitDimension> _dimensions = new List<ValvariaUnitDimension>
        {
            new ValvariaUnitDimension("Temperature", new ValvariaUnitValue("C", 1), new ValvariaUnitValue("K", 1, -273.15), new ValvariaUnitValue("F", 5.0 / 9, -160.0 / 9)),
            new ValvariaUnitDimension("Density", new ValvariaUnitValue("kg/m3", 1), new ValvariaUnitValue("g/cm3", 1000), new ValvariaUnitValue("lb/ft3", 16.018463)),
            new ValvariaUnitDimension("MassFraction", new ValvariaUnitValue("wt%", 1), new ValvariaUnitValue("fraction", 100), new ValvariaUnitValue("ppmwt", 0.0001)),
            new ValvariaUnitDimension("Viscosity", new ValvariaUnitValue("cSt", 1), new ValvariaUnitValue("m2/s", 1e6)),
            new ValvariaUnitDimension("Pressure", new ValvariaUnitValue("kPa", 1), new ValvariaUnitValue("bar", 100), new ValvariaUnitValue("psia", 6.894757)),
        };

        private readonly List<ValvariaUnitSet> _unitSets = new List<ValvariaUnitSet>
        {
            new ValvariaUnitSet("SI", new Dictionary<string, string> { { "Temperature", "C" }, { "Density", "kg/m3" }, { "MassFraction", "wt%" }, { "Viscosity", "cSt" }, { "Pressure", "kPa" } }),
            new ValvariaUnitSet("Metric", new Dictionary<string, string> { { "Temperature", "K" }, { "Density", "g/cm3" }, { "MassFraction", "fraction" }, { "Viscosity", "m2/s" }, { "Pressure", "bar" } }),
            new ValvariaUnitSet("Field", new Dictionary<string, string> { { "Temperature", "F" }, { "Density", "lb/ft3" }, { "MassFraction", "wt%" }, { "Viscosity", "cSt" }, { "Pressure", "psia" } }),
        };

        /// <summary>The global unit set, used by new cases.</summary>
        public string GlobalUnitSet { get; set; } = "SI";

        /// <summary>The current case's unit set, or null for the global one; the document sets it.</summary>
        public Func<string> CurrentUnitSet { get; set; } = () => null;

        public IValvariaUnitDimension FindDimension(string name) => _dimensions.FirstOrDefault(d => d.Name == name);
        public IValvariaUnitSet FindUnitSet(string name) => _unitSets.FirstOrDefault(s => s.Name == (name ?? GlobalUnitSet));
        public IEnumerable<string> UnitSetNames => _unitSets.Select(s => s.Name);
    }

    public interface IValvariaProperty
    {
        string Name { get; }
        string GroupName { get; }
        string Method { get; }
        IEnumerable<string> Methods { get; }
        string ParameterName { get; }
        object ParameterDefaultValue { get; }
        IValvariaUnitDimension Units { get; }
        IValvariaUnitDimension ParameterUnits { get; }
        string UnitDimensionName { get; }
        string ParameterUnitDimensionName { get; }
        bool IsFormula { get; }
    }

    public interface IValvariaPropertyGroup
    {
        string Name { get; }
        IEnumerable<IValvariaProperty> Properties { get; }
    }

    public interface IValvariaPropertyGroupList
    {
        IEnumerable<IValvariaPropertyGroup> Groups { get; }
    }

    public interface IValvariaPropertyList
    {
        IValvariaPropertyGroupList GroupList { get; }
        IValvariaProperty FindProperty(string name);
        void AddProperty(string group, ValvariaProperty property);
    }

    public interface IValvariaPropertyFilter
    {
    }

    public class ValvariaProperty : IValvariaProperty
    {
        public string Name { get; set; }
        public string GroupName { get; set; }
        public string Method { get; set; } = string.Empty;
        public List<string> MethodList { get; set; } = new List<string>();
        public IEnumerable<string> Methods => MethodList;
        public string ParameterName { get; set; } = string.Empty;
        private object _parameterDefaultValue = string.Empty;

        /// <summary>A numeric default is set in the stored (SI) unit and given in the current unit set.</summary>
        public object ParameterDefaultValue
        {
            get => _parameterDefaultValue is double d && ParameterUnits != null
                ? Math.Round(ValvariaUnitTable.Instance.FindUnitSet(ValvariaUnitTable.Instance.CurrentUnitSet())?.GetUnitValueForDimension(ParameterUnitDimensionName)?.ConvertSIToThis(d) ?? d, 6)
                : _parameterDefaultValue;
            set => _parameterDefaultValue = value;
        }
        public string UnitDimensionName { get; set; }
        public string ParameterUnitDimensionName { get; set; }
        public IValvariaUnitDimension Units => ValvariaUnitTable.Instance.FindDimension(UnitDimensionName);
        public IValvariaUnitDimension ParameterUnits => ValvariaUnitTable.Instance.FindDimension(ParameterUnitDimensionName);
        public bool IsFormula => Formula != null;
        /// <summary>For a user property: the sum of each named property times its factor.</summary>
        public Dictionary<string, double> Formula { get; set; }
        /// <summary>True for the properties a user types in; false for those worked out from them.</summary>
        public bool IsInput { get; set; } = true;
    }

    public class ValvariaPropertyGroup : IValvariaPropertyGroup
    {
        public string Name { get; set; }
        public List<ValvariaProperty> PropertyList { get; } = new List<ValvariaProperty>();
        public IEnumerable<IValvariaProperty> Properties => PropertyList;
    }

    public class ValvariaPropertyList : IValvariaPropertyList, IValvariaPropertyGroupList
    {
        private readonly List<ValvariaPropertyGroup> _groups = new List<ValvariaPropertyGroup>();

        public ValvariaPropertyList()
        {
            Add("Physical & Transport", new ValvariaProperty { Name = "StdLiquidDensity", UnitDimensionName = "Density" });
            Add("Physical & Transport", new ValvariaProperty { Name = "Viscosity", UnitDimensionName = "Viscosity", ParameterName = "Temperature", ParameterDefaultValue = 40.0, ParameterUnitDimensionName = "Temperature" });
            Add("Composition", new ValvariaProperty { Name = "Sulfur", UnitDimensionName = "MassFraction" });
            Add("Composition", new ValvariaProperty { Name = "Paraffins", UnitDimensionName = "MassFraction" });
            Add("Composition", new ValvariaProperty { Name = "Naphthenes", UnitDimensionName = "MassFraction" });
            Add("Composition", new ValvariaProperty { Name = "Aromatics", UnitDimensionName = "MassFraction" });
            Add("Index", new ValvariaProperty { Name = "API", IsInput = false, Method = "FromDensity", MethodList = { "FromDensity" } });
            Add("Distillation", new ValvariaProperty { Name = "MidBoilingPoint", UnitDimensionName = "Temperature", IsInput = false, Method = "Average", MethodList = { "Average" } });
            foreach (var component in new[] { "Methane", "Ethane", "Propane", "Butane", "Pentane" })
                Add("GC Properties", new ValvariaProperty { Name = component, UnitDimensionName = "MassFraction", ParameterName = "Component", ParameterDefaultValue = component });
            _groups.Add(new ValvariaPropertyGroup { Name = "User Defined" });
        }

        private void Add(string group, ValvariaProperty property) => AddProperty(group, property);

        public void AddProperty(string group, ValvariaProperty property)
        {
            var g = _groups.FirstOrDefault(x => x.Name == group);
            if (g == null) _groups.Add(g = new ValvariaPropertyGroup { Name = group });
            property.GroupName = group;
            g.PropertyList.Add(property);
        }

        public IValvariaPropertyGroupList GroupList => this;
        public IEnumerable<IValvariaPropertyGroup> Groups => _groups;
        public IEnumerable<ValvariaProperty> All => _groups.SelectMany(g => g.PropertyList);
        public IValvariaProperty FindProperty(string name) => All.FirstOrDefault(p => p.Name == name);
    }

    public class ValvariaPropertyFilter : IValvariaPropertyFilter
    {
    }
}
