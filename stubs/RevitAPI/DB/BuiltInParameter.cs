// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
namespace Autodesk.Revit.DB
{
    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_TYPE_COMMENTS = -1000001,
        ALL_MODEL_MANUFACTURER = -1010108, // ModelCreator sets these two by their numbers
        ALL_MODEL_MODEL = -1010109,
        CONNECTOR_DIAMETER = -1000002,
        CONNECTOR_RADIUS = -1000003,
        RBS_DUCT_FLOW_DIRECTION_PARAM = -1000004,
        FABRICATION_ATT_ELEM_ID_PARAM = -1000005,
        FABRICATION_HOSTID_PARAM = -1000006,
        FAMILY_CONTENT_PART_TYPE = -1114206, // ModelCreator also sets it by this number
        FAMILY_ELEM_VISIBILITY_TYPE = -1000008,
        MATERIAL_ID_PARAM = -1000025,
        OMNICLASS_CODE = -1000009,
        OMNICLASS_DESCRIPTION = -1000010,
        RBS_CURVE_HEIGHT_PARAM = -1000011,
        RBS_CURVE_WIDTH_PARAM = -1000012,
        RBS_DUCT_PRESSURE_LOSS_ZETA_PARAM = -1000013,
        RBS_FLOW_PARAM = -1000014,
        RBS_PIPE_FLOW_DIRECTION_PARAM = -1000015,
        ROOM_COOLING_LOAD = -1000016,
        ROOM_DESIGN_COOLING_TEMPERATURE = -1000017,
        ROOM_DESIGN_HEATING_TEMPERATURE = -1000018,
        ROOM_HEATING_LOAD = -1000019,
        ROOM_INFILTRATION_SUPPLY_AIR_FLOW = -1000020,
        ROOM_NAME = -1000021,
        ROOM_NUMBER = -1000022,
        VIEW_PHASE = -1000024,
    }

    public enum BuiltInParameterGroup
    {
        INVALID = -1,
        PG_IFC = -5000001,
    }
}
