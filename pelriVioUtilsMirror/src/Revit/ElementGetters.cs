/*
 * Finds Revit elements from an integer id, a UniqueId string or a handle string, either in one
 * document or across every document that DocumentHelpers.EnumerateAllDocuments yields for it. The
 * handle-based methods first cut the input down with GetIdFromHandle. They then choose integer or
 * UniqueId lookup by whether the remainder parses as an int. The linked-document overloads all
 * funnel into two loops, one for each kind of id, which return the first match together with that
 * document's Transformation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

using pelriVio.UtilsMirror.General;

namespace pelriVio.UtilsMirror.Revit
{
    public static class ElementGetters
    {

        /// <summary>
        /// if the given UniqueId string contains an id, this method returns it, else it returns null
        /// </summary>
        /// <param name="hdlIn"></param>
        /// <returns></returns>
        public static string GetIdFromHandle(string hdlIn)
        {
            if (string.IsNullOrWhiteSpace(hdlIn)) { return null; }
            var result = hdlIn.Trim();
            var specialCharacterIndex = result.IndexOfAny(new[] { '|', '#' });
            return specialCharacterIndex < 0 ? result : result.Substring(0, specialCharacterIndex);
        }



        /// <summary>
        /// The int overloads only wrap the value in an ElementId and delegate, so they share the
        /// search order of the ElementId loop.
        /// </summary>
        public static Element getElementAlsoFromLinkedDocs(Document document, int elementId)
        {
            return getElementAlsoFromLinkedDocs(document, new ElementId(elementId));
        }

        public static Element getElementAlsoFromLinkedDocs(Document document, int elementId, out Transform transform)
        {
            return getElementAlsoFromLinkedDocs(document, new ElementId(elementId), out transform);
        }


        public static Element getElementAlsoFromLinkedDocs(this Document document, ElementId elementId)
        {
            Transform transform = null;
            return getElementAlsoFromLinkedDocs(document, elementId, out transform);
        }

        /// <summary>
        /// Checks the documents in the order they are yielded and stops at the first whose
        /// GetElement finds the id, passing out that document's Transformation; if none has it,
        /// both the element and transform are null.
        /// </summary>
        public static Element getElementAlsoFromLinkedDocs(Document document, ElementId elementId, out Transform transform)
        {
            foreach (DocumentInfo info in DocumentHelpers.EnumerateAllDocuments(document, false))
            {
                var element = info.Document.GetElement(elementId);

                if (element != null)
                {
                    transform = info.Transformation;
                    return element;
                }
            }

            transform = null;
            return null;
        }



        public static Element getElementAlsoFromLinkedDocs(Document document, string uniqueId)
        {
            Transform transform = null;
            return getElementAlsoFromLinkedDocs(document, uniqueId, out transform);
        }

        public static Element getElementAlsoFromLinkedDocs(Document document, string uniqueId, out Transform transform)
        {
            foreach (DocumentInfo info in DocumentHelpers.EnumerateAllDocuments(document, false))
            {
                var element = info.Document.GetElement(uniqueId);

                if (element != null)
                {
                    transform = info.Transformation;
                    return element;
                }
            }

            transform = null;
            return null;
        }


        /// <summary>
        /// Get the revit element by integer or uniqueId string
        /// </summary>
        /// <param name="document"></param>
        /// <param name="idOrUniqueId"></param>
        /// <returns>Element or null if element not found</returns>
        public static Element getElementWithAnyId(Document document, string idOrUniqueId)
        {
            // Unlike the AlsoFromLinkedDocs variants, this looks only in the given document.
            string id = GetIdFromHandle(idOrUniqueId);

            if (id == null) return null;


            int intId;
            // A remainder made of digits is read as an ElementId integer, anything else as a
            // UniqueId; for example "123|x" becomes "123" and resolves by ElementId 123.
            if (int.TryParse(id, out intId))
                return document.GetElement(new ElementId(intId));
            return document.GetElement(id);
        }


        public static Element getElementWithAnyIdAlsoFromLinkedDocs(Document document, string idOrUniqueId)
        {
            Transform transform = null;
            return getElementWithAnyIdAlsoFromLinkedDocs(document, idOrUniqueId, out transform);
        }

        public static Element getElementWithAnyIdAlsoFromLinkedDocs(Document document, string idOrUniqueId, out Transform transform)
        {

            string id = GetIdFromHandle(idOrUniqueId);

            // Returns early with a null transform so the out parameter is assigned on this path
            // too.
            if (id == null)
            {
                transform = null;
                return null;
            }

            int intId;
            if (int.TryParse(id, out intId))
                return getElementAlsoFromLinkedDocs(document, intId, out transform);
            return getElementAlsoFromLinkedDocs(document, id, out transform);
        }



        public static List<ElementId> getFamilyInstanceIdsByFamilyName(Document doc, string familyName)
        {
            // Matches on the family name of the instance's type, ignoring case under the invariant
            // culture. An empty list means no match.
            var result = new List<ElementId>(
            from e in new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance))
            where ((FamilyInstance)e).Symbol.FamilyName.Equals(familyName, StringComparison.InvariantCultureIgnoreCase)
            select e.Id);

            return result;
        }
    }
}
