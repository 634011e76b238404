/*
 * Keeps a static registry of shared-parameter entities, indexed three ways: by exact name, by
 * lowercased name and by GUID. The private addParam overloads build a ParamEntity and reject it if
 * its name (ignoring case) or its GUID is already registered. Otherwise they add it to all three
 * dictionaries together, so every lookup sees the same set. The public getters read these
 * dictionaries and return null when nothing matches.
 */
using pelriVio.UtilsMirror.General;
using pelriVio.UtilsMirror.General.Enums;
using System;
using System.Collections.Generic;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    public static partial class ParamDefinitions
    {

        #region Static fields & properties
        /// <summary>
        /// Holds the same entities as the two maps below; Keys and Entities expose this map's
        /// contents.
        /// </summary>
        internal static Dictionary<string, ParamEntity> paramEntitiesByName = new Dictionary<string, ParamEntity>();
        private static Dictionary<string, ParamEntity> paramEntitiesByNameLower = new Dictionary<string, ParamEntity>();
        private static Dictionary<Guid, ParamEntity> paramEntitiesByGuid = new Dictionary<Guid, ParamEntity>();
        public static IReadOnlyCollection<string> Keys => paramEntitiesByName.Keys;
        public static IReadOnlyCollection<ParamEntity> Entities => paramEntitiesByName.Values;
        #endregion

        public static ParamEntity GetParamEntityByName(string in_sName)
        {
            ParamEntity paramEntity;
            // TryGetValue leaves paramEntity null on a miss, so callers get null rather than an
            // exception; a null name still throws.
            paramEntitiesByName.TryGetValue(in_sName, out paramEntity);
            return paramEntity;
        }

        public static ParamEntity GetParamEntityByNameCaseInsensitive(string in_sName)
        {
            ParamEntity paramEntity;
            // Lowercasing the query matches the lowercased keys stored by addParam, so "Width" and
            // "WIDTH" find the same entity.
            paramEntitiesByNameLower.TryGetValue(in_sName.ToLower(), out paramEntity);
            return paramEntity;
        }

        public static ParamEntity GetParamEntityByGuid(Guid in_guid)
        {
            ParamEntity paramEntity;
            paramEntitiesByGuid.TryGetValue(in_guid, out paramEntity);
            return paramEntity;
        }

        #region AddParams
        /// <summary>
        /// Uses the caller's GUID. The duplicate check runs before the description lookup, and a
        /// duplicate returns null without changing any map.
        /// </summary>
        private static ParamEntity addParam(string groupName, string name, Guid guid, Autodesk.Revit.DB.ParameterType dataType, Autodesk.Revit.DB.BuiltInParameterGroup builtInGroup, bool isTypeParam)
        {
            //Prüfen, ob param schonmal vorkam:
            if (IsAlreadyInserted(name, guid)) return null;

            //Description herausfinden
            string sDescription = SharedParametersManager.getSharedParamDescription(name);
            //Entität erstellen und zu Dicts hinzufügen
            ParamEntity paramEntity = new ParamEntity(groupName, name, sDescription, guid, dataType, builtInGroup, isTypeParam);
            paramEntitiesByName.Add(name, paramEntity);
            paramEntitiesByNameLower.Add(name.ToLower(), paramEntity);
            paramEntitiesByGuid.Add(guid, paramEntity);
            return paramEntity;
        }

        /// <summary>
        /// Derives the GUID from group, name and data type. Any exception, including the one thrown
        /// for an empty GUID, is caught and yields null.
        /// </summary>
        private static ParamEntity addParam(string groupName, string name, Autodesk.Revit.DB.ParameterType dataType, Autodesk.Revit.DB.BuiltInParameterGroup builtInGroup, bool typeParam)
        {
            try
            {
                //Description herausfinden
                string sDescription = SharedParametersManager.getSharedParamDescription(name);
                //Guid herausfinden:
                Guid guid = GuidGenerator.getGuid(groupName, name, dataType);
                if (guid == Guid.Empty) throw new Exception("GUID generation failed");

                //Entität erstellen und zu Dicts hinzufügen
                ParamEntity paramEntity = new ParamEntity(groupName, name, sDescription, guid, dataType, builtInGroup, typeParam);

                //Prüfen, ob param schonmal vorkam:
                if (IsAlreadyInserted(name, paramEntity.Guid)) return null;

                paramEntitiesByName.Add(name, paramEntity);
                paramEntitiesByNameLower.Add(name.ToLower(), paramEntity);
                paramEntitiesByGuid.Add(paramEntity.Guid, paramEntity);
                return paramEntity;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        //Ist Param schon in einem der drei drin?
        private static bool IsAlreadyInserted(string sParamName, Guid guid)
        {
            // A match on either key counts, so a new name that reuses a registered GUID is
            // rejected too.
            if (paramEntitiesByNameLower.ContainsKey(sParamName.ToLower()))
            {
                return true;
            }
            else if (paramEntitiesByGuid.ContainsKey(guid))
            {
                return true;
            }
            else
                return false;
        }
        #endregion
    }
}
