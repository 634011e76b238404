using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit
{
    /// <summary>
    /// Answers Revit when a family being loaded is already in the document: whether it is loaded
    /// over the existing one, and whether its parameter values overwrite those in the document.
    /// </summary>
    public class FamilyLoadOptions : IFamilyLoadOptions
    {
        private bool bOverwriteFamily;
        private bool bOverwriteParameterValues;

        public FamilyLoadOptions(bool bOverwriteFamily, bool bOverwriteParameterValues)
        {
            this.bOverwriteFamily = bOverwriteFamily;
            this.bOverwriteParameterValues = bOverwriteParameterValues;
        }

        public bool OnFamilyFound(bool familyInUse, out bool overwriteParameterValues)
        {
            overwriteParameterValues = bOverwriteParameterValues;
            return bOverwriteFamily;
        }
    }
}
