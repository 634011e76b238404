// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    // The shared parameter file: tab separated lines, "*META", "*GROUP" and "*PARAM" head their
    // sections, "META", "GROUP" and "PARAM" lines hold the entries. Creating groups and
    // definitions writes the file again, in its encoding.
    public class DefinitionFile : IDisposable
    {
        // The DATATYPE tokens of the file.
        private static readonly Dictionary<string, ParameterType> typeTokens = new Dictionary<string, ParameterType>
        {
            { "ACCELERATION", ParameterType.Acceleration },
            { "ANGLE", ParameterType.Angle },
            { "AREA", ParameterType.Area },
            { "AREA_FORCE", ParameterType.AreaForce },
            { "AREA_SPRING_COEFFICIENT", ParameterType.AreaForcePerLength },
            { "BAR_DIAMETER", ParameterType.BarDiameter },
            { "COLOR_TEMPERATURE", ParameterType.ColorTemperature },
            { "CRACK_WIDTH", ParameterType.CrackWidth },
            { "CURRENCY", ParameterType.Currency },
            { "DISPLACEMENT/DEFLECTION", ParameterType.DisplacementDeflection },
            { "ELECTRICAL_APPARENT_POWER", ParameterType.ElectricalApparentPower },
            { "CABLETRAY_SIZE", ParameterType.ElectricalCableTraySize },
            { "CONDUIT_SIZE", ParameterType.ElectricalConduitSize },
            { "ELECTRICAL_CURRENT", ParameterType.ElectricalCurrent },
            { "ELECTRICAL_DEMAND_FACTOR", ParameterType.ElectricalDemandFactor },
            { "ELECTRICAL_EFFICACY", ParameterType.ElectricalEfficacy },
            { "ELECTRICAL_FREQUENCY", ParameterType.ElectricalFrequency },
            { "ELECTRICAL_ILLUMINANCE", ParameterType.ElectricalIlluminance },
            { "ELECTRICAL_LUMINANCE", ParameterType.ElectricalLuminance },
            { "ELECTRICAL_LUMINOUS_FLUX", ParameterType.ElectricalLuminousFlux },
            { "ELECTRICAL_LUMINOUS_INTENSITY", ParameterType.ElectricalLuminousIntensity },
            { "ELECTRICAL_POTENTIAL", ParameterType.ElectricalPotential },
            { "ELECTRICAL_POWER", ParameterType.ElectricalPower },
            { "ELECTRICAL_POWER_DENSITY", ParameterType.ElectricalPowerDensity },
            { "ELECTRICAL_RESISTIVITY", ParameterType.ElectricalResistivity },
            { "ELECTRICAL_TEMPERATURE", ParameterType.ElectricalTemperature },
            { "ELECTRICAL_WATTAGE", ParameterType.ElectricalWattage },
            { "ENERGY", ParameterType.Energy },
            { "FAMILYTYPE", ParameterType.FamilyType },
            { "FIXTUREUNIT", ParameterType.FixtureUnit },
            { "FORCE", ParameterType.Force },
            { "ROTATIONAL_POINT_SPRING_COEFFICIENT", ParameterType.ForceLengthPerAngle },
            { "POINT_SPRING_COEFFICIENT", ParameterType.ForcePerLength },
            { "HVAC_AIR_FLOW", ParameterType.HVACAirflow },
            { "HVAC_AIRFLOW_DENSITY", ParameterType.HVACAirflowDensity },
            { "HVAC_AIRFLOW_DIVIDED_BY_COOLING_LOAD", ParameterType.HVACAirflowDividedByCoolingLoad },
            { "HVAC_AIRFLOW_DIVIDED_BY_VOLUME", ParameterType.HVACAirflowDividedByVolume },
            { "HVAC_AREA_DIVIDED_BY_COOLING_LOAD", ParameterType.HVACAreaDividedByCoolingLoad },
            { "HVAC_AREA_DIVIDED_BY_HEATING_LOAD", ParameterType.HVACAreaDividedByHeatingLoad },
            { "HVAC_COEFFICIENT_OF_HEAT_TRANSFER", ParameterType.HVACCoefficientOfHeatTransfer },
            { "HVAC_COOLING_LOAD", ParameterType.HVACCoolingLoad },
            { "HVAC_COOLING_LOAD_DIVIDED_BY_AREA", ParameterType.HVACCoolingLoadDividedByArea },
            { "HVAC_COOLING_LOAD_DIVIDED_BY_VOLUME", ParameterType.HVACCoolingLoadDividedByVolume },
            { "HVAC_CROSS_SECTION", ParameterType.HVACCrossSection },
            { "HVAC_DENSITY", ParameterType.HVACDensity },
            { "HVAC_DUCT_INSULATION_THICKNESS", ParameterType.HVACDuctInsulationThickness },
            { "HVAC_DUCT_LINING_THICKNESS", ParameterType.HVACDuctLiningThickness },
            { "HVAC_DUCT_SIZE", ParameterType.HVACDuctSize },
            { "HVAC_ENERGY", ParameterType.HVACEnergy },
            { "HVAC_FACTOR", ParameterType.HVACFactor },
            { "HVAC_FRICTION", ParameterType.HVACFriction },
            { "HVAC_HEAT_GAIN", ParameterType.HVACHeatGain },
            { "HVAC_HEATING_LOAD", ParameterType.HVACHeatingLoad },
            { "HVAC_HEATING_LOAD_DIVIDED_BY_AREA", ParameterType.HVACHeatingLoadDividedByArea },
            { "HVAC_HEATING_LOAD_DIVIDED_BY_VOLUME", ParameterType.HVACHeatingLoadDividedByVolume },
            { "HVAC_PERMEABILITY", ParameterType.Permeability },
            { "HVAC_POWER", ParameterType.HVACPower },
            { "HVAC_POWER_DENSITY", ParameterType.HVACPowerDensity },
            { "HVAC_PRESSURE", ParameterType.HVACPressure },
            { "HVAC_ROUGHNESS", ParameterType.HVACRoughness },
            { "HVAC_SLOPE", ParameterType.HVACSlope },
            { "HVAC_SPECIFIC_HEAT", ParameterType.SpecificHeat },
            { "HVAC_SPECIFIC_HEAT_OF_VAPORIZATION", ParameterType.SpecificHeatOfVaporization },
            { "HVAC_TEMPERATURE", ParameterType.HVACTemperature },
            { "HVAC_TEMPERATURE_DIFFERENCE", ParameterType.HVACTemperatureDifference },
            { "HVAC_THERMAL_CONDUCTIVITY", ParameterType.ThermalConductivity },
            { "HVAC_THERMAL_MASS", ParameterType.HVACThermalMass },
            { "HVAC_THERMAL_RESISTANCE", ParameterType.HVACThermalResistance },
            { "HVAC_VELOCITY", ParameterType.HVACVelocity },
            { "HVAC_VISCOSITY", ParameterType.HVACViscosity },
            { "IMAGE", ParameterType.Image },
            { "INTEGER", ParameterType.Integer },
            { "LENGTH", ParameterType.Length },
            { "LINEAR_FORCE", ParameterType.LinearForce },
            { "ROTATIONAL_LINEAR_SPRING_COEFFICIENT", ParameterType.LinearForceLengthPerAngle },
            { "LINEAR_SPRING_COEFFICIENT", ParameterType.LinearForcePerLength },
            { "LINEAR_MOMENT", ParameterType.LinearMoment },
            { "LOADCLASSIFICATION", ParameterType.LoadClassification },
            { "MASS", ParameterType.Mass },
            { "MASS_DENSITY", ParameterType.MassDensity },
            { "MASS_PER_UNIT_AREA", ParameterType.MassPerUnitArea },
            { "MASS_PER_UNIT_LENGTH", ParameterType.MassPerUnitLength },
            { "MATERIAL", ParameterType.Material },
            { "MOMENT", ParameterType.Moment },
            { "MOMENT_OF_INERTIA", ParameterType.MomentOfInertia },
            { "NUMBER", ParameterType.Number },
            { "NOOFPOLES", ParameterType.NumberOfPoles },
            { "PERIOD", ParameterType.Period },
            { "PIPE_DIMENSION", ParameterType.PipeDimension },
            { "PIPE_MASS", ParameterType.PipeMass },
            { "PIPE_MASS_PER_UNIT_LENGTH", ParameterType.PipeMassPerUnitLength },
            { "PIPE_INSUlATION_THICKNESS", ParameterType.PipeInsulationThickness },
            { "PIPE_SIZE", ParameterType.PipeSize },
            { "PIPING_DENSITY", ParameterType.PipingDensity },
            { "PIPING_FLOW", ParameterType.PipingFlow },
            { "PIPING_FRICTION", ParameterType.PipingFriction },
            { "PIPING_PRESSURE", ParameterType.PipingPressure },
            { "PIPING_ROUGHNESS", ParameterType.PipingRoughness },
            { "PIPING_SLOPE", ParameterType.PipingSlope },
            { "PIPING_TEMPERATURE", ParameterType.PipingTemperature },
            { "PIPING_VELOCITY", ParameterType.PipingVelocity },
            { "PIPING_VISCOSITY", ParameterType.PipingViscosity },
            { "PIPING_VOLUME", ParameterType.PipingVolume },
            { "PULSATION", ParameterType.Pulsation },
            { "REINFORCEMENT_AREA", ParameterType.ReinforcementArea },
            { "REINFORCEMENT_AREA_PER_UNIT_LENGTH", ParameterType.ReinforcementAreaPerUnitLength },
            { "REINFORCEMENT_COVER", ParameterType.ReinforcementCover },
            { "REINFORCEMENT_LENGTH", ParameterType.ReinforcementLength },
            { "REINFORCEMENT_SPACING", ParameterType.ReinforcementSpacing },
            { "REINFORCEMENT_VOLUME", ParameterType.ReinforcementVolume },
            { "ROTATION", ParameterType.Rotation },
            { "SECTION_AREA", ParameterType.SectionArea },
            { "SECTION_DIMENSION", ParameterType.SectionDimension },
            { "SECTION_MODULUS", ParameterType.SectionModulus },
            { "SECTION_PROPERTY", ParameterType.SectionProperty },
            { "SLOPE", ParameterType.Slope },
            { "STRESS", ParameterType.Stress },
            { "STRUCTURAL_FREQUENCY", ParameterType.StructuralFrequency },
            { "VELOCITY", ParameterType.StructuralVelocity },
            { "SURFACE_AREA", ParameterType.SurfaceArea },
            { "TEXT", ParameterType.Text },
            { "THERMAL_EXPANSION_COEFFICIENT", ParameterType.ThermalExpansion },
            { "UNIT_WEIGHT", ParameterType.UnitWeight },
            { "URL", ParameterType.URL },
            { "VOLUME", ParameterType.Volume },
            { "WARPING_CONSTANT", ParameterType.WarpingConstant },
            { "WEIGHT", ParameterType.Weight },
            { "WEIGHT_PER_UNIT_LENGTH", ParameterType.WeightPerUnitLength },
            { "WIRE_SIZE", ParameterType.WireSize },
            { "YESNO", ParameterType.YesNo },
            { "MULTILINETEXT", ParameterType.MultilineText },
        };

        private readonly List<string> comments = new List<string>();
        private Encoding encoding;
        private int version = 2;
        private int minVersion = 1;

        private DefinitionFile(string filename)
        {
            Filename = filename;
            Groups = new DefinitionGroups(this);
        }

        internal string Filename { get; }

        public DefinitionGroups Groups { get; }

        /// <summary>
        /// Dispose does nothing in this stub, unlike Revit, where it releases the object. Here the
        /// file needs no closing, because every Create call has already rewritten it on disk.
        /// </summary>
        public void Dispose()
        {
        }

        internal static string TokenOf(ParameterType type)
        {
            foreach (KeyValuePair<string, ParameterType> pair in typeTokens)
                if (pair.Value == type)
                    return pair.Key;
            return "TEXT";
        }

        // Reads the file; a line that does not fit the format makes the file unreadable.
        internal static DefinitionFile Read(string filename)
        {
            var file = new DefinitionFile(filename);
            string[] lines;
            using (var reader = new StreamReader(filename, new UTF8Encoding(false), true))
            {
                lines = reader.ReadToEnd().Replace("\r\n", "\n").Split('\n');
                file.encoding = reader.CurrentEncoding;
            }
            var groupsById = new Dictionary<int, DefinitionGroup>();
            bool meta = false;
            foreach (string line in lines)
            {
                if (line.Length == 0 || line.StartsWith("*"))
                    continue;
                if (line.StartsWith("#"))
                {
                    file.comments.Add(line);
                    continue;
                }
                string[] cells = line.Split('\t');
                switch (cells[0])
                {
                    case "META":
                        file.version = int.Parse(cells[1]);
                        file.minVersion = cells.Length > 2 ? int.Parse(cells[2]) : file.minVersion;
                        meta = true;
                        break;
                    case "GROUP":
                    {
                        var group = new DefinitionGroup(file, int.Parse(cells[1]), cells[2]);
                        groupsById.Add(group.Id, group);
                        file.Groups.groups.Add(group);
                        break;
                    }
                    case "PARAM":
                    {
                        DefinitionGroup group = groupsById[int.Parse(cells[5])];
                        ParameterType type;
                        if (!typeTokens.TryGetValue(cells[3], out type))
                            throw new FormatException("Unknown data type '" + cells[3] + "' in the shared parameter file.");
                        var definition = new ExternalDefinition(cells[2], type, new Guid(cells[1]), group,
                            cells.Length <= 6 || cells[6] != "0", cells.Length > 7 ? cells[7] : "", cells.Length <= 8 || cells[8] != "0");
                        group.Definitions.definitions.Add(definition);
                        break;
                    }
                    default:
                        throw new FormatException("Unexpected line in the shared parameter file: " + line);
                }
            }
            if (!meta)
                throw new FormatException("The shared parameter file has no META line.");
            return file;
        }

        internal void Write()
        {
            var text = new StringBuilder();
            foreach (string comment in comments)
                text.Append(comment).Append("\r\n");
            text.Append("*META\tVERSION\tMINVERSION\r\n");
            text.Append("META\t").Append(version).Append('\t').Append(minVersion).Append("\r\n");
            text.Append("*GROUP\tID\tNAME\r\n");
            foreach (DefinitionGroup group in Groups.groups)
                text.Append("GROUP\t").Append(group.Id).Append('\t').Append(group.Name).Append("\r\n");
            text.Append("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\r\n");
            foreach (DefinitionGroup group in Groups.groups)
                foreach (ExternalDefinition definition in group.Definitions.definitions)
                    text.Append(string.Join("\t", "PARAM", definition.GUID.ToString(), definition.Name, TokenOf(definition.ParameterType), "",
                        group.Id.ToString(), definition.Visible ? "1" : "0", definition.Description, definition.UserModifiable ? "1" : "0")).Append("\r\n");
            File.WriteAllText(Filename, text.ToString(), encoding ?? Encoding.Unicode);
        }
    }

    public class DefinitionGroups : IEnumerable
    {
        private readonly DefinitionFile file;
        internal readonly List<DefinitionGroup> groups = new List<DefinitionGroup>();

        internal DefinitionGroups(DefinitionFile file)
        {
            this.file = file;
        }

        public int Size => groups.Count;

        public bool IsEmpty => groups.Count == 0;

        public DefinitionGroup this[string name] => groups.FirstOrDefault(g => g.Name == name);

        public bool Contains(DefinitionGroup definitionGroup) => groups.Contains(definitionGroup);

        public DefinitionGroup Create(string name)
        {
            if (string.IsNullOrEmpty(name) || this[name] != null)
                throw new Exceptions.ArgumentException("The group name is empty or already used.");
            var group = new DefinitionGroup(file, groups.Count == 0 ? 1 : groups.Max(g => g.Id) + 1, name);
            groups.Add(group);
            file.Write();
            return group;
        }

        public IEnumerator GetEnumerator() => groups.ToList().GetEnumerator();
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, int id, string name)
        {
            Id = id;
            Name = name;
            Definitions = new Definitions(file, this);
        }

        internal int Id { get; }

        public string Name { get; }

        public Definitions Definitions { get; }
    }

    public class Definitions : IEnumerable
    {
        private readonly DefinitionFile file;
        private readonly DefinitionGroup group;
        internal readonly List<ExternalDefinition> definitions = new List<ExternalDefinition>();

        internal Definitions(DefinitionFile file, DefinitionGroup group)
        {
            this.file = file;
            this.group = group;
        }

        public int Size => definitions.Count;

        public bool IsEmpty => definitions.Count == 0;

        public Definition this[string name] => definitions.FirstOrDefault(d => d.Name == name);

        public bool Contains(Definition definition) => definitions.Contains(definition);

        // A definition's name is unique in its group, its GUID in the file.
        public Definition Create(ExternalDefinitionCreationOptions option)
        {
            if (option == null || string.IsNullOrEmpty(option.Name))
                throw new Exceptions.ArgumentException("The definition has no name.");
            if (this[option.Name] != null)
                throw new Exceptions.ArgumentException("The group already has a definition named " + option.Name + ".");
            Guid guid = option.GUID == Guid.Empty ? Guid.NewGuid() : option.GUID;
            if (file.Groups.groups.Any(g => g.Definitions.definitions.Any(d => d.GUID == guid)))
                throw new Exceptions.ArgumentException("The file already has a definition with the GUID " + guid + ".");
            var definition = new ExternalDefinition(option.Name, option.Type, guid, group, option.Visible, option.Description, option.UserModifiable);
            definitions.Add(definition);
            file.Write();
            return definition;
        }

        public IEnumerator GetEnumerator() => definitions.ToList().GetEnumerator();
    }
}
