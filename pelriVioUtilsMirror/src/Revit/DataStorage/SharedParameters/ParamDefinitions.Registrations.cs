/*
 * Registers the liNear shared parameters through addParam, from the static constructor, each with
 * its parameter group, its name, the ParameterType that fixes its unit, the built-in group it is
 * shown under and a last flag. Product data, rooms and apartments take their names from ELinParams
 * through nameof, so a renamed enum member renames its parameter; the building-analysis,
 * ventilation and IFC names are literals and stay as written. All entries but the IFC
 * classification pass BuiltInParameterGroup.INVALID; that one goes under PG_IFC.
 */
using Autodesk.Revit.DB;
using ParamGroups = pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamDefs.ParamGroups;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    public static partial class ParamDefinitions
    {
        /// <summary>
        /// Registriert die liNear-Parameter, die der Code beim Namen nennt: ELinParams, die Namen der
        /// Gebäudeanalyse (MappingFileMigration, DefaultMappings), den Luftvolumenstrom und die
        /// IFC-Klassifizierung. Läuft vor jedem Zugriff auf die Register.
        /// </summary>
        static ParamDefinitions()
        {
            // Produktdaten
            addParam(ParamGroups.LINEAR_PRODUCT_DATA, nameof(ELinParams.LIN_ARTICLE_NUMBER), ParameterType.Text, BuiltInParameterGroup.INVALID, false);
            // nameof yields the member's bare name, so this entry is registered as
            // "LIN_DIMENSIONS_DESCRIPTION", exactly as the enum spells it.
            addParam(ParamGroups.LINEAR_PRODUCT_DATA, nameof(ELinParams.LIN_DIMENSIONS_DESCRIPTION), ParameterType.Text, BuiltInParameterGroup.INVALID, false);
            addParam(ParamGroups.LINEAR_PRODUCT_DATA, nameof(ELinParams.LIN_SHORT_DESCRIPTION), ParameterType.Text, BuiltInParameterGroup.INVALID, false);
            addParam(ParamGroups.LINEAR_PRODUCT_DATA, nameof(ELinParams.LIN_LONG_DESCRIPTION), ParameterType.Text, BuiltInParameterGroup.INVALID, false);
            addParam(ParamGroups.LINEAR_PRODUCT_DATA, nameof(ELinParams.LIN_MANUFACTURER), ParameterType.Text, BuiltInParameterGroup.INVALID, false);
            // The manufacturer URL and the product URL are the two URL-typed parameters here; all
            // other product data is Text except the YesNo flange entry.
            addParam(ParamGroups.LINEAR_PRODUCT_DATA, nameof(ELinParams.LIN_MANUFACTURER_URL), ParameterType.URL, BuiltInParameterGroup.INVALID, false);
            addParam(ParamGroups.LINEAR_PRODUCT_DATA, nameof(ELinParams.LIN_EAN_GTIN), ParameterType.Text, BuiltInParameterGroup.INVALID, false);
            addParam(ParamGroups.LINEAR_PRODUCT_DATA, nameof(ELinParams.LIN_STLB), ParameterType.Text, BuiltInParameterGroup.INVALID, false);
            addParam(ParamGroups.LINEAR_PRODUCT_DATA, nameof(ELinParams.LIN_PRODUCT_URL), ParameterType.URL, BuiltInParameterGroup.INVALID, false);
            // The only registration whose last argument is true; every other call passes false.
            addParam(ParamGroups.LINEAR_PRODUCT_DATA, nameof(ELinParams.LIN_TYPE_HAS_FLANGES), ParameterType.YesNo, BuiltInParameterGroup.INVALID, true);

            // Räume und Wohnungen
            addParam(ParamGroups.LINEAR_BUILDING, nameof(ELinParams.LIN_ROOM_NAME), ParameterType.Text, BuiltInParameterGroup.INVALID, false);
            // Room and apartment data share the LINEAR_BUILDING group with the building-analysis
            // parameters that follow.
            addParam(ParamGroups.LINEAR_BUILDING, nameof(ELinParams.LIN_ROOM_NUMBER), ParameterType.Text, BuiltInParameterGroup.INVALID, false);
            addParam(ParamGroups.LINEAR_BUILDING, nameof(ELinParams.LIN_APARTMENT_NAME), ParameterType.Text, BuiltInParameterGroup.INVALID, false);
            addParam(ParamGroups.LINEAR_BUILDING, nameof(ELinParams.LIN_APARTMENT_NUMBER), ParameterType.Text, BuiltInParameterGroup.INVALID, false);

            // Gebäudeanalyse
            addParam(ParamGroups.LINEAR_BUILDING, "LIN_BA_ROOM_TYPE", ParameterType.Text, BuiltInParameterGroup.INVALID, false);
            // Design temperatures use HVACTemperature and the design loads HVACPower, so Revit
            // stores and converts their values as those unit kinds rather than as plain numbers.
            addParam(ParamGroups.LINEAR_BUILDING, "LIN_BA_DESIGN_HEATING_TEMPERATURE", ParameterType.HVACTemperature, BuiltInParameterGroup.INVALID, false);
            addParam(ParamGroups.LINEAR_BUILDING, "LIN_BA_DESIGN_COOLING_TEMPERATURE", ParameterType.HVACTemperature, BuiltInParameterGroup.INVALID, false);
            addParam(ParamGroups.LINEAR_BUILDING, "LIN_BA_DESIGN_HEATING_LOAD", ParameterType.HVACPower, BuiltInParameterGroup.INVALID, false);
            addParam(ParamGroups.LINEAR_BUILDING, "LIN_BA_DESIGN_COOLING_LOAD", ParameterType.HVACPower, BuiltInParameterGroup.INVALID, false);
            addParam(ParamGroups.LINEAR_BUILDING, "LIN_BA_MECHANICAL_SUPPLY_AIR_TEMPERATURE", ParameterType.HVACTemperature, BuiltInParameterGroup.INVALID, false);
            addParam(ParamGroups.LINEAR_BUILDING, "LIN_BA_INFILTRATION_SUPPLY_AIR_TEMPERATURE", ParameterType.HVACTemperature, BuiltInParameterGroup.INVALID, false);
            // Infiltration and overflow flow rates are HVACAirflow, the same type as
            // LIN_VE_AIRFLOWRATE in the ventilation group.
            addParam(ParamGroups.LINEAR_BUILDING, "LIN_BA_INFILTRATION_SUPPLY_AIR_FLOWRATE", ParameterType.HVACAirflow, BuiltInParameterGroup.INVALID, false);
            addParam(ParamGroups.LINEAR_BUILDING, "LIN_BA_OVERFLOW_SUPPLY_AIR_TEMPERATURE", ParameterType.HVACTemperature, BuiltInParameterGroup.INVALID, false);
            addParam(ParamGroups.LINEAR_BUILDING, "LIN_BA_OVERFLOW_SUPPLY_AIR_FLOWRATE", ParameterType.HVACAirflow, BuiltInParameterGroup.INVALID, false);
            // U-value and thermal bridge correction both use HVACCoefficientOfHeatTransfer, so
            // both are held in the same unit.
            addParam(ParamGroups.LINEAR_BUILDING, "LIN_BA_U_VALUE", ParameterType.HVACCoefficientOfHeatTransfer, BuiltInParameterGroup.INVALID, false);
            addParam(ParamGroups.LINEAR_BUILDING, "LIN_BA_THERMAL_BRIDGE_CORRECTION", ParameterType.HVACCoefficientOfHeatTransfer, BuiltInParameterGroup.INVALID, false);

            // Lüftung
            addParam(ParamGroups.LINEAR_LUFTKANAL, "LIN_VE_AIRFLOWRATE", ParameterType.HVACAirflow, BuiltInParameterGroup.INVALID, false);

            // IFC (abgebildet auf IfcExportAs, s. DefaultMappings)
            addParam(ParamGroups.LINEAR_COMMON, "LIN_CLASSIFICATION_IFC", ParameterType.Text, BuiltInParameterGroup.PG_IFC, false);
        }
    }
}
