/*
 * Models shared-parameter groups and parameters and turns them into tab-separated GROUP and PARAM
 * lines for a shared parameter file. GroupEntity.create registers each group in the groupsByName
 * collection of the SharedParametersManager singleton. GroupEntity.getByName and ParamEntity.Group
 * both read that collection, so a group must be created before its parameters are resolved or
 * written. ParamEntity keeps only the group's name and looks up the group entity, and with it the
 * numeric id, at the moment a PARAM line is built. GuidGenerator builds separator-joined keys and
 * can derive a repeatable Guid from the MD5 hash of group name, parameter name and type. The
 * obsolete external-definition members search the shared parameter file that Revit has open, and
 * cache what they find.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    /// <summary>
    /// One named group of shared parameters with a numeric id and a kind. All fields are public and
    /// mutable, and equals compares them by value.
    /// </summary>
    public class GroupEntity
    {
        /// <summary>
        /// Group number that ParamEntity.GetAsSharedParameterFileLine writes as the group column of
        /// each PARAM line. The constructor sets it to 0, so it should hold the group's final
        /// number before PARAM lines are built.
        /// </summary>
        public int id;

        /// <summary>
        /// Key under which create registers the entity and through which ParamEntity.GroupName
        /// refers back to it.
        /// </summary>
        public String sGroupName;

        /// <summary>
        /// The eInvalid initializer is always replaced, because the only constructor assigns
        /// groupType.
        /// </summary>
        public GroupEntity.EGroupType groupType = EGroupType.eInvalid;

        public enum EGroupType
        {
            eInvalid, eLinear, eCustom, eCustomFixedGuid
        };

        /// <summary>
        /// Constructs the group and registers it in the manager singleton under sGroupName, which
        /// makes it visible to getByName and ParamEntity.Group. A group built with the public
        /// constructor instead is not registered, so parameters that name it resolve to null.
        /// </summary>
        public static GroupEntity create(String sGroupName, EGroupType groupType)
        {
            GroupEntity entity = new GroupEntity(sGroupName, groupType);
            SharedParametersManager.getInstance().groupsByName.Add(sGroupName, entity);
            return entity;
        }

        /// <summary>
        /// Starts id at 0 whatever the caller intends; any other number has to be assigned
        /// afterwards.
        /// </summary>
        public GroupEntity(String sGroupName, EGroupType groupType)
        {
            this.sGroupName = sGroupName;
            this.id = 0;
            this.groupType = groupType;
        }

        /// <summary>
        /// Compares id, name (ordinal string equality through ==) and groupType. A null argument
        /// gives false, and the same reference gives true before any field is read. Object.Equals
        /// and GetHashCode are not overridden, so dictionaries, hash sets and == on GroupEntity
        /// still compare by reference.
        /// </summary>
        public bool equals(GroupEntity groupEntity)
        {
            if (groupEntity == null)
            {
                return false;
            }
            if (this == groupEntity)
            {
                return true;
            }
            if (groupEntity == null)
            {
                return false;
            }
            // The id is compared first, so differing ids, e.g. 1 against 2, end the comparison
            // before the strings are touched.
            if (this.id != groupEntity.id)
            {
                return false;
            }
            if (this.sGroupName != groupEntity.sGroupName)
            {
                return false;
            }
            if (this.groupType != groupEntity.groupType)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the registered entity, or null when no group of that name was created, because
        /// TryGetValue leaves ret at null on a miss. Callers must check the result for null.
        /// </summary>
        public static GroupEntity getByName(String sName)
        {
            GroupEntity ret = null;
            SharedParametersManager.getInstance().groupsByName.TryGetValue(sName, out ret);
            return ret;
        }

        /// <summary>
        /// Formats a GROUP line from the id argument, not the id field. For example, id 3 and name
        /// Walls give GROUP, tab, 3, tab, Walls. PARAM lines use group.id, so the number passed
        /// here should equal that field, or the parameters point to another group number.
        /// </summary>
        public String getAsSharedParameterFileLine(int id)
        {
            return String.Format("GROUP\t{0}\t{1}", id, sGroupName);
        }
    }

    /// <summary>
    /// Joins names with SEPARATOR_STRING into lookup keys and hashes the three-part form into a
    /// Guid. The long separator keeps the parts apart, so group A with parameter BC and group AB
    /// with parameter C give different keys.
    /// </summary>
    internal static class GuidGenerator
    {
        /// <summary>
        /// Key made of group and parameter name, e.g. Walls, separator, Height;
        /// getParamNameFromTwoPartKey takes the name back out.
        /// </summary>
        internal static String getKeyTwoPart(String groupName, String paramName)
        {
            return groupName + SEPARATOR_STRING + paramName;
        }

        /// <summary>
        /// Appends the enum member name from ParameterType.ToString(), e.g. Length, so the same
        /// group and name with another type give another key. The text is the same string that
        /// getGuid hashes.
        /// </summary>
        internal static String getKeyThreePart(String groupName, String paramName, ParameterType paramType)
        {
            return groupName + SEPARATOR_STRING + paramName + SEPARATOR_STRING + paramType.ToString();
        }

        /// <summary>
        /// Splits on the whole separator string and returns the second piece. For Walls plus
        /// separator plus Height this is Height, and for a three-part key it is still the parameter
        /// name. A null key throws NullReferenceException from Split.
        /// </summary>
        internal static String getParamNameFromTwoPartKey(String twoPartKey)
        {
            String[] arr = twoPartKey.Split(new String[] { SEPARATOR_STRING }, StringSplitOptions.None);
            // Fewer than two pieces means the separator was not found. The empty string also lands
            // here, because it splits into a single empty piece.
            if (arr.Length < 2)
            {
                return "";
            }
            else
            {
                return arr[1];
            }
        }

        /// <summary>
        /// Changing this constant changes every key and every Guid that getGuid derives, so keys
        /// and Guids stored earlier would no longer match.
        /// </summary>
        internal const String SEPARATOR_STRING = "h67adh238fhnr52hfbg23k7hiad";

        /// <summary>
        /// Derives a repeatable Guid by encoding the three-part key as UTF-8 and hashing it with
        /// MD5 into 16 bytes. Each byte then becomes two lowercase hex digits, giving 32
        /// characters. The same group, name and type always give the same Guid, and a change in any
        /// of them, even in letter case, gives a different one.
        /// </summary>
        internal static Guid getGuid(String sGroupName, String sParamName, ParameterType paramType)
        {
            String sBase = sGroupName + SEPARATOR_STRING + sParamName + SEPARATOR_STRING + paramType.ToString();
            String sGuid = "";
            using (var md5 = MD5.Create())
            {
                byte[] result = md5.ComputeHash(Encoding.UTF8.GetBytes(sBase));
                // The x2 format pads single-digit bytes, e.g. 0x0A becomes 0a, so each byte adds
                // exactly two characters and the text keeps the byte order.
                for (int i = 0; i < 16; i++)
                {
                    sGuid += result[i].ToString("x2");
                }
            }
            if (sGuid.Length < 32)
            {
                return Guid.Empty;
            }

            // Guid's string constructor reads 32 plain hex digits. The resulting Guid prints them
            // in the same order with hyphens after the 8th, 12th, 16th and 20th digit, so its text
            // shows the hash directly.
            Guid guid = new Guid(sGuid);
            return guid;
        }
    }

    /// <summary>
    /// One shared parameter definition: its identity (Guid, name, group name), data type, binding
    /// hints and the built-in group it is shown under. Most setters are private, so those values
    /// come only from the internal constructor. DataType, PreferFamilyBinding and IsUserMappable
    /// can also be changed inside the assembly.
    /// </summary>
    public class ParamEntity
    {
        public Guid Guid { get; private set; }

        public Boolean IsTypeParam { get; private set; } = false;

        public String Name { get; private set; }

        /// <summary>
        /// Selects the data type token that getStringForEnum writes into the PARAM line.
        /// </summary>
        public ParameterType DataType { get; internal set; }

        public Boolean PreferFamilyBinding { get; internal set; } = true;

        /// <summary>
        /// Holds only the group's name; the GroupEntity is looked up when Group is read.
        /// Re-registering a group under this name therefore changes which entity and id a later
        /// line uses.
        /// </summary>
        public String GroupName { get; private set; }

        public String Description { get; private set; }

        public Boolean IsUserMappable { get; internal set; } = true;

        /// <summary>
        /// Has an initializer, no setter and no constructor assignment, so every instance reports
        /// 1.
        /// </summary>
        public int DefaultLevelOfInformation { get; } = 1;

        public BuiltInParameterGroup BuiltInParameterGroup { get; private set; }

        /// <summary>
        /// Negative alignment widths left-align and pad each value, e.g. Name to 40 characters, so
        /// lines printed one after another line up in columns. Longer values are not cut.
        /// </summary>
        public override string ToString() => $"Param Name: {Name,-40}, Guid: {Guid,-40}, Data Type: {DataType,-20}, BuiltInParamGroup: {BuiltInParameterGroup,-20}, Group: {GroupName,-20}";

        [Obsolete("externalDefinition is deprecated since 2020. We now save the external definitions in the writing transaction (v2).")]
        private ExternalDefinition externalDefinition = null;

        [Obsolete("hasExternalDefinition() is deprecated since 2020. We now save the external definitions in the writing transaction (v2).")]
        public Boolean hasExternalDefinition()
        {
            return externalDefinition != null;
        }

        [Obsolete("setExternalDefinition() is deprecated since 2020. We now save the external definitions in the writing transaction (v2).")]
        public void setExternalDefinition(ExternalDefinition extDef)
        {
            this.externalDefinition = extDef;
        }

        [Obsolete("getExternalDefinition() is deprecated since 2020. We now save the external definitions in the writing transaction (v2).")]
        public ExternalDefinition getExternalDefinition()
        {
            if (externalDefinition == null)
            {
                DefinitionFile definitionFile = SharedParametersManager.getInstance().uiApp.Application.OpenSharedParameterFile();
                if (definitionFile == null)
                {
                    return null;
                }
                GroupEntity groupEntity = null;
                SharedParametersManager.getInstance().groupsByName.TryGetValue(GroupName, out groupEntity);
                // Indexes the file's groups by the registered entity's name, so the group must
                // have been created through GroupEntity.create under GroupName.
                DefinitionGroup definitionGroup = definitionFile.Groups[groupEntity.sGroupName];
                if (definitionGroup == null)
                {
                    return null;
                }
                foreach (ExternalDefinition extDef in definitionGroup.Definitions)
                {
                    // Matching is by GUID, not by name, so a definition renamed in the file is
                    // still found; the first match is kept.
                    if (extDef.GUID == Guid)
                    {
                        externalDefinition = extDef;
                        break;
                    }
                }
            }
            return externalDefinition;
        }

        /// <summary>
        /// Internal, so instances are made only within this assembly. The Guid is stored as given
        /// and is not compared with what GuidGenerator.getGuid would derive for the same names.
        /// </summary>
        internal ParamEntity(String groupName, String paramName, String description,
            Guid guid, ParameterType dataType, BuiltInParameterGroup builtInParameterGroup,
            Boolean isTypeParam)
        {
            this.GroupName = groupName;
            this.Name = paramName;
            this.Guid = guid;
            this.DataType = dataType;
            this.Description = description;
            this.IsTypeParam = isTypeParam;
            this.BuiltInParameterGroup = builtInParameterGroup;
        }

        /// <summary>
        /// Looks the group up on every read instead of holding a reference, and returns null when
        /// nothing is registered under GroupName.
        /// </summary>
        public GroupEntity Group
        {
            get
            {
                GroupEntity group = GroupEntity.getByName(this.GroupName);
                return group;
            }
        }

        /// <summary>
        /// Builds one tab-separated PARAM line of nine fields: PARAM, the hyphenated Guid, the
        /// name, the data type token, an empty field, the group's id, 1, the description and 1. For
        /// example, name Height, type Length, group id 2 and description Wall height give PARAM,
        /// guid, Height, LENGTH, empty, 2, 1, Wall height, 1, joined by tabs. The group must be
        /// registered under GroupName, because group.id is read without a null check.
        /// </summary>
        public String GetAsSharedParameterFileLine()
        {
            GroupEntity group = this.Group;
            String[] lineElements = new String[]
            {
                "PARAM",
                Guid.ToString(),
                Name,
                getStringForEnum(DataType),
                "",
                group.id.ToString(),
                "1",
                Description,
                "1"
            };
            // The string array is passed as the params argument list, so element 0 fills {0} and
            // so on. A null Description becomes an empty field.
            return String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}", lineElements);
        }

        /// <summary>
        /// Maps each ParameterType to the data type token of the PARAM line by testing values in
        /// order and returning at the first match. Most tokens repeat the enum name in upper case
        /// with underscores, but several differ, so each mapping is written out rather than derived
        /// from ToString.
        /// </summary>
        private static String getStringForEnum(ParameterType paramType)
        {
            if (paramType == ParameterType.Acceleration)
            {
                return "ACCELERATION";
            }
            if (paramType == ParameterType.Angle)
            {
                return "ANGLE";
            }
            if (paramType == ParameterType.Area)
            {
                return "AREA";
            }
            if (paramType == ParameterType.AreaForce)
            {
                return "AREA_FORCE";
            }
            // AreaForcePerLength is written as AREA_SPRING_COEFFICIENT. ForceLengthPerAngle,
            // ForcePerLength, LinearForceLengthPerAngle and LinearForcePerLength below follow the
            // same spring-coefficient naming.
            if (paramType == ParameterType.AreaForcePerLength)
            {
                return "AREA_SPRING_COEFFICIENT";
            }
            if (paramType == ParameterType.BarDiameter)
            {
                return "BAR_DIAMETER";
            }
            if (paramType == ParameterType.ColorTemperature)
            {
                return "COLOR_TEMPERATURE";
            }
            if (paramType == ParameterType.CrackWidth)
            {
                return "CRACK_WIDTH";
            }
            if (paramType == ParameterType.Currency)
            {
                return "CURRENCY";
            }
            if (paramType == ParameterType.DisplacementDeflection)
            {
                return "DISPLACEMENT/DEFLECTION";
            }
            if (paramType == ParameterType.ElectricalApparentPower)
            {
                return "ELECTRICAL_APPARENT_POWER";
            }
            // The cable tray and conduit sizes lose their Electrical prefix and become
            // CABLETRAY_SIZE and CONDUIT_SIZE.
            if (paramType == ParameterType.ElectricalCableTraySize)
            {
                return "CABLETRAY_SIZE";
            }
            if (paramType == ParameterType.ElectricalConduitSize)
            {
                return "CONDUIT_SIZE";
            }
            if (paramType == ParameterType.ElectricalCurrent)
            {
                return "ELECTRICAL_CURRENT";
            }
            if (paramType == ParameterType.ElectricalDemandFactor)
            {
                return "ELECTRICAL_DEMAND_FACTOR";
            }
            if (paramType == ParameterType.ElectricalEfficacy)
            {
                return "ELECTRICAL_EFFICACY";
            }
            if (paramType == ParameterType.ElectricalFrequency)
            {
                return "ELECTRICAL_FREQUENCY";
            }
            if (paramType == ParameterType.ElectricalIlluminance)
            {
                return "ELECTRICAL_ILLUMINANCE";
            }
            if (paramType == ParameterType.ElectricalLuminance)
            {
                return "ELECTRICAL_LUMINANCE";
            }
            if (paramType == ParameterType.ElectricalLuminousFlux)
            {
                return "ELECTRICAL_LUMINOUS_FLUX";
            }
            if (paramType == ParameterType.ElectricalLuminousIntensity)
            {
                return "ELECTRICAL_LUMINOUS_INTENSITY";
            }
            if (paramType == ParameterType.ElectricalPotential)
            {
                return "ELECTRICAL_POTENTIAL";
            }
            if (paramType == ParameterType.ElectricalPower)
            {
                return "ELECTRICAL_POWER";
            }
            if (paramType == ParameterType.ElectricalPowerDensity)
            {
                return "ELECTRICAL_POWER_DENSITY";
            }
            if (paramType == ParameterType.ElectricalResistivity)
            {
                return "ELECTRICAL_RESISTIVITY";
            }
            if (paramType == ParameterType.ElectricalTemperature)
            {
                return "ELECTRICAL_TEMPERATURE";
            }
            if (paramType == ParameterType.ElectricalWattage)
            {
                return "ELECTRICAL_WATTAGE";
            }
            if (paramType == ParameterType.Energy)
            {
                return "ENERGY";
            }
            // Some tokens drop the word break of the enum name, e.g. FamilyType becomes FAMILYTYPE
            // and FixtureUnit becomes FIXTUREUNIT.
            if (paramType == ParameterType.FamilyType)
            {
                return "FAMILYTYPE";
            }
            if (paramType == ParameterType.FixtureUnit)
            {
                return "FIXTUREUNIT";
            }
            if (paramType == ParameterType.Force)
            {
                return "FORCE";
            }
            if (paramType == ParameterType.ForceLengthPerAngle)
            {
                return "ROTATIONAL_POINT_SPRING_COEFFICIENT";
            }
            if (paramType == ParameterType.ForcePerLength)
            {
                return "POINT_SPRING_COEFFICIENT";
            }
            // HVACAirflow becomes HVAC_AIR_FLOW with an extra underscore, unlike
            // HVAC_AIRFLOW_DENSITY just after it.
            if (paramType == ParameterType.HVACAirflow)
            {
                return "HVAC_AIR_FLOW";
            }
            if (paramType == ParameterType.HVACAirflowDensity)
            {
                return "HVAC_AIRFLOW_DENSITY";
            }
            if (paramType == ParameterType.HVACAirflowDividedByCoolingLoad)
            {
                return "HVAC_AIRFLOW_DIVIDED_BY_COOLING_LOAD";
            }
            if (paramType == ParameterType.HVACAirflowDividedByVolume)
            {
                return "HVAC_AIRFLOW_DIVIDED_BY_VOLUME";
            }
            if (paramType == ParameterType.HVACAreaDividedByCoolingLoad)
            {
                return "HVAC_AREA_DIVIDED_BY_COOLING_LOAD";
            }
            if (paramType == ParameterType.HVACAreaDividedByHeatingLoad)
            {
                return "HVAC_AREA_DIVIDED_BY_HEATING_LOAD";
            }
            if (paramType == ParameterType.HVACCoefficientOfHeatTransfer)
            {
                return "HVAC_COEFFICIENT_OF_HEAT_TRANSFER";
            }
            if (paramType == ParameterType.HVACCoolingLoad)
            {
                return "HVAC_COOLING_LOAD";
            }
            if (paramType == ParameterType.HVACCoolingLoadDividedByArea)
            {
                return "HVAC_COOLING_LOAD_DIVIDED_BY_AREA";
            }
            if (paramType == ParameterType.HVACCoolingLoadDividedByVolume)
            {
                return "HVAC_COOLING_LOAD_DIVIDED_BY_VOLUME";
            }
            if (paramType == ParameterType.HVACCrossSection)
            {
                return "HVAC_CROSS_SECTION";
            }
            if (paramType == ParameterType.HVACDensity)
            {
                return "HVAC_DENSITY";
            }
            if (paramType == ParameterType.HVACDuctInsulationThickness)
            {
                return "HVAC_DUCT_INSULATION_THICKNESS";
            }
            if (paramType == ParameterType.HVACDuctLiningThickness)
            {
                return "HVAC_DUCT_LINING_THICKNESS";
            }
            if (paramType == ParameterType.HVACDuctSize)
            {
                return "HVAC_DUCT_SIZE";
            }
            if (paramType == ParameterType.HVACEnergy)
            {
                return "HVAC_ENERGY";
            }
            if (paramType == ParameterType.HVACFactor)
            {
                return "HVAC_FACTOR";
            }
            if (paramType == ParameterType.HVACFriction)
            {
                return "HVAC_FRICTION";
            }
            if (paramType == ParameterType.HVACHeatGain)
            {
                return "HVAC_HEAT_GAIN";
            }
            if (paramType == ParameterType.HVACHeatingLoad)
            {
                return "HVAC_HEATING_LOAD";
            }
            if (paramType == ParameterType.HVACHeatingLoadDividedByArea)
            {
                return "HVAC_HEATING_LOAD_DIVIDED_BY_AREA";
            }
            if (paramType == ParameterType.HVACHeatingLoadDividedByVolume)
            {
                return "HVAC_HEATING_LOAD_DIVIDED_BY_VOLUME";
            }
            // Permeability, SpecificHeat, SpecificHeatOfVaporization and ThermalConductivity have
            // no HVAC prefix in the enum but get one in the token, e.g. HVAC_PERMEABILITY.
            if (paramType == ParameterType.Permeability)
            {
                return "HVAC_PERMEABILITY";
            }
            if (paramType == ParameterType.HVACPower)
            {
                return "HVAC_POWER";
            }
            if (paramType == ParameterType.HVACPowerDensity)
            {
                return "HVAC_POWER_DENSITY";
            }
            if (paramType == ParameterType.HVACPressure)
            {
                return "HVAC_PRESSURE";
            }
            if (paramType == ParameterType.HVACRoughness)
            {
                return "HVAC_ROUGHNESS";
            }
            if (paramType == ParameterType.HVACSlope)
            {
                return "HVAC_SLOPE";
            }
            if (paramType == ParameterType.SpecificHeat)
            {
                return "HVAC_SPECIFIC_HEAT";
            }
            if (paramType == ParameterType.SpecificHeatOfVaporization)
            {
                return "HVAC_SPECIFIC_HEAT_OF_VAPORIZATION";
            }
            if (paramType == ParameterType.HVACTemperature)
            {
                return "HVAC_TEMPERATURE";
            }
            if (paramType == ParameterType.HVACTemperatureDifference)
            {
                return "HVAC_TEMPERATURE_DIFFERENCE";
            }
            if (paramType == ParameterType.ThermalConductivity)
            {
                return "HVAC_THERMAL_CONDUCTIVITY";
            }
            if (paramType == ParameterType.HVACThermalMass)
            {
                return "HVAC_THERMAL_MASS";
            }
            if (paramType == ParameterType.HVACThermalResistance)
            {
                return "HVAC_THERMAL_RESISTANCE";
            }
            if (paramType == ParameterType.HVACVelocity)
            {
                return "HVAC_VELOCITY";
            }
            if (paramType == ParameterType.HVACViscosity)
            {
                return "HVAC_VISCOSITY";
            }
            if (paramType == ParameterType.Image)
            {
                return "IMAGE";
            }
            if (paramType == ParameterType.Integer)
            {
                return "INTEGER";
            }
            if (paramType == ParameterType.Length)
            {
                return "LENGTH";
            }
            if (paramType == ParameterType.LinearForce)
            {
                return "LINEAR_FORCE";
            }
            if (paramType == ParameterType.LinearForceLengthPerAngle)
            {
                return "ROTATIONAL_LINEAR_SPRING_COEFFICIENT";
            }
            if (paramType == ParameterType.LinearForcePerLength)
            {
                return "LINEAR_SPRING_COEFFICIENT";
            }
            if (paramType == ParameterType.LinearMoment)
            {
                return "LINEAR_MOMENT";
            }
            if (paramType == ParameterType.LoadClassification)
            {
                return "LOADCLASSIFICATION";
            }
            if (paramType == ParameterType.Mass)
            {
                return "MASS";
            }
            if (paramType == ParameterType.MassDensity)
            {
                return "MASS_DENSITY";
            }
            if (paramType == ParameterType.MassPerUnitArea)
            {
                return "MASS_PER_UNIT_AREA";
            }
            if (paramType == ParameterType.MassPerUnitLength)
            {
                return "MASS_PER_UNIT_LENGTH";
            }
            if (paramType == ParameterType.Material)
            {
                return "MATERIAL";
            }
            if (paramType == ParameterType.Moment)
            {
                return "MOMENT";
            }
            if (paramType == ParameterType.MomentOfInertia)
            {
                return "MOMENT_OF_INERTIA";
            }
            if (paramType == ParameterType.Number)
            {
                return "NUMBER";
            }
            // NumberOfPoles is shortened to NOOFPOLES, in the same run-together style as
            // LOADCLASSIFICATION above.
            if (paramType == ParameterType.NumberOfPoles)
            {
                return "NOOFPOLES";
            }
            if (paramType == ParameterType.Period)
            {
                return "PERIOD";
            }
            if (paramType == ParameterType.PipeDimension)
            {
                return "PIPE_DIMENSION";
            }
            if (paramType == ParameterType.PipeMass)
            {
                return "PIPE_MASS";
            }
            if (paramType == ParameterType.PipeMassPerUnitLength)
            {
                return "PIPE_MASS_PER_UNIT_LENGTH";
            }
            if (paramType == ParameterType.PipeInsulationThickness)
            {
                return "PIPE_INSUlATION_THICKNESS";
            }
            if (paramType == ParameterType.PipeSize)
            {
                return "PIPE_SIZE";
            }
            if (paramType == ParameterType.PipingDensity)
            {
                return "PIPING_DENSITY";
            }
            if (paramType == ParameterType.PipingFlow)
            {
                return "PIPING_FLOW";
            }
            if (paramType == ParameterType.PipingFriction)
            {
                return "PIPING_FRICTION";
            }
            if (paramType == ParameterType.PipingPressure)
            {
                return "PIPING_PRESSURE";
            }
            if (paramType == ParameterType.PipingRoughness)
            {
                return "PIPING_ROUGHNESS";
            }
            if (paramType == ParameterType.PipingSlope)
            {
                return "PIPING_SLOPE";
            }
            if (paramType == ParameterType.PipingTemperature)
            {
                return "PIPING_TEMPERATURE";
            }
            if (paramType == ParameterType.PipingVelocity)
            {
                return "PIPING_VELOCITY";
            }
            if (paramType == ParameterType.PipingViscosity)
            {
                return "PIPING_VISCOSITY";
            }
            if (paramType == ParameterType.PipingVolume)
            {
                return "PIPING_VOLUME";
            }
            if (paramType == ParameterType.Pulsation)
            {
                return "PULSATION";
            }
            if (paramType == ParameterType.ReinforcementArea)
            {
                return "REINFORCEMENT_AREA";
            }
            if (paramType == ParameterType.ReinforcementAreaPerUnitLength)
            {
                return "REINFORCEMENT_AREA_PER_UNIT_LENGTH";
            }
            if (paramType == ParameterType.ReinforcementCover)
            {
                return "REINFORCEMENT_COVER";
            }
            if (paramType == ParameterType.ReinforcementLength)
            {
                return "REINFORCEMENT_LENGTH";
            }
            if (paramType == ParameterType.ReinforcementSpacing)
            {
                return "REINFORCEMENT_SPACING";
            }
            if (paramType == ParameterType.ReinforcementVolume)
            {
                return "REINFORCEMENT_VOLUME";
            }
            if (paramType == ParameterType.Rotation)
            {
                return "ROTATION";
            }
            if (paramType == ParameterType.SectionArea)
            {
                return "SECTION_AREA";
            }
            if (paramType == ParameterType.SectionDimension)
            {
                return "SECTION_DIMENSION";
            }
            if (paramType == ParameterType.SectionModulus)
            {
                return "SECTION_MODULUS";
            }
            if (paramType == ParameterType.SectionProperty)
            {
                return "SECTION_PROPERTY";
            }
            if (paramType == ParameterType.Slope)
            {
                return "SLOPE";
            }
            if (paramType == ParameterType.Stress)
            {
                return "STRESS";
            }
            if (paramType == ParameterType.StructuralFrequency)
            {
                return "STRUCTURAL_FREQUENCY";
            }
            // StructuralVelocity is written as plain VELOCITY, while HVACVelocity and
            // PipingVelocity keep their prefixes.
            if (paramType == ParameterType.StructuralVelocity)
            {
                return "VELOCITY";
            }
            if (paramType == ParameterType.SurfaceArea)
            {
                return "SURFACE_AREA";
            }
            if (paramType == ParameterType.Text)
            {
                return "TEXT";
            }
            if (paramType == ParameterType.ThermalExpansion)
            {
                return "THERMAL_EXPANSION_COEFFICIENT";
            }
            if (paramType == ParameterType.UnitWeight)
            {
                return "UNIT_WEIGHT";
            }
            if (paramType == ParameterType.URL)
            {
                return "URL";
            }
            if (paramType == ParameterType.Volume)
            {
                return "VOLUME";
            }
            if (paramType == ParameterType.WarpingConstant)
            {
                return "WARPING_CONSTANT";
            }
            if (paramType == ParameterType.Weight)
            {
                return "WEIGHT";
            }
            if (paramType == ParameterType.WeightPerUnitLength)
            {
                return "WEIGHT_PER_UNIT_LENGTH";
            }
            if (paramType == ParameterType.WireSize)
            {
                return "WIRE_SIZE";
            }
            if (paramType == ParameterType.YesNo)
            {
                return "YESNO";
            }
            if (paramType == ParameterType.MultilineText)
            {
                return "MULTILINETEXT";
            }
            // Any type not listed above falls through to MULTILINETEXT, the same token as
            // MultilineText. The method therefore always returns a token and never throws for an
            // unmapped type.
            return "MULTILINETEXT";
        }
    }
}
