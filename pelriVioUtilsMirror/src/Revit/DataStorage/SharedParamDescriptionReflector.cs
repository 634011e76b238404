using System;
using System.IO;

namespace pelriVio.UtilsMirror.Revit.DataStorage
{
    /// <summary>
    /// Liest die Beschreibung eines Shared Parameters (Spalte DESCRIPTION seiner PARAM-Zeile) aus
    /// der liNear-Shared-Parameter-Datei.
    /// </summary>
    internal static class SharedParamDescriptionReflector
    {
        /// <summary>
        /// Returns "" when the file, the parameter or its description is missing.
        /// </summary>
        internal static string getDescription(string sParamName)
        {
            try
            {
                string sFile = SharedParametersManager.getLinearSharedParamsDefFilePath();
                if (!File.Exists(sFile)) return "";
                int iName = -1, iDescription = -1;
                foreach (string sLine in File.ReadAllLines(sFile))
                {
                    string[] columns = sLine.Split('\t');
                    if (columns[0] == "*PARAM")
                    {
                        iName = Array.IndexOf(columns, "NAME");
                        iDescription = Array.IndexOf(columns, "DESCRIPTION");
                    }
                    else if (columns[0] == "PARAM" && iName > 0 && iDescription > 0 && columns.Length > iDescription && columns[iName] == sParamName)
                        return columns[iDescription];
                }
            }
            catch (Exception)
            {
            }
            return "";
        }
    }
}
