/*
 * Carries legacy building-analysis parameter names stored in a document's extensible storage over
 * into a MappingFile. The file version is raised first. Then, if the document's gather flag is
 * non-zero, each legacy key that holds a name adds a definition at the front of its registered
 * counterpart's mapping entry. A name that differs from the registered one becomes a write mapping
 * in the liNear_Migrated group, reusing the GUID of a same-named shared parameter when the
 * document has one. A matching name puts the registered entity itself first and drops its later
 * duplicate.
 */
using Autodesk.Revit.DB;


using System.Collections.Generic;

using System.Linq;





namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper

{
    public static class MappingFileMigration

    {

        internal static string MigrationGroupName => "liNear_Migrated";



        internal static void MigrateBuildingAnalyseMappings(Document doc, MappingFile mappingFile)

        {

            // Runs before the flag check, so the version is raised even when nothing is migrated.
            if (mappingFile.Version< MappingFile.CurrentVersion)

                mappingFile.Version = MappingFile.CurrentVersion;



            var gatherFlag = ExtensibleStorageManager.getIntFromDocument(doc, "GE_OPTION_GATHER_USER_DEFINED_PARAMETERS");



            if (gatherFlag == 0) // nothing to migrate

                return;



            // Item1 is the storage key that holds a parameter name, Item2 the registered parameter
            // whose mapping entry receives it.
            var mapping = new List<(string, string, bool)>()

            {

                ("GE_ROOM_TYPE_PARAM_NAME", "LIN_BA_ROOM_TYPE", true),

                ("GE_SPACE_GROUPING_NUMBER_PARAM_NAME", "LIN_APARTMENT_NUMBER", true),

                ("GE_SPACE_GROUPING_PARAM_NAME", "LIN_APARTMENT_NAME", true),

                ("GE_SETPOINT_HEATING_PARAM_NAME", "LIN_BA_DESIGN_HEATING_TEMPERATURE", true),

                ("GE_SETPOINT_COOLING_PARAM_NAME", "LIN_BA_DESIGN_COOLING_TEMPERATURE", true),



                ("GE_HEATING_LOAD_PARAM_NAME", "LIN_BA_DESIGN_HEATING_LOAD", true),

                ("GE_COOLING_LOAD_PARAM_NAME", "LIN_BA_DESIGN_COOLING_LOAD", true),



                ("GE_SUPPLY_AIR_TEMPERATURE_AHU", "LIN_BA_MECHANICAL_SUPPLY_AIR_TEMPERATURE", true),

                ("GE_SUPPLY_AIR_TEMPERATURE_INFILTRATION", "LIN_BA_INFILTRATION_SUPPLY_AIR_TEMPERATURE", true),

                ("GE_SUPPLY_AIRFLOW_INFILTRATION", "LIN_BA_INFILTRATION_SUPPLY_AIR_FLOWRATE", true),

                ("GE_SUPPLY_AIR_TEMPERATURE_OVERFLOW", "LIN_BA_OVERFLOW_SUPPLY_AIR_TEMPERATURE", true),

                ("GE_SUPPLY_AIRFLOW_OVERFLOW", "LIN_BA_OVERFLOW_SUPPLY_AIR_FLOWRATE", true),



                ("GE_UVALUE_PARAM_NAME", "LIN_BA_U_VALUE", false),

                ("GE_THERMAL_BRIDGE_CORRECTION_PARAM_NAME", "LIN_BA_THERMAL_BRIDGE_CORRECTION", false)

            };

            

            // ToDictionary throws if two mappings share an OriginalName, and the indexer below
            // throws KeyNotFoundException when the file has no entry for a target name.
            var originalNames = mappingFile.Mappings.ToDictionary(v => v.OriginalName, v => v);

            // Grouping by name and keeping the first element lets several shared parameters with
            // one name exist without making ToDictionary throw.
            var existentSharedParameter = new FilteredElementCollector(doc).OfClass(typeof(SharedParameterElement))

                .OfType<SharedParameterElement>().GroupBy(e => e.Name)

                .ToDictionary(e => e.Key, e => e.First());



            foreach (var values in mapping)

            {

                var originalValue = ExtensibleStorageManager.getStringFromDocument(doc, values.Item1);

                if (string.IsNullOrEmpty(originalValue))

                    continue;



                var mappingEntry = originalNames[values.Item2];

                var sharedParameter = ParamDefinitions.GetParamEntityByName(values.Item2);



                if (originalValue != sharedParameter.Name)

                {

                    // A document parameter with the stored name contributes its GUID; otherwise
                    // the definition is built from the registered entity's data type.
                    if(existentSharedParameter.TryGetValue(originalValue, out var param))

                        mappingEntry.Mappings.Insert(0, new ParameterDefinition(MigrationGroupName, originalValue, param.GuidValue.ToString(), ParameterDefinitionType.SharedParameterWrite));

                    else

                        mappingEntry.Mappings.Insert(0, new ParameterDefinition(MigrationGroupName, originalValue, sharedParameter.DataType, ParameterDefinitionType.SharedParameterWrite));

                }

                else

                {

                    mappingEntry.Mappings.Insert(0, new ParameterDefinition(sharedParameter));



                    // Searching from index 1 skips the definition just inserted. For example,
                    // [Entity, Room] becomes [Entity, Entity, Room], the copy at index 1 is found
                    // by name and removed, and [Entity, Room] is left.
                    var defaultIndex = mappingEntry.Mappings.FindIndex(1, (ParameterDefinition m) => m.Name == sharedParameter.Name);

                    if (defaultIndex > 0)

                        mappingEntry.Mappings.RemoveAt(defaultIndex);

                }

            }





        }

    }

}
