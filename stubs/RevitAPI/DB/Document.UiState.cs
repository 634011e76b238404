// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    // What the user interface keeps per document (shared by all UIDocuments of it).
    internal sealed class DocumentUiState
    {
        internal readonly Queue<Reference[]> Picks = new Queue<Reference[]>();
        internal List<ElementId> SelectedIds = new List<ElementId>();
        internal List<ElementId> ShownElementIds = new List<ElementId>();
        internal int RedrawCount;
    }

    public partial class Document
    {
        internal readonly DocumentUiState UiState = new DocumentUiState();
    }
}
