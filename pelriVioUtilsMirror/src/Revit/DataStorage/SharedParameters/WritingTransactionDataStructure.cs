/*
 * Holds the parameters queued for writing in one of three stores: per document and element, per
 * family document, or a flat list. The append methods file each entry under the document and
 * element the owning transaction currently points to, so the transaction must set those before it
 * appends. Every read goes through the transaction's curWritingMode, so only the store matching
 * that mode is visited and the others are ignored even if filled. The entries can be read as a
 * lazy sequence, visited through callbacks that may delete them, or walked level by level through
 * ParamIterator.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
  public class WritingTransactionDataStructure
  {
    /// <summary>
    /// The owning transaction; its curDocument, curFamilyDocument, curElementId and curWritingMode
    /// decide where entries are filed and which store is read, and appends raise its
    /// bTagsAreRelevant flag.
    /// </summary>
    WritingTransaction_v2 writingTransaction;

    /// <summary>
    /// Store for eToElement: document to element id to parameters in append order; inner
    /// dictionaries and lists are created on the first append for a key.
    /// </summary>
    internal Dictionary<Document, Dictionary<ElementId, List<ParamToBeWritten>>> docs2elemIds2paramInfos = new Dictionary<Document, Dictionary<ElementId, List<ParamToBeWritten>>>();
    /// <summary>
    /// Store for eInternalDefs, keyed by family document with no element level.
    /// </summary>
    internal Dictionary<Document, List<ParamToBeWritten>> familyDocs2paramInfos = new Dictionary<Document, List<ParamToBeWritten>>();
    /// <summary>
    /// Store for eExternalDefs, a flat list with neither document nor element.
    /// </summary>
    internal List<ParamToBeWritten> allParamInfos = new List<ParamToBeWritten>();

    public WritingTransactionDataStructure( WritingTransaction_v2 writingTransaction )
    {
      this.writingTransaction = writingTransaction;
    }

    /// <summary>
    /// Counts the elements for which parameters are to be written.
    /// </summary>
    internal int getTotalNbrOfElements()
    {
      int iCount = 0;
      // The callback returns false and deletion is off, so nothing is removed; elements are
      // counted through onNextElemId. Only eToElement mode invokes that callback, so other modes
      // give 0. For example, two documents holding 3 and 2 elements give 5.
      iterateOverAllParamsAdvanced(
          false,
          ( Document doc, ElementId elemId, ParamToBeWritten param ) =>
          {
            return false;
          },
          null,
          ( ElementId elemId ) => {
            iCount++;
          }
          );

      return iCount;
    }

    internal bool appendParamToBeWritten_ExternalDefs( ParamToBeWritten paramToBeWritten )
    {
      // Appends the entry as given under no document key and leaves bTagsAreRelevant unchanged.
      allParamInfos.Add( paramToBeWritten );
      return true;
    }

    internal bool appendParamToBeWritten_InternalDefs( ParamToBeWritten paramToBeWritten )
    {
      // Returns false so the caller can tell that nothing was stored.
      if( paramToBeWritten == null )
      {
        return false;
      }

      List<ParamToBeWritten> paramInfos_cur_fam = null;
      // The list for the current family document is created on first use; later appends for the
      // same document go to the same list in order.
      if( !familyDocs2paramInfos.TryGetValue( writingTransaction.curFamilyDocument, out paramInfos_cur_fam ) )
      {
        paramInfos_cur_fam = new List<ParamToBeWritten>();
        familyDocs2paramInfos.Add( writingTransaction.curFamilyDocument, paramInfos_cur_fam );
      }
      paramInfos_cur_fam.Add( paramToBeWritten );

      // The flag only ever turns on: once any queued entry uses eCreateIfTagUsesIt it stays true,
      // and later entries with other modes do not clear it.
      writingTransaction.bTagsAreRelevant = writingTransaction.bTagsAreRelevant || paramToBeWritten.creationMode == WritingTransaction_v2.ECreationMode.eCreateIfTagUsesIt;
      return true;
    }

    internal bool appendParamToBeWritten_ToElement( ParamToBeWritten paramToBeWritten )
    {
      if( paramToBeWritten == null )
      {
        return false;
      }

      Dictionary<ElementId, List<ParamToBeWritten>> elemIds2paramInfos = null;
      // Both levels are looked up, and missing ones are created, for the transaction's current
      // document and element before the entry is added.
      if( !docs2elemIds2paramInfos.TryGetValue( writingTransaction.curDocument, out elemIds2paramInfos ) )
      {
        elemIds2paramInfos = new Dictionary<ElementId, List<ParamToBeWritten>>();
        docs2elemIds2paramInfos.Add( writingTransaction.curDocument, elemIds2paramInfos );
      }

      List<ParamToBeWritten> paramInfos = null;
      if( !elemIds2paramInfos.TryGetValue( writingTransaction.curElementId, out paramInfos ) )
      {
        paramInfos = new List<ParamToBeWritten>();
        elemIds2paramInfos.Add( writingTransaction.curElementId, paramInfos );
      }

      writingTransaction.bTagsAreRelevant = writingTransaction.bTagsAreRelevant || paramToBeWritten.creationMode == WritingTransaction_v2.ECreationMode.eCreateIfTagUsesIt;
      paramInfos.Add( paramToBeWritten );
      return true;
    }

    internal int getTotalNbrOfParameters()
    {
      int iCount = 0;
      // Counting enumerates every entry, so it takes time in proportion to the queue and depends
      // on the current mode.
      foreach( ParamToBeWritten p in iterateOverAllParams() )
      {
        iCount++;
      }
      return iCount;
    }

    internal IEnumerable<ParamToBeWritten> iterateOverAllParams()
    {
      // As an iterator, this body runs on the first MoveNext, so the mode is read when enumeration
      // starts, not when the method is called; eNothing yields nothing.
      switch( writingTransaction.curWritingMode )
      {
        case WritingTransaction_v2.EWritingMode.eToElement:
          {
            foreach( var elemIds2paramInfos in docs2elemIds2paramInfos.Values )
            {
              foreach( var paramInfos in elemIds2paramInfos.Values )
              {
                foreach( ParamToBeWritten paramInfo in paramInfos )
                {
                  // The stores must not be changed while this sequence is being enumerated, since
                  // the List and Dictionary enumerators throw on modification.
                  yield return paramInfo;
                }
              }
            }

            break;
          }

        case WritingTransaction_v2.EWritingMode.eInternalDefs:
          {
            foreach( var paramInfos in familyDocs2paramInfos.Values )
            {
              foreach( ParamToBeWritten paramInfo in paramInfos )
              {
                yield return paramInfo;
              }
            }
            break;
          }

        case WritingTransaction_v2.EWritingMode.eExternalDefs:
          {
            foreach( ParamToBeWritten paramInfo in allParamInfos )
            {
              yield return paramInfo;
            }
            break;
          }

        case WritingTransaction_v2.EWritingMode.eNothing:
          {
            break;
          }
      }

      yield break;
    }

    internal ParamIterator getIterator()
    {
      return new ParamIterator( this );
    }

    /// <summary>
    /// Calls func for each entry of the current mode's store; a true result removes the entry only
    /// when bIterateBackwardsAndDelete is set. onNextDoc runs once per document key, and
    /// onNextElemId runs once per element, in eToElement mode only.
    /// </summary>
    internal void iterateOverAllParamsAdvanced( bool bIterateBackwardsAndDelete, Func<Document, ElementId, ParamToBeWritten, bool> func, Action<Document> onNextDoc = null, Action<ElementId> onNextElemId = null )
    {
      switch( writingTransaction.curWritingMode )
      {
        case WritingTransaction_v2.EWritingMode.eToElement:
          {
            foreach( var k_paramsPerElem in docs2elemIds2paramInfos )
            {
              Document doc = k_paramsPerElem.Key;
              if( onNextDoc != null )
                onNextDoc( doc );

              // Emptied element keys are collected and removed after the inner loop, because
              // removing keys from a dictionary during its enumeration throws; the document key
              // stays even when all its elements are gone.
              HashSet<ElementId> removedElements4Doc = new HashSet<ElementId>();

              foreach( var k_parambs in k_paramsPerElem.Value )
              {
                ElementId elemId = k_parambs.Key;
                if( onNextElemId != null )
                  onNextElemId( elemId );

                for( int i = k_parambs.Value.Count - 1; i >= 0; i-- )
                {
                  // i always counts down, and i_use maps it back to forward order unless deleting.
                  // With Count 3, reading visits 0,1,2 and deleting visits 2,1,0, so RemoveAt
                  // never shifts an entry that is still unvisited.
                  int i_use = bIterateBackwardsAndDelete ? i : k_parambs.Value.Count - 1 - i;
                  ParamToBeWritten param = k_parambs.Value[ i_use ];
                  if( func( doc, elemId, param ) && bIterateBackwardsAndDelete )
                    k_parambs.Value.RemoveAt( i_use );
                }

                if( bIterateBackwardsAndDelete && k_parambs.Value.Count == 0 )
                {
                  if( !removedElements4Doc.Contains( k_parambs.Key ) )
                    removedElements4Doc.Add( k_parambs.Key );
                }
              }

              foreach( ElementId removedElement in removedElements4Doc )
              {
                k_paramsPerElem.Value.Remove( removedElement );
              }
            }
            break;
          }

        case WritingTransaction_v2.EWritingMode.eInternalDefs:
          {
            foreach( var k_paramsPerFam in familyDocs2paramInfos )
            {
              Document doc = k_paramsPerFam.Key;
              if( onNextDoc != null )
                onNextDoc( doc );

              // Family lists emptied by deletion remain in the dictionary under their document.
              for( int i = k_paramsPerFam.Value.Count - 1; i >= 0; i-- )
              {
                //null is used as elemId since there is no elem yet
                int i_use = bIterateBackwardsAndDelete ? i : k_paramsPerFam.Value.Count - 1 - i;
                ElementId elemId = null;
                ParamToBeWritten param = k_paramsPerFam.Value[ i_use ];
                if( func( doc, elemId, param ) && bIterateBackwardsAndDelete )
                  k_paramsPerFam.Value.RemoveAt( i_use );
              }
            }
            break;
          }

        case WritingTransaction_v2.EWritingMode.eExternalDefs:
          {
            //null is used as doc since there is no doc when using external definitions
            for( int i = allParamInfos.Count - 1; i >= 0; i-- )
            {
              // In this mode func receives null for both the document and the element id.
              int i_use = bIterateBackwardsAndDelete ? i : allParamInfos.Count - 1 - i;
              Document doc = null;
              ElementId elemId = null;
              ParamToBeWritten param = allParamInfos[ i_use ];
              if( func( doc, elemId, param ) && bIterateBackwardsAndDelete )
                allParamInfos.RemoveAt( i_use );
            }
            break;
          }

        case WritingTransaction_v2.EWritingMode.eNothing:
          {
            break;
          }
      }
    }

    /// <summary>
    /// Walks the same stores in three nested levels: iterate_1_OverDocs outermost,
    /// iterate_2_OverElemIds inside it, and iterate_3_OverParams innermost. Each level sets
    /// curElemIdDict or curParamsList for the level below it, and a mode that lacks a level yields
    /// a single null so the nested loops still run once.
    /// </summary>
    internal class ParamIterator
    {
      WritingTransactionDataStructure wt;

      internal Dictionary<ElementId, List<ParamToBeWritten>> curElemIdDict = null;
      internal List<ParamToBeWritten> curParamsList = null;

      public ParamIterator( WritingTransactionDataStructure wt )
      {
        this.wt = wt;
      }

      internal IEnumerable<Document> iterate_1_OverDocs()
      {
        // Clears the shared fields when the outer enumeration starts, so state from an earlier
        // walk is not reused.
        curElemIdDict = null;
        curParamsList = null;

        switch( wt.writingTransaction.curWritingMode )
        {
          case WritingTransaction_v2.EWritingMode.eToElement:
            {
              if( wt.docs2elemIds2paramInfos == null ) { yield break; }
              foreach( var docKeyValue in wt.docs2elemIds2paramInfos )
              {
                curElemIdDict = docKeyValue.Value;
                yield return docKeyValue.Key;
              }
              break;
            }

          case WritingTransaction_v2.EWritingMode.eInternalDefs:
            {
              if( wt.familyDocs2paramInfos == null ) { yield break; }
              foreach( var docKeyValue in wt.familyDocs2paramInfos )
              {
                curParamsList = docKeyValue.Value;
                yield return docKeyValue.Key;
              }
              break;
            }

          case WritingTransaction_v2.EWritingMode.eExternalDefs:
            {
              curParamsList = wt.allParamInfos;
              // The external list has no document, so one null is yielded after the list is
              // selected.
              yield return null;
              break;
            }

          case WritingTransaction_v2.EWritingMode.eNothing:
            {
              break;
            }
        }
      }

      internal IEnumerable<ElementId> iterate_2_OverElemIds()
      {
        switch( wt.writingTransaction.curWritingMode )
        {
          case WritingTransaction_v2.EWritingMode.eToElement:
            {
              if( curElemIdDict == null ) { yield break; }
              foreach( var elemIdKeyValue in curElemIdDict )
              {
                curParamsList = elemIdKeyValue.Value;
                yield return elemIdKeyValue.Key;
              }
              break;
            }

          case WritingTransaction_v2.EWritingMode.eInternalDefs:
            {
              // There is no element level here; curParamsList was already set by level 1 for the
              // current family document.
              yield return null;
              break;
            }

          case WritingTransaction_v2.EWritingMode.eExternalDefs:
            {
              // The list is set again here, so level 3 has it even if level 1 was skipped.
              curParamsList = wt.allParamInfos;
              yield return null;
              break;
            }

          case WritingTransaction_v2.EWritingMode.eNothing:
            {
              break;
            }
        }
      }

      internal IEnumerable<ParamToBeWritten> iterate_3_OverParams()
      {
        switch( wt.writingTransaction.curWritingMode )
        {
          case WritingTransaction_v2.EWritingMode.eToElement:
            {
              // This yields nothing when level 2 has not yet picked an element.
              if( curParamsList == null ) { yield break; }
              foreach( ParamToBeWritten param in curParamsList )
              {
                yield return param;
              }
              break;
            }

          case WritingTransaction_v2.EWritingMode.eInternalDefs:
            {
              if( curParamsList == null ) { yield break; }
              foreach( ParamToBeWritten param in curParamsList )
              {
                yield return param;
              }
              break;
            }

          case WritingTransaction_v2.EWritingMode.eExternalDefs:
            {
              // This branch has no null guard and relies on curParamsList having been set by level
              // 1 or level 2 first.
              foreach( ParamToBeWritten param in curParamsList )
              {
                yield return param;
              }
              break;
            }

          case WritingTransaction_v2.EWritingMode.eNothing:
            {
              break;
            }
        }
      }
    }
  }
}
