// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System.Linq;

namespace Autodesk.Revit.DB
{
    // What a document has from its start: project information and a phase in a project; the
    // owner family (with its part type) and its family manager (with manufacturer and model) in a
    // family document.
    public partial class Document
    {
        private void InitializeContent()
        {
            if (IsFamilyDocument)
            {
                OwnerFamily = new Family(this, true);
                FamilyManager = new FamilyManager(this);
                Loading = true;
                OwnerFamily.AddParameter(new InternalDefinition(BuiltInParameter.FAMILY_CONTENT_PART_TYPE, "Part Type", ParameterType.Integer));
                FamilyManager.AddBuiltInParameter(BuiltInParameter.ALL_MODEL_MANUFACTURER, "Manufacturer");
                FamilyManager.AddBuiltInParameter(BuiltInParameter.ALL_MODEL_MODEL, "Model");
                Loading = false;
            }
            else
            {
                ProjectInformation = new ProjectInfo(this);
                new Phase(this, "New Construction");
            }
        }

        public ProjectInfo ProjectInformation { get; private set; }

        public PhaseArray Phases => new PhaseArray(Elements.OfType<Phase>().OrderBy(p => p.Id.IntegerValue));

        public Family OwnerFamily { get; private set; }

        public FamilyManager FamilyManager { get; private set; }

        // host side: the view shown in the document's active window
        public View ActiveView { get; set; }
    }
}
