/*
 * Collects the settings needed to create a Revit family: the template kind, category, part type,
 * parameter values and a bit set of options. The constructor puts sentinel values into the
 * template, category and part type so that IsValid stays false until all three are replaced.
 */
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace ZenvoTra.ModelCreator
{
    #region FamilyCreatorEntity
    public class FamilyCreatorEntity
    {
        public enum EFamilyTemplate
        {
            Undefined = 0,
            WorkplaneBased = 1,
            FaceBased = 2,
            LineBased = 3,
            CircuitBased = 4
        }
        public EFamilyTemplate familyTemplate;

        public BuiltInCategory builtInCategory;          // e.g. BuiltInCategory.OST_PipeAccessory, OST_MechanicalEquipment
        public PartType partType;                        // e.g. PartType.JunctionBranch, PartType.JunctionElbow, PartType.JunctionTee, PartType.DuctAccessoryMeasurementSensorPitotTube

        public Dictionary<BuiltInParameter, string> builtInParameters; // e.g. BuiltInParameter.RBS_DUCT_PRESSURE_LOSS_ZETA_PARAM, BuiltInParameter.RBS_FLOW_PARAM --> wird nicht geprueft, da grosse Anzahl

        public FamilyCreatorEntity()
        {
            familyTemplate = EFamilyTemplate.Undefined;

            builtInCategory = BuiltInCategory.INVALID; // Kein valider Default-Wert
            // Casting -1 to PartType serves as the "not set" marker that IsValid compares against.
            partType = (PartType)(-1);

            builtInParameters = new Dictionary<BuiltInParameter, string>();
        }

        public bool IsValid
        {
            get
            {
                // Only the template, category and part type are checked; builtInParameters and
                // linearOptions do not affect the result.
                return familyTemplate != EFamilyTemplate.Undefined && builtInCategory != BuiltInCategory.INVALID && partType != (PartType)(-1);
            }
        }

         public enum ELinearOptions  // Binaries are summed
        {
            eNoOptions = 0,                                       // ENTER EMPTY IN LIN
            eOptionCenterOnOnlyConnector = 1,                     // DUCT_CENTER_OFFSET_FROM_ONLY_CONNECTOR
            eOptionSetRoomCalculationPointDownwards = 2,          // SET_DROP_DOWN_POS_ROOM_CALCULATION_POINT
            eOptionSetRoomCalculationPointOpposingConnector = 4,  // SET_ROOM_CALCULATION_POINT_OPPOSING_CONNECTOR
            eOption4 = 8,

            // Add new LiNear-Options as powers of two
        }

        /// <summary>
        /// This holds the sum of the ELinearOptions values. For example, 5 means
        /// eOptionCenterOnOnlyConnector (1) plus eOptionSetRoomCalculationPointOpposingConnector
        /// (4).
        /// </summary>
        public int linearOptions;

        /// <summary>
        /// This tests one bit of linearOptions. With linearOptions 5, option 4 gives 5 &amp; 4 = 4,
        /// so true, while option 2 gives 5 &amp; 2 = 0, so false. Passing eNoOptions always returns
        /// false.
        /// </summary>
        public bool IsOptionSet(ELinearOptions linearOption) { return (linearOptions & (int)linearOption) > 0; }
    }
    #endregion
}
