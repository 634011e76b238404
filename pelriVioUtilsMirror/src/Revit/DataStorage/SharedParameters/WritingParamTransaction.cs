/*
 * Routes parameter writes to one of two writers chosen by the constructor: a writer of values for
 * elements, or a writer of internal definitions for a document. Each add method checks the element
 * writer first, then the definition writer, and returns the same object for chaining. If neither
 * writer is set, an add call does nothing.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    /// <summary>
    /// Exactly one target is set per constructor: either values are written to one element, or
    /// internal definitions are written to a document.
    /// </summary>
    public class WritingParamTransaction : WritingTransaction
    {
        public WritingTransaction_ToElement trans_ele_v2 = null;
        public WritingTransaction_InternalDefs trans_intDef_v2 = null;
        /// <summary>
        /// Set only by the element constructor; in definition mode it stays null, and it is never
        /// read there because the element writer is null too.
        /// </summary>
        private ElementId elemId = null;

        /// <summary>
        /// Writes values to a single element; every added parameter goes to that element's id.
        /// </summary>
        public WritingParamTransaction(UIApplication uiApp, Autodesk.Revit.DB.Element elementToStoreDataTo)
            : base(uiApp, elementToStoreDataTo)
        {
            // The id is captured once here, so every later add targets this element, whatever
            // element the caller works with afterwards.
            elemId = elementToStoreDataTo.Id;
            trans_ele_v2 = SharedParametersManager.WriteToElements(uiApp);
        }

        public WritingParamTransaction(UIApplication uiApp, Document documentToWriteInternalDefinitionsTo)
            : base(uiApp, documentToWriteInternalDefinitionsTo)
        {
            // The same document is given to the base class and to the definition writer.
            trans_intDef_v2 = SharedParametersManager.WriteInternalDefs(uiApp, documentToWriteInternalDefinitionsTo); 
        }

        public WritingParamTransaction addParamByEnum(ELinParams eParam, string sValue, General.Enums.EUnit eUnit = General.Enums.EUnit.eUnitText)
        {
            // In element mode parameters are created when missing; in definition mode the value
            // argument is ignored.
            if (trans_ele_v2 != null) trans_ele_v2.AddParam(elemId, eParam.ToString(), sValue, eUnit, WritingTransaction_v2.ECreationMode.eCreate, WritingTransaction_v2.ETypeOrInstance.eDefault);
            else if (trans_intDef_v2 != null) trans_intDef_v2.AddParam(eParam, eUnit, WritingTransaction_v2.ETypeOrInstance.eDefault);
            return this;
        }

        /// <summary>
        /// Same routing as addParamByEnum, but the parameter is looked up by a free name instead of
        /// an enum's text.
        /// </summary>
        public WritingParamTransaction addParamByName(string sName, string sValue, General.Enums.EUnit eUnit = General.Enums.EUnit.eUnitText)
        {
            if (trans_ele_v2 != null) trans_ele_v2.AddParam(elemId, sName, sValue, eUnit, WritingTransaction_v2.ECreationMode.eCreate, WritingTransaction_v2.ETypeOrInstance.eDefault);
            else if (trans_intDef_v2 != null) trans_intDef_v2.AddParam(sName, eUnit, WritingTransaction_v2.ETypeOrInstance.eDefault);
            return this;
        }

        /// <summary>
        /// In element mode the Guid, parameter type and group travel along with the value and
        /// eCreate, so a missing parameter can be made with exactly this definition; in definition
        /// mode the same details are passed without the value.
        /// </summary>
        public WritingParamTransaction addParamByName(string sName, string sValue, System.Guid guid, Autodesk.Revit.DB.ParameterType paramType, Autodesk.Revit.DB.BuiltInParameterGroup builtInParameterGroup, General.Enums.EUnit eUnit)
        {
            if (trans_ele_v2 != null) trans_ele_v2.AddParam(elemId, sName, sValue, guid, paramType, builtInParameterGroup, eUnit, WritingTransaction_v2.ECreationMode.eCreate, WritingTransaction_v2.ETypeOrInstance.eDefault);
            else if (trans_intDef_v2 != null) trans_intDef_v2.AddParam(sName, guid, paramType, builtInParameterGroup, eUnit, WritingTransaction_v2.ETypeOrInstance.eDefault);
            return this;
        }

        /// <summary>
        /// The element writer still targets the stored elemId, not the element that owns p.
        /// </summary>
        public WritingParamTransaction addParam(Parameter p)
        {
            if (trans_ele_v2 != null) trans_ele_v2.AddParam(elemId, p, WritingTransaction_v2.ECreationMode.eCreate, WritingTransaction_v2.ETypeOrInstance.eDefault);
            else if (trans_intDef_v2 != null) trans_intDef_v2.AddParam(p, WritingTransaction_v2.ETypeOrInstance.eDefault);
            return this;
        }
    }
}
