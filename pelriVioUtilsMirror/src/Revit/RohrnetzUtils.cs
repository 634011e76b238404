/*
 * Keeps, for each building-services discipline, a map from family names to tec-ins names in the
 * document's extensible storage. registerFamilyWithTecInsName reads the stored string for that
 * discipline and parses it into a dictionary. It then inserts or overwrites one entry and
 * serializes the whole map back. Entries are stored as "family;name|||", with keys sorted.
 */
using System;
using System.Collections.Generic;
using pelriVio.UtilsMirror.Revit.DataStorage;
using static pelriVio.UtilsMirror.Revit.DataStorage.ExtensibleStorageManager;
using System.Linq;

namespace pelriVio.UtilsMirror.Revit
{
    public class RohrnetzUtils
    {
        public enum BlocknameMap
        {
            Invalid = -1,
            PELRIVIO_BLOCKNAMEMAP_HZ,//Heizung: space heating
            PELRIVIO_BLOCKNAMEMAP_TW,//Trinkwasser: potable water
            PELRIVIO_BLOCKNAMEMAP_AW,//Abwasser: waste water
            PELRIVIO_BLOCKNAMEMAP_LU,//Lüftung: ventilation
            PELRIVIO_BLOCKNAMEMAP_GS,//Gasleitung: gas line
            PELRIVIO_BLOCKNAMEMAP_KU,//Kälteleitung: cooling
        };

        /// <summary>
        /// Invalid and any value not listed fall back to eGeneral storage.
        /// </summary>
        private static EProjectStorage getStorage(BlocknameMap blocknameMap)
        {
            switch (blocknameMap)
            {
                case BlocknameMap.PELRIVIO_BLOCKNAMEMAP_HZ:
                    return EProjectStorage.eHeating;
                case BlocknameMap.PELRIVIO_BLOCKNAMEMAP_TW:
                    return EProjectStorage.ePotableWater;
                case BlocknameMap.PELRIVIO_BLOCKNAMEMAP_AW:
                    return EProjectStorage.eWasteWater;
                case BlocknameMap.PELRIVIO_BLOCKNAMEMAP_LU:
                    return EProjectStorage.eVentilation;
                case BlocknameMap.PELRIVIO_BLOCKNAMEMAP_GS:
                    return EProjectStorage.eGas;
                case BlocknameMap.PELRIVIO_BLOCKNAMEMAP_KU:
                    return EProjectStorage.eCooling;
            }
            return EProjectStorage.eGeneral;

        }

        private static Dictionary<string, string> parseStringToMap(string sMap)
        {
            Dictionary<string, string> datatable = new Dictionary<string, string>();
            string[] separatorS = { "|||" };
            string[] entries = sMap.Split(separatorS, StringSplitOptions.RemoveEmptyEntries);
            foreach (string entry in entries)
            {
                // Splitting at the last ';' lets family names contain ';'; e.g. "A;B;x" yields key
                // "A;B" and value "x". Entries without ';' are dropped, and for a repeated key the
                // first entry wins.
                int slPos = entry.LastIndexOf(';');
                if (slPos < 0) { continue; }
                string familyName = entry.Substring(0, slPos);
                string tecInsName = entry.Substring(slPos + 1);
                if (datatable.ContainsKey(familyName)) { continue; }
                datatable.Add(familyName, tecInsName);
            }
            return datatable;
        }

        private static string serializeMapToString(Dictionary<string, string> mpFamilyNameToTecInsName)
        {
            string sMap = "";
            // Sorting by key gives the same string for the same map whatever the insertion order;
            // the trailing "|||" is discarded again by RemoveEmptyEntries when parsing.
            foreach (KeyValuePair<string, string> entry in mpFamilyNameToTecInsName.OrderBy(e => e.Key))
            {
                sMap = sMap + entry.Key + ";" + entry.Value + @"|||";
            }
            return sMap;
        }

        public static void registerFamilyWithTecInsName(
            Autodesk.Revit.DB.Document doc,
            BlocknameMap blocknameMap,
            string familyName,
            string tecInsName)
        {
            // Stripping the entry separator keeps both names from splitting the stored string; a
            // name that was only "|||" becomes empty, and the call returns without writing.
            familyName = familyName.Replace("|||", ""); tecInsName = tecInsName.Replace("|||", "");
            string anAttributeName = blocknameMap.ToString();
            if (string.IsNullOrEmpty(anAttributeName) || string.IsNullOrEmpty(familyName) || string.IsNullOrEmpty(tecInsName)) return;
            string stringKey = blocknameMap.ToString();
            EProjectStorage storage = getStorage(blocknameMap);
            // A missing stored value is treated as an empty map.
            string storedMapS = ExtensibleStorageManager.getStringFromDocument(doc, storage, stringKey) ?? string.Empty;
            Dictionary<string, string> mpFamilyNameToTecInsName = parseStringToMap(storedMapS);
            if (!mpFamilyNameToTecInsName.ContainsKey(familyName))
                mpFamilyNameToTecInsName.Add(familyName, tecInsName);
            else
                mpFamilyNameToTecInsName[familyName] = tecInsName;
            string newMapS = serializeMapToString(mpFamilyNameToTecInsName);
            // The full merged map is written under the same name it was read from, since
            // anAttributeName and stringKey are both the enum name.
            ExtensibleStorageManager.appendToDocument(doc, storage, anAttributeName, newMapS);
        }
    }
}
