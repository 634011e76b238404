// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType
    {
        Nothing,
        Element,
        PointOnElement,
        Edge,
        Face,
        LinkedElement,
        Subelement,
    }

    // Picks come from the queue the host filled (UIDocument.QueuePick); an empty queue is the user
    // pressing Esc.
    public partial class Selection
    {
        private readonly Document document;

        internal Selection(Document document)
        {
            this.document = document;
        }

        public Reference PickObject(ObjectType objectType) => PickObject(objectType, "");

        /// <summary>
        /// The object type and prompt are ignored, so the host's queued pick is returned, whereas
        /// Revit shows the prompt and lets the user pick only that type.
        /// </summary>
        public Reference PickObject(ObjectType objectType, string statusPrompt)
        {
            Reference[] pick = NextPick();
            if (pick.Length == 0)
                throw new Exceptions.OperationCanceledException("Nothing was picked.");
            return pick[0];
        }

        public IList<Reference> PickObjects(ObjectType objectType, string statusPrompt) => NextPick().ToList();

        private Reference[] NextPick()
        {
            if (document.UiState.Picks.Count == 0)
                throw new Exceptions.OperationCanceledException("The user cancelled the selection.");
            return document.UiState.Picks.Dequeue();
        }

        public ICollection<ElementId> GetElementIds() => document.UiState.SelectedIds.ToList();

        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            document.UiState.SelectedIds = elementIds?.ToList() ?? new List<ElementId>();
        }
    }
}
