using pelriVio.UtilsMirror.Revit.StringUtils;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.Revit.Logging;
using pelriVio.UtilsMirror.General.Enums;
using pelriVio.UtilsMirror.DataStorage.OrderedTextFile;
using pelriVio.UtilsMirror.Revit.Files;
using Autodesk.Revit.DB.IFC;
using pelriVio.UtilsMirror.DataStorage.ExtensibleStorage;
using pelriVio.UtilsMirror.Revit.DataStorage.ExtensibleStorage;
using pelriVio.UtilsMirror.General.PrimitiveUtils;
using Autodesk.Revit.UI.Selection;
using pelriVio.UtilsMirror.Revit.Families;
using pelriVio.UtilsMirror.Revit.DB.BasicTypes;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.Dump;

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
            // The result of this call is discarded, so this path also returns false.
            if (this is WritingParamDefTransaction) {
                (this as WritingParamDefTransaction).submit();
            }
            else if (this is WritingParamTransaction) {
                if ((this as WritingParamTransaction).trans_ele_v2 != null) return (this as WritingParamTransaction).trans_ele_v2.Submit(leaveItemCount: false);
                if ((this as WritingParamTransaction).trans_intDef_v2 != null) return (this as WritingParamTransaction).trans_intDef_v2.Submit(resetAfterSubmit: true);
                
            }
            return false;
        }
    }
}
