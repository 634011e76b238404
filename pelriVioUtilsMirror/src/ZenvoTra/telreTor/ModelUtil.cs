using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.General.Enums;
using pelriVio.UtilsMirror.Revit;
using pelriVio.UtilsMirror.Revit.DataStorage;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper;
using pelriVio.UtilsMirror.Revit.LevelOfGeometry;

namespace ZenvoTra.telreTor
{
    /// <summary>
    /// Holds all statics for getting revit elements by parameter definition
    /// </summary>
    internal static class ModelUtil
    {
        /// <summary>
        /// Writes every attribute of the node's "Attributes" children onto the room or space named
        /// by its "ElementId" attribute. Returns false when the id is missing or empty, nothing
        /// matches, or the match is not a SpatialElement.
        /// </summary>
        public static bool setRoomLabelingParams(UIApplication uiApp, ProNode par)
        {
            var tga_element_id = par.getAttrByName("ElementId");
            // Rejects a missing attribute, an empty value list, a null first value and an empty
            // string, so only a non-empty id reaches the lookup.
            if (tga_element_id == null || !(tga_element_id.values.Count > 0 && tga_element_id.values[0] != null)
                || (tga_element_id.values[0] as string == "")) return false;

            string id = tga_element_id.values[0] as string;
            // Only the host's own elements: a link's id would write onto the host element of that id.
            var eId = ElementGetters.getElementWithAnyId(uiApp.ActiveUIDocument.Document, id)?.Id;
            if (eId == null) return false;
   
            Document document = uiApp.ActiveUIDocument.Document;
            SpatialElement revEl = document.GetElement(eId) as SpatialElement;
            if (revEl == null) {
                return false;
            }

            // Parameters are collected on this transaction and only written when Submit runs.
            var transaction = SharedParametersManager.WriteToElements(uiApp);
            var children = par.children;
            foreach (var child in children)
                if(child.m_strName == "Attributes")
                {
                    var plist = child.m_attrs;
                    // Only the first value of each attribute is written, as text. A missing or
                    // non-string value becomes null.
                    foreach (ProNodeAttr p in plist)
                        transaction.AddParam(eId, p.m_strName, p.values.Count > 0 ? p.values[0] as string : null, EUnit.eUnitText, WritingTransaction_v2.ECreationMode.eCreate, WritingTransaction_v2.ETypeOrInstance.eDefault);
                }
            // Linked documents are included so the write can reach elements that live in a link.
            transaction.Submit(includeLinkedDocuments: true);
            return true;
        }

        /// <summary>
        /// Looks in the active document first and then in each linked document, returning the first
        /// match. The transform maps the owning document into the active one: identity for the
        /// active document, the link's transformation otherwise.
        /// </summary>
        internal static Element getRevitElement(
       UIApplication uiApp,
       ElementId id,
       out Document doc,
       out Transform transform)
        {
            var active_doc = uiApp.ActiveUIDocument.Document;
            var rv_element = active_doc.GetElement(id);
            if (rv_element != null)
            {
                doc = active_doc;
                transform = Transform.Identity;
                return rv_element;
            }

            // look into linked docs
            foreach (var linked_doc in DocumentHelpers.EnumerateAllDocuments(active_doc, includeActive_Document: false))
            {
                rv_element = linked_doc.Document.GetElement(id);
                if (rv_element != null)
                {
                    doc = linked_doc.Document;
                    transform = linked_doc.Transformation;
                    return rv_element;
                }
            }

            // On a miss both out values are null, so callers must check the returned element
            // before using them.
            doc = null;
            transform = null;
            return null;
        }

        /// <summary>
        /// Gets a revit element based on the id and also gives back the document it was found in.
        /// </summary>
        /// <param name="id">The id of the element.</param>
        /// <param name="doc">The document which contains the element.</param>
        /// <returns>The element or null if not found.</returns>
        public static Element getRevitElement(
            UIApplication uiApp,
            ElementId id,
            out Document doc)
        {
            // The transform is discarded; callers that need link coordinates must use the
            // four-argument overload.
            Transform bogus;
            return getRevitElement(uiApp, id, out doc, out bogus);
        }

    }
}
