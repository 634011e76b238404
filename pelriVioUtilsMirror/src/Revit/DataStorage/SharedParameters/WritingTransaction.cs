/*
 * Gives every writing transaction one submit call: it checks the object's runtime subclass and
 * hands off to the inner v2 transaction that subclass holds, returning that result.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.General.Enums;
using Autodesk.Revit.DB.IFC;
using pelriVio.UtilsMirror.General.PrimitiveUtils;
using Autodesk.Revit.UI.Selection;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    public class WritingTransaction
    {
        #region Constructors
        public WritingTransaction(UIApplication uiApp) { }
        public WritingTransaction(UIApplication uiApp, Element elementToStoreDataTo) { }
        public WritingTransaction(UIApplication uiApp, Document familyDocument) { }
        #endregion

        //Submit() Template
        public bool submit()
        {
            // A definition transaction hands on to its external definitions and returns their result.
            if (this is WritingParamDefTransaction) {
                return (this as WritingParamDefTransaction).trans_extDef_v2.Submit();
            }
            else if (this is WritingParamTransaction) {
                // The element transaction wins; when it is set, an internal-definition transaction
                // on the same object is not submitted by this call.
                if ((this as WritingParamTransaction).trans_ele_v2 != null) return (this as WritingParamTransaction).trans_ele_v2.Submit(leaveItemCount: false);
                // Reached only without an element transaction; this submit asks for a reset
                // afterwards.
                if ((this as WritingParamTransaction).trans_intDef_v2 != null) return (this as WritingParamTransaction).trans_intDef_v2.Submit(resetAfterSubmit: true);
                
            }
            // Other subclasses, and a parameter transaction holding neither inner transaction,
            // report false.
            return false;
        }
    }
}
