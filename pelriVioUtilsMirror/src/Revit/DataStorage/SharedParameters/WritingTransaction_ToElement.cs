using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using pelriVio;
using pelriVio.UtilsMirror.General.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using ZenvoTra.telreTor;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
  /// <summary>
  /// Queues parameter values per target element; each AddParam overload first resolves the target
  /// and silently does nothing when it cannot be found, so calls can be chained without checks.
  /// </summary>
  public class WritingTransaction_ToElement : WritingTransaction_v2
  { 
    /// <summary>
    /// Caches lookups by the caller's string, so repeated calls with the same id or unique id skip
    /// the element search, including searches into linked documents.
    /// </summary>
    Dictionary<string, Element> idOrUniqueIdToElement = new Dictionary<string, Element>();

    public WritingTransaction_ToElement( UIApplication uiApp ) : base( uiApp )
    {
      curWritingMode = EWritingMode.eToElement;
      data = new WritingTransactionDataStructure( this );
    }

    /// <summary>
    /// Tries to find the element from either the unique id or an element id string </br>
    /// The benefit of using the element id string is that we store a reference to the content in idOrUniqueIdToElement
    /// and can then search for the element there later. </br>
    /// If an element couldn't be found, an invalid state is created which means no data will be written at all (see WritingTransaction).
    /// </summary>
    bool SetElement( string idOrUniqueId )
    {
      if( bInvalidState )
        return false;

      Element elem = null;
      if( idOrUniqueIdToElement.ContainsKey( idOrUniqueId ) )
      {
        elem = idOrUniqueIdToElement[ idOrUniqueId ];
        // A cached entry of null counts as a known failure and returns false without searching
        // again or marking the target invalid.
        if( elem == null )
          return false;
      }

      if( elem == null )
      {
        // The search may return an element from a linked document, which is why curDocument is
        // taken from the element below and not from the active document.
        elem = ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs( uiApp.ActiveUIDocument.Document, idOrUniqueId );
        if( elem == null || !elem.IsValidObject )
        {
          // Marks the target invalid so that values added for this element are dropped until a
          // later call resolves a valid element.
          setInvalidTarget( idOrUniqueId );
          return false;
        }

        idOrUniqueIdToElement[ idOrUniqueId ] = elem;
      }

      // Clears a failure left by an earlier target, so a good element after a bad one receives its
      // values again.
      bInvalidTarget = false;
      curDocument = elem.Document;
      curElementId = elem.Id;
      return true;
    }

    /// <summary>
    /// Unlike the string overload, this only looks in the active document and keeps no cache, so
    /// ids from linked documents are reported as invalid targets.
    /// </summary>
    bool SetElement( ElementId elemId )
    {
      if( bInvalidState )
        return false;

      Element elem = uiApp.ActiveUIDocument.Document.GetElement( elemId );
      if( elem == null || !elem.IsValidObject )
      {
        setInvalidTarget( elemId );
        return false;
      }

      bInvalidTarget = false;
      curDocument = uiApp.ActiveUIDocument.Document;
      curElementId = elemId;
      return true;
    }

    public WritingTransaction_ToElement AddParam(
      ElementId elemId,
      string sName,
      string sValue,
      EUnit eUnit = EUnit.eUnitText,
      ECreationMode eCreationMode = ECreationMode.eCreate,
      ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault
    )
    {
      if( !SetElement( elemId ) )
        return this;

      // Guid.Empty, ParameterType.Invalid and BuiltInParameterGroup.INVALID mark the definition as
      // unspecified and leave it to be resolved by name.
      return AddParamInternal( sName, sValue, Guid.Empty, ParameterType.Invalid, BuiltInParameterGroup.INVALID, eUnit, eCreationMode, eTypeOrInstance );
    }

    public WritingTransaction_ToElement AddParam(
      string idOrUniqueIdOfElement,
      string sName,
      string sValue,
      EUnit eUnit = EUnit.eUnitText,
      ECreationMode eCreationMode = ECreationMode.eCreate,
      ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault
    )
    {
      if( !SetElement( idOrUniqueIdOfElement ) )
        return this;

      return AddParamInternal( sName, sValue, Guid.Empty, ParameterType.Invalid, BuiltInParameterGroup.INVALID, eUnit, eCreationMode, eTypeOrInstance );
    }

    public WritingTransaction_ToElement AddParam( 
      ElementId elemId, 
      string sName, 
      string sValue, 
      Guid guid, 
      ParameterType paramType, 
      BuiltInParameterGroup builtInParameterGroup, 
      EUnit eUnit, 
      ECreationMode eCreationMode = ECreationMode.eCreate,
      ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault
    ) 
    {
      if( !SetElement( elemId ) )
        return this;

      return AddParamInternal( sName, sValue, guid, paramType, builtInParameterGroup, eUnit, eCreationMode, eTypeOrInstance );
    }

    public WritingTransaction_ToElement AddParam(
      string idOrUniqueIdOfElement,
      string sName,
      string sValue,
      Guid guid,
      ParameterType paramType,
      BuiltInParameterGroup builtInParameterGroup,
      EUnit eUnit,
      ECreationMode eCreationMode = ECreationMode.eCreate,
      ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault
    )
    {
      if( !SetElement( idOrUniqueIdOfElement ) )
        return this;

      return AddParamInternal( sName, sValue, guid, paramType, builtInParameterGroup, eUnit, eCreationMode, eTypeOrInstance );
    }

    public WritingTransaction_ToElement AddParam( 
      ElementId elemId, 
      Parameter p,
      ECreationMode eCreationMode = ECreationMode.eCreate,
      ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault
    )
    {
      if( !SetElement( elemId ) )
        return this;

      return AddParamInternal( p, eCreationMode, eTypeOrInstance );
    }

    public WritingTransaction_ToElement AddParam( 
      string idOrUniqueIdOfElement, 
      Parameter p,
      ECreationMode eCreationMode = ECreationMode.eCreate,
      ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault
    )
    {
      if( !SetElement( idOrUniqueIdOfElement ) )
        return this;

      return AddParamInternal( p, eCreationMode, eTypeOrInstance );
    }

    internal WritingTransaction_ToElement AddParamInternal( string sName, string sValue, Guid guid, ParameterType paramType, BuiltInParameterGroup builtInParameterGroup, EUnit eUnit, ECreationMode eCreationMode = ECreationMode.eCreate, ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault ) 
    {
      // Guards the deprecated addParam calls too, which never set the element themselves and rely
      // on the target left by the last SetElement or toElement call.
      if( bInvalidTarget || bInvalidState ) 
        return this;

      // With no element ever set, the value has nowhere to be grouped, so it is dropped rather
      // than queued under a null key.
      if( curDocument == null || curElementId == null )
      {
        return this;
      }

      string paramGroup = SharedParamDefs.ParamGroups.THIRD_PARTY;
      // Every value added by name lands in the THIRD_PARTY group.
      ParamToBeWritten param = new ParamToBeWritten( this, paramGroup, sName, sValue, guid, paramType, builtInParameterGroup, "", eUnit, eTypeOrInstance, eCreationMode, true, true );
      // Invalid parameters are never queued, so the counts and iterators only ever see valid
      // entries.
      if( !param.IsInvalid )
        data.appendParamToBeWritten_ToElement( param );
      return this;
    }

    WritingTransaction_ToElement AddParamInternal( Parameter p, ECreationMode eCreationMode = ECreationMode.eCreate, ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault )
    {
      if( bInvalidTarget || bInvalidState )
        return this;

      if( curDocument == null || curElementId == null )
      {
        return this;
      }

      ParamToBeWritten param = new ParamToBeWritten( this, p, eCreationMode, eTypeOrInstance );
      if( !param.IsInvalid )
        data.appendParamToBeWritten_ToElement( param );
      return this;
    }

    /// <summary>
    /// Writes shared parameters to the element according to the rules of the proNode named "sharedParams". 
    /// See UtilsMirror/Revit/DataStorage/SharedParameters/Readme.txt for usage
    /// </summary>
    public WritingTransaction_ToElement ViaProNode(
      ProNode sharedParamsProNode, 
      Autodesk.Revit.DB.Element elementToStoreDataTo,
      bool dontWriteLinParams = false,
      IList<string> onlyThoseParameterNames = null
    )
    {
      if( bInvalidState )
        return this;

      // Only the element object is checked here; this overload never searches by id.
      if( elementToStoreDataTo == null || !elementToStoreDataTo.IsValidObject )
      {
        setInvalidTarget( elementToStoreDataTo );
        return this;
      }
      // Cleared so that a stale failure does not block this target.
      bInvalidTarget = false;

      // The element itself is the target, in its own document; its id alone could name another
      // element in the active document when it comes from a linked one.
      curDocument = elementToStoreDataTo.Document;
      curElementId = elementToStoreDataTo.Id;
      viaProNodeInternal( sharedParamsProNode, dontWriteLinParams, onlyThoseParameterNames );
      return this;
    }

    public WritingTransaction_ToElement ViaProNode(
      ProNode sharedParamsProNode,
      Autodesk.Revit.DB.ElementId elementIdToStoreDataTo = null
    )
    {
      // Without an explicit id, the target comes from the "elementId" attribute of the node; any
      // exception while reading it, such as an empty value list, marks the target invalid instead
      // of propagating.
      Autodesk.Revit.DB.Element elementToStoreDataTo = null;
      if( elementIdToStoreDataTo == null ) try
      {
          ProNodeAttr elementId = sharedParamsProNode.getAttrByName( "elementId" );
          if( elementId == null )
          {
            setInvalidTarget( "ProNode" );
            return this;
          }

          string str_id = elementId.values[ 0 ] as string;
          // This lookup may find the element in a linked document; the element is kept, as its id
          // alone could name another element in the active document.
          elementToStoreDataTo = ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs( activeUIDocument, str_id );
          if( elementToStoreDataTo == null )
          {
            setInvalidTarget( "proNode" );
            return this;
          }
      }
      catch( Exception )
      {
        setInvalidTarget( "proNode" );
        return this;
      }

      // A given id is looked up in the active document; if it does not exist there this gives
      // null, and the Element overload then marks the target invalid.
      if( elementToStoreDataTo == null ) elementToStoreDataTo = activeUIDocument.GetElement( elementIdToStoreDataTo );
      ViaProNode( sharedParamsProNode, elementToStoreDataTo );
      return this;
    }

    /// <summary>
    /// Tries to find the element from either the unique id or an element id string </br>
    /// The benefit of using the element id string is that we store a reference to the content in idOrUniqueIdToElement
    /// and can then search for the element there later. </br>
    /// If an element couldn't be found, an invalid state is created which means no data will be written at all (see WritingTransaction).
    /// </summary>
    [Obsolete( "toElement() is deprecated since 2020. Please use the new AddParam() functions that takes the element id directly." )]
    public WritingTransaction_ToElement toElement(string idOrUniqueIdOfElement) 
    {
      // The result is ignored; a failure only shows through the invalid-target flag, which makes
      // the following addParam calls do nothing.
      SetElement( idOrUniqueIdOfElement );
      return this;
    }

    /// <summary>
    /// Set the element towards which the writing is directed to.
    /// </summary>
    [Obsolete( "toElement() is deprecated since 2020. Please use the new AddParam() functions that takes the element id directly." )]
    public WritingTransaction_ToElement toElement(ElementId elemId )
    {
      SetElement( elemId );
      return this;
    }

    [Obsolete( "toElement() is deprecated since 2020. Please use the new AddParam() functions that takes the element id directly." )]
    public WritingTransaction_ToElement addParam( string sName, string sValue, EUnit eUnit = EUnit.eUnitText, ECreationMode eCreationMode = ECreationMode.eCreate, ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault )
    {
      return AddParamInternal( sName, sValue, Guid.Empty, ParameterType.Invalid, BuiltInParameterGroup.INVALID, eUnit, eCreationMode, eTypeOrInstance );
    }

    [Obsolete( "toElement() is deprecated since 2020. Please use the new AddParam() functions that takes the element id directly." )]
    public WritingTransaction_ToElement addParam( ELinParams param, string sValue, EUnit eUnit = EUnit.eUnitText, ECreationMode eCreationMode = ECreationMode.eCreate, ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault )
    {
      return AddParamInternal( param.ToString(), sValue, Guid.Empty, ParameterType.Invalid, BuiltInParameterGroup.INVALID, eUnit, eCreationMode, eTypeOrInstance );
    }

    [Obsolete( "toElement() is deprecated since 2020. Please use the new AddParam() functions that takes the element id directly." )]
    public WritingTransaction_ToElement addParam( string sName, string sValue, Guid guid, ParameterType paramType, BuiltInParameterGroup builtInParameterGroup, EUnit eUnit, ECreationMode eCreationMode = ECreationMode.eCreate, ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault ) {
      return AddParamInternal( sName, sValue, guid, paramType, builtInParameterGroup, eUnit, eCreationMode, eTypeOrInstance );
    }

    [Obsolete( "toElement() is deprecated since 2020. Please use the new AddParam() functions that takes the element id directly." )]
    public WritingTransaction_ToElement addParam( Parameter p, ECreationMode eCreationMode = ECreationMode.eCreate, ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault ) {
      return AddParamInternal( p, eCreationMode, eTypeOrInstance );
    }

    [Obsolete( "toElementViaProNode() is deprecated since 2020. Please use the new ViaProNode() function." )]
    public WritingTransaction_ToElement toElementViaProNode(
      ProNode sharedParamsProNode, 
      Autodesk.Revit.DB.Element elementToStoreDataTo,
      bool dontWriteLinParams = false,
      IList<string> onlyThoseParameterNames = null
    ) 
    { 
      return ViaProNode( sharedParamsProNode, elementToStoreDataTo, dontWriteLinParams, onlyThoseParameterNames );
    }

    /// <summary>
    /// Writes shared parameters to the element according to the rules of the proNode named "sharedParams". 
    /// See UtilsMirror/Revit/DataStorage/SharedParameters/Readme.txt for usage
    /// </summary>
    /// <param name="sharedParamsProNode"></param>
    /// <param name="elementIdToStoreDataTo"></param>
    [Obsolete( "toElementViaProNode() is deprecated since 2020. Please use the new ViaProNode() function." )]
    public WritingTransaction_ToElement toElementViaProNode( ProNode sharedParamsProNode, Autodesk.Revit.DB.ElementId elementIdToStoreDataTo = null )
    {
      return ViaProNode( sharedParamsProNode, elementIdToStoreDataTo );
    }
  }
}
