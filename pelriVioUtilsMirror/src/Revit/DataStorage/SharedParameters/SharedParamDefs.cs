/*
 * Names the shared parameter groups and rebuilds the manager's group registry from them.
 * initParameterGroups clears groupsByName on the SharedParametersManager instance and then calls
 * GroupEntity.create once per name: ten groups as eLinear and THIRD_PARTY as the only eCustom
 * group.
 */
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    public class SharedParamDefs
    {
        #region Erstelle Shared Paramgruppen
        /// <summary>
        /// Erstellt alle Paramgruppen neu.
        /// </summary>
        public static void initParameterGroups()
        {
            var sparams = SharedParametersManager.getInstance();

            // Clearing first means a repeated call starts from an empty groupsByName.
            sparams.groupsByName.Clear();

            // Shared Param Gruppen erstellen
            GroupEntity.create(ParamGroups.LINEAR_COMMON, GroupEntity.EGroupType.eLinear);
            GroupEntity.create(ParamGroups.LINEAR_PRODUCT_DATA, GroupEntity.EGroupType.eLinear);
            GroupEntity.create(ParamGroups.LINEAR_HEIZUNG, GroupEntity.EGroupType.eLinear);
            GroupEntity.create(ParamGroups.LINEAR_KAELTE, GroupEntity.EGroupType.eLinear);
            GroupEntity.create(ParamGroups.LINEAR_TRINKWASSER, GroupEntity.EGroupType.eLinear);
            GroupEntity.create(ParamGroups.LINEAR_ABWASSER, GroupEntity.EGroupType.eLinear);
            GroupEntity.create(ParamGroups.LINEAR_GAS, GroupEntity.EGroupType.eLinear);
            GroupEntity.create(ParamGroups.LINEAR_LUFTKANAL, GroupEntity.EGroupType.eLinear);
            GroupEntity.create(ParamGroups.LINEAR_BUILDING, GroupEntity.EGroupType.eLinear);
            GroupEntity.create(ParamGroups.LINEAR_VOID_PLANNING, GroupEntity.EGroupType.eLinear);
            // THIRD_PARTY is also the group ParamToBeWritten assigns when it copies a parameter
            // from Revit.
            GroupEntity.create(ParamGroups.THIRD_PARTY, GroupEntity.EGroupType.eCustom);
        }

        public class ParamGroups
        {
            /// <summary>
            /// INVALID is the empty string; it is not among the groups created above, and
            /// ParamToBeWritten rejects blank group names.
            /// </summary>
            public static string INVALID = "";
            public static string THIRD_PARTY = "liNear_ThirdParty";
            public static string LINEAR_COMMON = "liNear_Common";
            public static string LINEAR_PRODUCT_DATA = "liNear_ProductData";
            public static string LINEAR_HEIZUNG = "liNear_Heating";
            public static string LINEAR_KAELTE = "liNear_Cooling";
            public static string LINEAR_TRINKWASSER = "liNear_Potable";
            public static string LINEAR_ABWASSER = "liNear_Waste";
            public static string LINEAR_GAS = "liNear_Gas";
            public static string LINEAR_LUFTKANAL = "liNear_Ventilation";
            public static string LINEAR_BUILDING = "liNear_Building";
            public static string LINEAR_VOID_PLANNING = "liNear_VoidPlanning";
        }


        #endregion


    }
}
