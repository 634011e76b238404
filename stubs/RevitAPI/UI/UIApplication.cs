// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1,
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    // The user interface side of the application; several UIApplications over the same
    // Application share its state (the active document is kept on the Application).
    public partial class UIApplication
    {
        public UIApplication(Application application)
        {
            Application = application ?? throw new Exceptions.ArgumentNullException("application");
        }

        public Application Application { get; }

        // host side (set): the document of the active window
        public UIDocument ActiveUIDocument
        {
            get => Application.ActiveDocument != null && Application.ActiveDocument.IsValidObject ? new UIDocument(Application.ActiveDocument) : null;
            set => Application.ActiveDocument = value?.Document;
        }
    }

    public partial class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document ?? throw new Exceptions.ArgumentNullException("document");
        }

        public Document Document { get; }

        public UIApplication Application => new UIApplication(Document.Application);

        public Selection.Selection Selection => new Selection.Selection(Document);

        public View ActiveView => Document.ActiveView;

        // Counts the redraws asked for (there is no screen here).
        public void UpdateAllOpenViews()
        {
            Document.UiState.RedrawCount++;
        }

        // Shows the element: here it becomes the one last shown.
        public void ShowElements(Element element)
        {
            if (element == null)
                throw new Exceptions.ArgumentNullException("element");
            Document.UiState.ShownElementIds = new System.Collections.Generic.List<ElementId> { element.Id };
        }

        // host side: the elements ShowElements showed last
        public System.Collections.Generic.ICollection<ElementId> ShownElementIds => System.Linq.Enumerable.ToList(Document.UiState.ShownElementIds);

        // host side: queues what the user will pick next (one pick; PickObjects takes all its
        // references, PickObject and placements the first)
        public void QueuePick(params Reference[] references)
        {
            Document.UiState.Picks.Enqueue(references);
        }

        // The user places instances of the symbol at the queued picks' points (each in its own
        // transaction) and ends with Esc when no pick is left.
        public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol)
        {
            if (familySymbol == null)
                throw new Exceptions.ArgumentNullException("familySymbol");
            if (Document.IsModifiable)
                throw new Exceptions.InvalidOperationException("The placement cannot start inside a transaction.");
            while (Document.UiState.Picks.Count > 0)
            {
                Reference[] pick = Document.UiState.Picks.Dequeue();
                XYZ point = pick.Length > 0 && pick[0].GlobalPoint != null ? pick[0].GlobalPoint : XYZ.Zero;
                using (var transaction = new Transaction(Document, "Place " + familySymbol.Name))
                {
                    transaction.Start();
                    if (!familySymbol.IsActive)
                        familySymbol.Activate();
                    Document.Create.NewFamilyInstance(point, familySymbol, DB.Structure.StructuralType.NonStructural);
                    transaction.Commit();
                }
            }
            throw new Exceptions.OperationCanceledException("The user ended the placement.");
        }
    }
}
