/*
 * Builds a WritingTransaction_v2 in external-definitions mode, where chained AddExternalDefinition
 * calls queue parameters by name into the data structure created in the constructor.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.General.Enums;
using ZenvoTra.telreTor;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    public class WritingTransaction_ExternalDefs : WritingTransaction_v2
    {

        public WritingTransaction_ExternalDefs(UIApplication uiApp) : base(uiApp)
        {
            curWritingMode = EWritingMode.eExternalDefs;
            data = new WritingTransactionDataStructure(this);
        }

        /// <summary>
        /// The name must resolve through GetParamEntityByNameCaseInsensitive, or the call throws
        /// ArgumentOutOfRangeException. Only the name is supplied: the other string arguments are
        /// empty, the GUID is Guid.Empty, and type and group are Invalid. The entry is appended
        /// only when ParamToBeWritten does not mark it invalid, and this is returned so calls can
        /// be chained.
        /// </summary>
        public WritingTransaction_ExternalDefs AddExternalDefinition(string sParamName)
        {
            var paramEntity = ParamDefinitions.GetParamEntityByNameCaseInsensitive(sParamName);
            if (paramEntity == null)
                throw new ArgumentOutOfRangeException("sParamName", "sParamName does not exist inside ParamNameMapper.cs");
            var ptbw = new ParamToBeWritten(
                                        this,
                                        SharedParamDefs.ParamGroups.THIRD_PARTY,
                                        sParamName,
                                        "",
                                        Guid.Empty,
                                        ParameterType.Invalid,
                                        BuiltInParameterGroup.INVALID,
                                        "",
                                        EUnit.eUnitRevitInternal,
                                        ETypeOrInstance.eDefault,
                                        ECreationMode.eCreate,
                                        true,
                                        true);
            if (!ptbw.IsInvalid)
                data.appendParamToBeWritten_ExternalDefs(ptbw);
            return this;
        }
        /// <summary>
        /// Lower-case alias that forwards its argument unchanged to AddExternalDefinition.
        /// </summary>
        [Obsolete("Deprecated since 2020. Please use AddExternalDefinition() instead.")]

        public WritingTransaction_ExternalDefs addExternalDefinition(string sParamName)
            => AddExternalDefinition(sParamName);
    }


}
