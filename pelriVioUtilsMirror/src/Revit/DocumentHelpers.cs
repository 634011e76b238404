/*
 * Wraps the host document or a link instance in a DocumentInfo holding the document, its transform
 * into host coordinates and a phase map, and lazily enumerates these for a host and its links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace pelriVio.UtilsMirror.Revit
{
    public class ProgressIndicatorWrapper : IDisposable
    {
        public ProgressIndicatorWrapper(bool useDummy, string title, string taskName, bool suppress = false, string subtaskName = "")
        {
        }

        public void Dispose()
        {
        }

        public static void InitializeBatch(string initialStatusMessage, int? numberOfJobs = null)
        {
        }

        public static void SetStatusMessage(string name, params object[] args)
        {
        }

        public static void SetStatusMessage(string subTaskName)
        {
        }

        public static void IncrementProgressValue()
        {
        }

        /// <summary>
        /// Returns false on every call, so callers polling for cancellation never stop early.
        /// </summary>
        public static bool IsCancelled()
        {
            return false;
        }
    }

    public class DocumentInfo
    {
        /// <summary>
        /// Host case: no transform applies and every phase maps to itself, giving the same
        /// dictionary shape the link constructor gets from its link type.
        /// </summary>
        public DocumentInfo(Document document)
        {
            this.Document = document;
            this.Transformation = Transform.Identity;
            this.PhaseMap = document.Phases.OfType<Phase>().ToDictionary<Phase, ElementId, ElementId>(p => p.Id, p => p.Id);
        }

        public DocumentInfo(RevitLinkInstance rli)
        {
            this.RevitLinkInstance = rli;
            // An unloaded link gives a null document; the early return below then leaves PhaseMap
            // null and IsLinkedIfc false, while the transform and link type are still set.
            this.Document = rli.GetLinkDocument();
            this.Transformation = rli.GetTotalTransform();
            this.RevitLinkType = rli.Document.GetElement(rli.GetTypeId()) as RevitLinkType;
            if (this.Document == null)
                return;
            this.PhaseMap = this.RevitLinkType?.GetPhaseMap() as IReadOnlyDictionary<ElementId, ElementId>;
            // The link type name suffix is matched case-insensitively, e.g. a type named
            // 'Site.IFCZIP' counts as IFC when the document is linked.
            this.IsLinkedIfc = this.Document.IsLinked && DocumentInfo.ifcExt.Any<string>(ext => this.RevitLinkType.Name.EndsWith(ext, StringComparison.InvariantCultureIgnoreCase));
        }

        public Document Document { get; }

        public bool IsLinkedIfc { get; }

        public RevitLinkType RevitLinkType { get; }

        public RevitLinkInstance RevitLinkInstance { get; }

        public Transform Transformation { get; }

        public IReadOnlyDictionary<ElementId, ElementId> PhaseMap { get; }

        private static string[] ifcExt = new string[]{ ".ifc", ".ifczip", ".ifcxml" };
    }

    public static class DocumentHelpers
    {
        /// <summary>
        /// True only for a non-linked document that is the active document of the UI application it
        /// belongs to.
        /// </summary>
        public static bool IsActive(this Document doc) => !doc.IsLinked && new UIDocument(doc).Application?.ActiveUIDocument?.Document == doc;

        /// <summary>
        /// Yields the host document first, then one entry per link instance, so a link placed twice
        /// appears twice. includeActive_Document: false leaves the host out.
        /// </summary>
        public static IEnumerable<DocumentInfo> EnumerateAllDocuments(this Document document, bool includeUnloaded = false, bool includeActive_Document = true)
        {
            if (includeActive_Document)
                yield return new DocumentInfo(document);

            IEnumerable<RevitLinkInstance> linkInstanceCollector = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_RvtLinks).OfClass(typeof(RevitLinkInstance)).OfType<RevitLinkInstance>();
            foreach (RevitLinkInstance rli in linkInstanceCollector)
            {
                // A null link document marks an unloaded link; such instances are yielded only
                // when includeUnloaded is set.
                if (includeUnloaded || rli.GetLinkDocument() != null)
                    yield return new DocumentInfo(rli);
            }
        }
    }
}
