/*
 * Wraps a definition writer for the shared parameter file, which the constructor obtains from the
 * manager; addParamByName hands each name to it and returns the same object, so several names can
 * be added in one chained expression.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    /// <summary>
    /// Collects shared parameter definitions by name for the shared parameter file.
    /// </summary>
    public class WritingParamDefTransaction : WritingTransaction
    {
        public WritingTransaction_ExternalDefs trans_extDef_v2 = null;

        public WritingParamDefTransaction(UIApplication uiApp)
            : base(uiApp)
        {
            trans_extDef_v2 = SharedParametersManager.WriteExternalDefs(uiApp);
        }

        public WritingParamDefTransaction addParamByName(string sName)
        {
            trans_extDef_v2.AddExternalDefinition(sName);            
            return this;
        }
    }
}
