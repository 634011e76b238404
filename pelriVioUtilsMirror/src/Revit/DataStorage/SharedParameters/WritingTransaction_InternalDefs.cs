/*
 * Builds a WritingTransaction_v2 in internal-definitions mode aimed at one family document, where
 * chained AddParam calls or ViaProNode queue parameters for it. The constructor stores the
 * document and sets the invalid state when it is not a modifiable family document. Each AddParam
 * overload then checks bInvalidTarget and bInvalidState and returns this without queuing, so a
 * chain on an unusable target does nothing and raises nothing. The name and enum overloads funnel
 * into the overload taking GUID, type and group, while the Parameter overload builds its entry
 * from an existing parameter.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ZenvoTra.telreTor;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters;
using DefFileSwitcher = pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParametersManagerUtils.DefFileSwitcher;
using pelriVio.UtilsMirror.General.Enums;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    public class WritingTransaction_InternalDefs : WritingTransaction_v2
    {
        public WritingTransaction_InternalDefs(UIApplication uiApp, Document familyDoc) : base(uiApp)
        {
            curFamilyDocument = familyDoc;
            // The mode and data structure below are still set after an invalid document, so the
            // object is fully built; the AddParam overloads return early instead.
            if (!familyDoc.IsFamilyDocument || !familyDoc.IsModifiable)
                setInvalidState();

            curWritingMode = EWritingMode.eInternalDefs;
            data = new WritingTransactionDataStructure(this);
        }

        /// <summary>
        /// Forwards with Guid.Empty, ParameterType.Invalid and BuiltInParameterGroup.INVALID, so
        /// only the name, unit and type-or-instance choice come from the caller; the unit defaults
        /// to text.
        /// </summary>
        public WritingTransaction_InternalDefs AddParam(
            string sName,
            EUnit eUnit = EUnit.eUnitText,
            ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault)
        {
            if (bInvalidTarget || bInvalidState)
                return this;
            return AddParam(
                sName, 
                Guid.Empty,
                ParameterType.Invalid,
                BuiltInParameterGroup.INVALID,
                eUnit,
                eTypeOrInstance);
        }
        /// <summary>
        /// Each lower-case addParam forwards its arguments unchanged to the matching AddParam
        /// overload.
        /// </summary>
        [Obsolete("Deprecated since 2020. Please use AddParam() instead.")]
        public WritingTransaction_InternalDefs addParam(
    string sName,
    EUnit eUnit = EUnit.eUnitText,
    ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault)
            => AddParam(sName, eUnit, eTypeOrInstance);

        /// <summary>
        /// Same as the string overload, with the name taken from the enum member through ToString;
        /// a member X becomes the name "X".
        /// </summary>
        public WritingTransaction_InternalDefs AddParam(
            ELinParams param,
            EUnit eUnit = EUnit.eUnitText,
            ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault)
        {
            if (bInvalidTarget || bInvalidState)
                return this;
            return AddParam(
                param.ToString(),
                Guid.Empty,
                ParameterType.Invalid,
                BuiltInParameterGroup.INVALID,
                eUnit,
                eTypeOrInstance);
        }
        [Obsolete("Deprecated since 2020. Please use AddParam() instead.")]
        public WritingTransaction_InternalDefs addParam(
    ELinParams param,
    EUnit eUnit = EUnit.eUnitText,
    ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault)
            => AddParam(param, eUnit, eTypeOrInstance);

        /// <summary>
        /// Builds the entry under the THIRD_PARTY group with ECreationMode.eCreate and queues it
        /// through appendParamToBeWritten_InternalDefs only when ParamToBeWritten does not report
        /// it invalid. An invalid entry is dropped without error. Compared with the
        /// external-definitions path, it passes "0" instead of an empty string and false instead of
        /// true as the last argument.
        /// </summary>
        public WritingTransaction_InternalDefs AddParam(
            string sName, 
            Guid guid, 
            ParameterType paramType, 
            BuiltInParameterGroup builtInParameterGroup, 
            EUnit eUnit,
            ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault)
        {
            if (bInvalidTarget || bInvalidState)
                return this;

            var ptbw = new ParamToBeWritten(
                                        this, 
                                        SharedParamDefs.ParamGroups.THIRD_PARTY,
                                        sName,
                                        "0",
                                        guid,
                                        paramType,
                                        builtInParameterGroup,
                                        "",
                                        eUnit,
                                        eTypeOrInstance,
                                        ECreationMode.eCreate,
                                        true,
                                        false);
            if (!ptbw.IsInvalid)
                data.appendParamToBeWritten_InternalDefs(ptbw);

            return this;
        }
        [Obsolete("Deprecated since 2020. Please use AddParam() instead.")]
        public WritingTransaction_InternalDefs addParam(
    string sName,
    Guid guid,
    ParameterType paramType,
    BuiltInParameterGroup builtInParameterGroup,
    EUnit eUnit,
    ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault)
            => AddParam(sName, guid, paramType, builtInParameterGroup, eUnit, eTypeOrInstance);

        /// <summary>
        /// Takes the name and settings from an existing Parameter instead of separate arguments;
        /// the eTypeOrInstance given here is passed to ParamToBeWritten alongside it.
        /// </summary>
        public WritingTransaction_InternalDefs AddParam(
            Parameter p,
            ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault)
        {
            if (bInvalidTarget || bInvalidState)
                return this;

            var ptbw = new ParamToBeWritten(this, p, ECreationMode.eCreate, eTypeOrInstance);
            if (!ptbw.IsInvalid)
                data.appendParamToBeWritten_InternalDefs(ptbw);

            return this;
        }
        [Obsolete("Deprecated since 2020. Please use AddParam() instead.")]
        public WritingTransaction_InternalDefs addParam(
    Parameter p,
    ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault)
            => AddParam(p, eTypeOrInstance);

        /// <summary>
        /// Hands the node and both filters to viaProNodeInternal and returns this. Unlike the
        /// AddParam overloads, it checks no invalid-state flags itself, and onlyThoseParameterNames
        /// defaults to null.
        /// </summary>
        public WritingTransaction_InternalDefs ViaProNode(ProNode sharedParamsProNode, bool dontWriteLinParams = false, IList<string> onlyThoseParameterNames = null)
        {
            viaProNodeInternal(sharedParamsProNode, dontWriteLinParams, onlyThoseParameterNames);
            return this;
        }
        /// <summary>
        /// Lower-case alias that forwards all three arguments unchanged to ViaProNode.
        /// </summary>
        [Obsolete("Deprecated since 2020. Please use ViaProNode() instead.")]
        public WritingTransaction_InternalDefs viaProNode(ProNode sharedParamsProNode, bool dontWriteLinParams = false, IList<string> onlyThoseParameterNames = null)
            => ViaProNode(sharedParamsProNode, dontWriteLinParams, onlyThoseParameterNames);

    }




}
