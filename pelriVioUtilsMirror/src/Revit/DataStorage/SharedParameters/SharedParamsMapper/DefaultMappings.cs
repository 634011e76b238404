using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper
{
    /// <summary>
    /// This class contains definitions of default mappings.
    /// </summary>
    public static class DefaultMappings
    {
        /// <summary>
        /// Default name-to-built-in-parameter table. It matches the built-in cases in
        /// GetDefaultMappings, which do not read it.
        /// </summary>
        private static Dictionary<string, BuiltInParameter> defaultsDict = new Dictionary<string, BuiltInParameter>
        {
            { "LIN_ROOM_NAME", BuiltInParameter.ROOM_NAME },
            { "LIN_ROOM_NUMBER", BuiltInParameter.ROOM_NUMBER },
            { "LIN_BA_DESIGN_HEATING_TEMPERATURE", BuiltInParameter.ROOM_DESIGN_HEATING_TEMPERATURE },
            { "LIN_BA_DESIGN_COOLING_TEMPERATURE", BuiltInParameter.ROOM_DESIGN_COOLING_TEMPERATURE },
            { "LIN_BA_DESIGN_HEATING_LOAD", BuiltInParameter.ROOM_HEATING_LOAD },
            { "LIN_BA_DESIGN_COOLING_LOAD", BuiltInParameter.ROOM_COOLING_LOAD },
            { "LIN_BA_INFILTRATION_SUPPLY_AIR_FLOWRATE", BuiltInParameter.ROOM_INFILTRATION_SUPPLY_AIR_FLOW }
        };

        /// <summary>
        /// Gets mappings that can be generated for the entity.
        /// This is the entity itself, preceded by a Revit default mapping where one exists.
        /// As an example, the ROOM_NAME parameter has a default mapping to the Revit-Internal parameter Id for ROOM_NAME. 
        /// </summary>
        /// <param name="entity">The paramentity to generate the mappings for</param>
        /// <returns></returns>
        public static IEnumerable<ParameterDefinition> GetDefaultMappings(ParamEntity entity)
        {
            var name = entity.Name;

            switch (name)
            {
                case "LIN_ROOM_NAME":
                    yield return new ParameterDefinition(BuiltInParameter.ROOM_NAME);
                    break;

                case "LIN_ROOM_NUMBER":
                    yield return new ParameterDefinition(BuiltInParameter.ROOM_NUMBER);
                    break;

                case "LIN_BA_DESIGN_HEATING_TEMPERATURE":
                    yield return new ParameterDefinition(BuiltInParameter.ROOM_DESIGN_HEATING_TEMPERATURE);
                    break;

                case "LIN_BA_DESIGN_COOLING_TEMPERATURE":
                    yield return new ParameterDefinition(BuiltInParameter.ROOM_DESIGN_COOLING_TEMPERATURE);
                    break;

                case "LIN_BA_DESIGN_HEATING_LOAD":
                    yield return new ParameterDefinition(BuiltInParameter.ROOM_HEATING_LOAD);
                    break;

                case "LIN_BA_DESIGN_COOLING_LOAD":
                    yield return new ParameterDefinition(BuiltInParameter.ROOM_COOLING_LOAD);
                    break;

                case "LIN_BA_INFILTRATION_SUPPLY_AIR_FLOWRATE":
                    yield return new ParameterDefinition(BuiltInParameter.ROOM_INFILTRATION_SUPPLY_AIR_FLOW);
                    break;
                // IFC classification maps only to the two IFC export parameters. yield break skips
                // the entity itself.
                case "LIN_CLASSIFICATION_IFC":
                    yield return new ParameterDefinition("IFC", "IfcExportAs[Type]", "158072f2-668a-4f50-ad27-f74384061856", ParameterDefinitionType.SharedParameterCreate);
                    yield return new ParameterDefinition("IFC", "IfcExportAs", "a3e2f9a7-f184-4d16-80e7-349181e17d3d", ParameterDefinitionType.SharedParameterWrite);
                    yield break;
            }

            yield return new ParameterDefinition(entity);
        }

        /// <summary>
        /// Checks if the provided mapping is the default mapping. This is either the liNear only mapping or, if the linear Attribute is provided, the default mapping.
        /// </summary>
        /// <param name="mapping">The mapping to check</param>
        /// <returns></returns>
        public static bool IsDefault(MultiParameterMapping mapping)
        {
            // An empty mapping, or one whose name is not registered, counts as default.
            if (mapping.Mappings.Count == 0) return true;
            var protoEntity = ParamDefinitions.GetParamEntityByName(mapping.OriginalName);
            if (protoEntity == null) return true;
            var defaultMapping = GetDefaultMappings(protoEntity).Select(o => o.Id);

            // Setting a level of information always makes the mapping non-default, even when the
            // ids match.
            return !mapping.LevelOfInformation.HasValue && mapping.Mappings.Select(n => n.Id).SequenceEqual(defaultMapping);
        }
    }
}
