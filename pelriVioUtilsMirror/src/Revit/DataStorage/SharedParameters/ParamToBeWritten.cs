/*
 * Holds one parameter value queued for writing by a WritingTransaction_v2, together with the
 * definition it resolves to. Both constructors end in init, which checks the group and name and
 * then binds the request to one of two entities. A name found case-insensitively among the
 * registered definitions binds liNearParamEntity. Any other name binds a custom entity, keyed by
 * GUID in the transaction's uniqueCustomParameters, so a custom parameter seen twice in one
 * transaction shares one entity. Failed checks are logged and set IsInvalid instead of throwing,
 * and the passthrough properties read from whichever entity init bound, falling back to fixed
 * values when none was.
 */
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.General.Enums;
using pelriVio.UtilsMirror.General.PrimitiveUtils;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper;
using System;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    class ParamToBeWritten
    {
        public bool ParamWasMapped = false;
        /// <summary>
        /// Set only by init when a check fails; an invalid instance still exists and may have no
        /// entity bound, so callers need to test this flag.
        /// </summary>
        public bool IsInvalid { get; private set; } = false;

        //Parameter Definition Quelle
        public ParamEntity liNearParamEntity = null;
        /// <summary>
        /// Set by init only for names that are not registered; init never sets both this and
        /// liNearParamEntity.
        /// </summary>
        public ParamEntity customParamEntity = null;

        //target for writing operation
        public Autodesk.Revit.DB.Parameter targetInstanceParam = null;
        
        //Parameter zum schreiben
        public ExternalDefinition extDef = null;
        //String
        public string sValue = null;
        //double
        public EUnit? eUnit = null;

        public WritingTransaction_v2.ECreationMode creationMode = WritingTransaction_v2.ECreationMode.eCreate;
        /// <summary>
        /// Starts as eDefault; init replaces eDefault with eType or eInstance whenever an entity
        /// was bound.
        /// </summary>
        public WritingTransaction_v2.ETypeOrInstance typeOrInstanceParameter = WritingTransaction_v2.ETypeOrInstance.eDefault;

        /// <summary>
        /// Stays true for custom parameters; only a registered entity overrides it, with its own
        /// PreferFamilyBinding.
        /// </summary>
        public bool PreferFamilyBindingOnCreation = true;
        public bool MarkedForDeletion = false;

        /// <summary>
        /// Erstellt Paramter für schreiben
        /// </summary>
        /// <param name="sGroupName"></param>
        /// <param name="sName"></param>
        /// <param name="guid"></param>
        /// <param name="paramType">DataType</param>
        /// <param name="builtInParameterGroup">ParameterTypes richten im Revit UI</param>
        /// <param name="sDescription">Beschreibung, die im Shared Param File gespeichert wird.</param>
        /// <param name="sValue">string </param>
        /// <param name="eUnit"></param>
        /// <param name="typeOrInstance">Legt fest, ob hier Instanz oder Typparameter geschrieben werden.
        /// In Projektfamilien wird aber (ohne ParameterType-Übergabe nichts geschrieben), es wird automatisch entweder
        /// nur Instanz oder nur Typ geschrieben, für welchen eine Bindung vorhanden ist.
        /// Auch in Projekten gäbe es Verwirrung ohne diesen Nachweis, also ist dieser Parameter vemutlich unabhängig von den Bindings. </param>
        /// <param name="creationMode"><see cref="WritingTransaction_v2.ECreationMode"/></param>
        /// <param name="generateGuidForCustomParam">Wenn wir nicht uns selbst kennen, dann stellt sich die Frage, welche GUID wir nehmen sollten.</param>
        public ParamToBeWritten(WritingTransaction_v2 writingTrans, string sGroupName, string sName, string sValue, Guid guid, ParameterType paramType, BuiltInParameterGroup builtInParameterGroup,
            string sDescription,
            EUnit eUnit = EUnit.eUnitText, WritingTransaction_v2.ETypeOrInstance typeOrInstance = WritingTransaction_v2.ETypeOrInstance.eDefault,
            WritingTransaction_v2.ECreationMode creationMode = WritingTransaction_v2.ECreationMode.eCreate,
            bool generateGuidForCustomParam = true,
            bool warnOnIncompatibility = true)
        {
            init(writingTrans, sGroupName, sName, sValue, guid, paramType, builtInParameterGroup, sDescription, eUnit, typeOrInstance, creationMode, generateGuidForCustomParam, warnOnIncompatibility);
        }

        /// <summary>
        /// Builds a write request from an existing Revit parameter, always under the THIRD_PARTY
        /// group, copying its current value, data type, group and description.
        /// </summary>
        public ParamToBeWritten(WritingTransaction_v2 writingTrans, Autodesk.Revit.DB.Parameter p, WritingTransaction_v2.ECreationMode eCreationMode = WritingTransaction_v2.ECreationMode.eCreate, WritingTransaction_v2.ETypeOrInstance eTypeOrInstance = WritingTransaction_v2.ETypeOrInstance.eInstance)
        {
            string sGroup = SharedParamDefs.ParamGroups.THIRD_PARTY;
            string sName = p.Definition.Name;
            string sValue = null;
            // Without a value, or with StorageType.None, sValue stays null.
            if (p.HasValue)
            {
                switch (p.StorageType)
                {
                    // AsDouble returns Revit internal units, which is why eUnit is set to
                    // eUnitRevitInternal below.
                    case StorageType.Double: sValue = LinConvert.doubleToString(p.AsDouble()); break;
                    case StorageType.Integer: sValue = p.AsInteger().ToString(); break;
                    // An element reference is stored as its integer id in text form.
                    case StorageType.ElementId: sValue = p.AsElementId().IntegerValue.ToString(); break;
                    case StorageType.String: sValue = p.AsString(); break;
                    case StorageType.None:
                    default: break;
                }
            }

            ParameterType paramType = p.Definition.ParameterType;
            BuiltInParameterGroup builtInParameterGroup = p.Definition.ParameterGroup;
            string sDescription = "";

            // Only external (shared) definitions carry a description; all others keep the empty
            // string.
            if (p.Definition is ExternalDefinition pE) sDescription = pE.Description;

            // With this unit, init does not derive a missing type from the unit, so an
            // unregistered parameter whose definition type is Invalid ends up invalid.
            EUnit eUnit = EUnit.eUnitRevitInternal;
            // A non-shared parameter has no GUID to read; it gets an empty one, which also turns
            // on GUID generation below.
            Guid guid = p.IsShared ? p.GUID : Guid.Empty;
            bool generateGUIDforCustomParam = guid == Guid.Empty;

            // warnOnIncompatibility keeps its default of true, so a registered name with a
            // differing GUID or a failed unit check makes the request invalid.
            init(writingTrans, sGroup, sName, sValue, guid, paramType, builtInParameterGroup, sDescription, eUnit, eTypeOrInstance, eCreationMode, generateGUIDforCustomParam);
        }

        void init(WritingTransaction_v2 writingTrans, string sGroupName, string sName, string sValue, Guid guid, ParameterType paramType, BuiltInParameterGroup builtInParameterGroup,
            string sDescription,
            EUnit eUnit = EUnit.eUnitText, WritingTransaction_v2.ETypeOrInstance typeOrInstance = WritingTransaction_v2.ETypeOrInstance.eDefault, WritingTransaction_v2.ECreationMode creationMode = WritingTransaction_v2.ECreationMode.eCreate,
            bool generateGuidForCustomParam = true,
            bool warnOnIncompatibility = true)
        {
            // Returning here leaves both entities null, sValue and eUnit unset and
            // typeOrInstanceParameter at eDefault, so the passthroughs yield THIRD_PARTY, an empty
            // name and Guid.Empty.
            if (String.IsNullOrWhiteSpace(sGroupName) || String.IsNullOrWhiteSpace(sName))
            {
                string sError = $"ERROR: ParamManager: Keine Gruppe oder Name. Guid: {guid}";
                SharedParametersManager.logger.log(sError, true);
                IsInvalid = true;
                return;
            }

            //Mache aus unserem Parameter einen Registrierten liNearParameter oder einen CustomParameter
            ParamEntity paramEntity = ParamDefinitions.GetParamEntityByNameCaseInsensitive(sName);
            // An empty guid counts as nothing to compare, so only a non-empty GUID that differs
            // from the registered one is a mismatch.
            if (paramEntity != null)
            {
                //check whether guid and ParamType match
                bool badGuid = guid != Guid.Empty && paramEntity.Guid != guid;
                bool badUnit = !SharedParametersManagerUtils.IsUnitAndParamTypeCompatible(eUnit, paramEntity.DataType);

                // Unlike the name check, this path does not return: value, unit and creation mode
                // are still stored, but no entity is bound. With warnOnIncompatibility false,
                // mismatches are ignored and the registered entity is used anyway.
                if (warnOnIncompatibility && (badGuid || badUnit))
                {
                    string sError = $"ERROR: ParamManager: liNear Param '{sName}: Guid oder paramType nicht erwartet; liNearParamEntity.dataType:'{paramEntity.DataType}', eUnit:'{eUnit}'";
                    SharedParametersManager.logger.log(sError, true);
                    IsInvalid = true;
                }
                else
                {
                    liNearParamEntity = paramEntity;
                    PreferFamilyBindingOnCreation = liNearParamEntity.PreferFamilyBinding;
                }
            }
            else
            {
                //Hole ParameterType
                ParameterType eParamType = paramType;
                // Internal-unit values give no hint of a parameter type, so mapping from the unit
                // is tried for every other unit, text included.
                if (eParamType == ParameterType.Invalid && eUnit != EUnit.eUnitRevitInternal)
                    SharedParametersManagerUtils.MapUnitToParamType(eUnit, sGroupName, ref eParamType);
                // Reached when the caller passed Invalid and either the unit is internal or
                // MapUnitToParamType left the type Invalid.
                if (eParamType == ParameterType.Invalid)
                {
                    string sError = $"ERROR: Custom Parameter: Kann Parametertyp nicht ermitteln für Parameter '{sName}'. Einheit: {eUnit}";
                    SharedParametersManager.logger.log(sError, true);
                    IsInvalid = true;
                    return;
                }

                //Generate GUID
                var customGuid = guid;
                // With generation off, the caller's guid is the key as given; from the Parameter
                // constructor that is always the shared parameter's own GUID, since generation is
                // off there only when one exists.
                if (generateGuidForCustomParam)
                    customGuid = GuidGenerator.getGuid(sGroupName, sName, eParamType);

                //Prüfe ob customParam schonmal vorkam
                writingTrans.uniqueCustomParameters.TryGetValue(customGuid, out ParamEntity p);
                // TryGetValue leaves p null when the GUID is not registered yet.
                if (p != null)
                {
                    // A GUID reused with a different group or name (compared case-sensitively
                    // here) or an incompatible unit marks this request invalid; the earlier
                    // registration stays untouched.
                    if (p.GroupName != sGroupName || p.Name != sName || !SharedParametersManagerUtils.IsUnitAndParamTypeCompatible(eUnit, p.DataType))
                    {
                        string sError = $"ERROR: ParamManager: CustomParam: Parameter kam schonmal vor aber mit anderem Gruppennamen '{sGroupName}', Paramnamen '{sName}' oder Einheit/Parametertyp '{eUnit}'";
                        SharedParametersManager.logger.log(sError, true);
                        IsInvalid = true;
                    }
                    else
                    {
                        // The first registration's description and BuiltInParameterGroup win over
                        // the ones passed now.
                        customParamEntity = p;
                    }
                }
                else
                {
                    // New custom entities are always created as instance parameters, with the
                    // given description.
                    customParamEntity = new ParamEntity(sGroupName, sName, sDescription, customGuid, eParamType, builtInParameterGroup, false);
                    //register CustomParam
                    writingTrans.uniqueCustomParameters.Add(customGuid, customParamEntity);
                }
            }

            //Value
            this.sValue = sValue;

            //Einheit
            this.eUnit = eUnit;

            //Parameter ob Instanz oder TYP:
            typeOrInstanceParameter = typeOrInstance;
            // An explicit eType or eInstance from the caller is kept; only eDefault is resolved
            // here.
            if (typeOrInstanceParameter == WritingTransaction_v2.ETypeOrInstance.eDefault)
            {
                if (liNearParamEntity != null)
                {
                    typeOrInstanceParameter = liNearParamEntity.IsTypeParam ? WritingTransaction_v2.ETypeOrInstance.eType : WritingTransaction_v2.ETypeOrInstance.eInstance;
                }
                else if (customParamEntity != null)
                {
                    // Warns only when the caller supplied the GUID, as for a shared parameter read
                    // from Revit; custom parameters with generated GUIDs fall back to instance
                    // silently. paramName already works because customParamEntity was set above.
                    if (!generateGuidForCustomParam)
                    {
                        string sWarning = $"WARNING: parameter is not a liNear param, so we don't have a default! we fallback to an instance param: '{paramName}' ";
                        SharedParametersManager.logger.log(sWarning, true);
                    }
                    typeOrInstanceParameter = WritingTransaction_v2.ETypeOrInstance.eInstance;
                }
            }

            // Stored last, so an early return above leaves the eCreate initializer in place
            // instead of the requested mode.
            this.creationMode = creationMode;
        }




        #region Helpers
        protected bool IsLinearParameter() => liNearParamEntity != null;
        protected bool IsCustomParameter() => customParamEntity != null;
        #endregion

        #region Properties Passthrouh
        /// <summary>
        /// A request with no bound entity reports THIRD_PARTY here rather than an empty group.
        /// </summary>
        public string groupName
        {
            get
            {
                if (liNearParamEntity != null) return liNearParamEntity.GroupName;
                else if (customParamEntity != null) return customParamEntity.GroupName;
                else return SharedParamDefs.ParamGroups.THIRD_PARTY;
            }
        }
        public string paramName
        {
            get
            {
                if (liNearParamEntity != null) return liNearParamEntity.Name;
                else if (customParamEntity != null) return customParamEntity.Name;
                else return "";
            }
        }
        /// <summary>
        /// Guid.Empty here means no entity was bound, as after a failed check in init.
        /// </summary>
        public Guid guid
        {
            get
            {
                if (liNearParamEntity != null) return liNearParamEntity.Guid;
                else if (customParamEntity != null) return customParamEntity.Guid;
                else return Guid.Empty;
            }
        }
        public BuiltInParameterGroup builtInParameterGroup
        {
            get
            {
                if (liNearParamEntity != null) return liNearParamEntity.BuiltInParameterGroup;
                else if (customParamEntity != null) return customParamEntity.BuiltInParameterGroup;
                else return BuiltInParameterGroup.INVALID;
            }
        }
        /// <summary>
        /// ParameterType.Invalid likewise marks an unbound request.
        /// </summary>
        public Autodesk.Revit.DB.ParameterType paramType
        {
            get
            {
                if (liNearParamEntity != null) return liNearParamEntity.DataType;
                else if (customParamEntity != null) return customParamEntity.DataType;
                else return ParameterType.Invalid;
            }
        }
        [Obsolete("hasExternalDefinition() is deprecated since 2020.")]
        public bool hasExternalDefinition
        {
            get
            {
                // Custom entities never report an external definition through this property.
                if (liNearParamEntity != null) return liNearParamEntity.hasExternalDefinition();
                else return false;
            }
        }
        [Obsolete("externalDefinition is deprecated since 2020.")]
        public ExternalDefinition externalDefinition
        {
            get
            {
                if (liNearParamEntity != null) return liNearParamEntity.getExternalDefinition();
                else return null;
            }
            // Values assigned while no registered entity is bound are dropped.
            set
            {
                if (liNearParamEntity != null) liNearParamEntity.setExternalDefinition(value);
            }
        }

        public string getAsSharedParameterFileLine()
        {
            // An unbound request yields an empty line.
            if (liNearParamEntity != null) return liNearParamEntity.GetAsSharedParameterFileLine();
            else if (customParamEntity != null) return customParamEntity.GetAsSharedParameterFileLine();
            else return "";
        }
        #endregion

        #region auto methods
        public override string ToString()
        {
            if (liNearParamEntity != null) return liNearParamEntity.ToString();
            else if (customParamEntity != null) return customParamEntity.ToString();
            else return "";
        }
        #endregion
    }
}
