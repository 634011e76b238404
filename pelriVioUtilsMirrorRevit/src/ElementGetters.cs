/*
 * Looks up Revit elements by integer id, unique id or handle string, and lists family instance ids
 * by family name. Handle strings are trimmed and cut at the first '|' or '#' by GetIdFromHandle.
 * If the rest parses as an integer it is used as an ElementId; otherwise it is used as a unique
 * id. The "AlsoFromLinkedDocs" lookups walk the documents from
 * DocumentHelpers.EnumerateAllDocuments, skipping unloaded ones, and return the first match. They
 * also report, through an out parameter, the Transformation of the document where the element was
 * found.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace pelriVio.UtilsMirror.Revit
{
  public class ElementGetters
  {
    // ---- handle helpers ----
    public static string GetIdFromHandle(string hdlIn) {
      if (string.IsNullOrWhiteSpace(hdlIn)) return null;
      var s = hdlIn.Trim();

      // Cuts at the first character that marks a host separator or break
      int cut = s.IndexOfAny(new[] { '|', '#' });
      return cut < 0 ? s : s.Substring(0, cut);
    }

    public static Element getElementAlsoFromLinkedDocs(Document document, int elementId) {
      return getElementAlsoFromLinkedDocs(document, new ElementId(elementId));
    }

    public static Element getElementAlsoFromLinkedDocs(Document document, int elementId, out Transform transform) {
      return getElementAlsoFromLinkedDocs(document, new ElementId(elementId), out transform);
    }

    public static Element getElementAlsoFromLinkedDocs(Document document, ElementId elementId) {
      return getElementAlsoFromLinkedDocs(document, elementId, out _);
    }

    /// <summary>
    /// An ElementId only means something within one document, so the first document in enumeration
    /// order that holds an element with this id wins.
    /// </summary>
    public static Element getElementAlsoFromLinkedDocs(Document document, ElementId elementId, out Transform transform) {
      foreach (DocumentInfo documentInfo in DocumentHelpers.EnumerateAllDocuments(document, includeUnloaded: false)){
        var element = documentInfo.Document.GetElement(elementId);
        if (element is not null) {
          transform = documentInfo.Transformation;
          return element;
        }
      }
      // Not finding the element gives null for both the element and the transform, so callers can
      // test either one.
      transform = null;
      return null;
    }

    public static Element getElementAlsoFromLinkedDocs(Document document, string uniqueId) {
      return getElementAlsoFromLinkedDocs(document, uniqueId, out _);
    }

    /// <summary>
    /// Same first-match walk as the ElementId overload, but matched by unique id string.
    /// </summary>
    public static Element getElementAlsoFromLinkedDocs(Document document, string uniqueId, out Transform transform) {
      foreach (DocumentInfo documentInfo in DocumentHelpers.EnumerateAllDocuments(document, includeUnloaded: false)){
        var element = documentInfo.Document.GetElement(uniqueId);
        if (element is not null) {
          transform = documentInfo.Transformation;
          return element;
        }
      }
      transform = null;
      return null;
    }

    /// <summary>
    /// Matches instances by the family name of their type, ignoring case under invariant culture.
    /// Returns an empty list when nothing matches.
    /// </summary>
    public static List<ElementId> getFamilyInstanceIdsByFamilyName(Document doc, string familyName) {
      FilteredElementCollector elementCollector = new FilteredElementCollector(doc);
      // The cast holds because OfClass already limits the collector to FamilyInstance; the name
      // test uses string.Equals, so a null familyName matches nothing.
      return new List<ElementId>(elementCollector.OfClass(typeof(FamilyInstance)).Where(e => ((FamilyInstance)e).Symbol.FamilyName.Equals(familyName, StringComparison.InvariantCultureIgnoreCase)).Select(x => x.Id));
    }

    public static Element getElementWithAnyId(Document document, string idOrUniqueId) {
      var id = GetIdFromHandle(idOrUniqueId);
      if (id is null) return null;
      // Searches only this document, never links; for example "42" becomes ElementId(42), while a
      // non-numeric id goes to the unique-id overload of GetElement.
      if (int.TryParse(id, out int number)) return document.GetElement(new ElementId(number));
      return document.GetElement(id);
    }



    public static Element getElementWithAnyIdAlsoFromLinkedDocs(Document document, string idOrUniqueId) {
      return getElementWithAnyIdAlsoFromLinkedDocs(document, idOrUniqueId, out _);
    }

    public static Element getElementWithAnyIdAlsoFromLinkedDocs(Document document, string idOrUniqueId, out Transform transform) {
      var id = GetIdFromHandle(idOrUniqueId);
      if (id is null) {
        transform = null;
        return null;
      }
      // Same numeric or unique-id split as getElementWithAnyId, but run across linked documents,
      // so the transform comes from whichever document matched.
      if (int.TryParse(id, out int number)) return getElementAlsoFromLinkedDocs(document, number, out transform);
      return getElementAlsoFromLinkedDocs(document, id, out transform);
    }

  }
}
