// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Wall : Element
    {
        // host side: a straight wall along the line
        public Wall(Document document, Line line, ElementId levelId) : base(document)
        {
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Walls);
            LevelId = levelId ?? ElementId.InvalidElementId;
            Location = new LocationCurve(line) { Owner = this };
        }
    }

    public class Material : Element
    {
        private Material(Document document, string name) : base(document)
        {
            Name = name;
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Materials);
        }

        public Color Color { get; set; } = new Color(127, 127, 127);

        // Percent, 0 (opaque) to 100.
        public int Transparency { get; set; }

        public bool UseRenderAppearanceForShading { get; set; }

        public static ElementId Create(Document document, string name)
        {
            if (string.IsNullOrEmpty(name) || document.Elements.OfType<Material>().Any(m => m.Name == name))
                throw new Exceptions.ArgumentException("The material name is empty or already used.");
            return new Material(document, name).Id;
        }
    }

    // A tag of an element (its type is the tag family's symbol).
    public class IndependentTag : Element
    {
        // host side: a tag of the element, with a symbol of a tag family; a tag of an element in a
        // linked document has no local element
        public IndependentTag(Document document, FamilySymbol tagSymbol, Element taggedElement) : base(document)
        {
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Tags);
            InitTypeId(tagSymbol.Id);
            TaggedLocalElementId = taggedElement.Document == document ? taggedElement.Id : ElementId.InvalidElementId;
        }

        public ElementId TaggedLocalElementId { get; }

        internal override bool DependsOn(Element other) => other.Id == TaggedLocalElementId || base.DependsOn(other);
    }

    // Text in a (tag) family document; its parameters name what it shows.
    public class TextElement : Element
    {
        // host side: a text (label) of a family document
        public TextElement(Document familyDocument, string text) : base(familyDocument)
        {
            Category = familyDocument.Settings.Categories.get_Item(BuiltInCategory.OST_TextNotes);
            Text = text ?? "";
        }

        public string Text { get; }
    }

    // An imported CAD drawing: its geometry as a symbol placed with a transform.
    public class ImportInstance : Instance
    {
        private readonly Transform transform;

        internal ImportInstance(Document document, IEnumerable<GeometryObject> geometryObjects, Transform transform) : base(document)
        {
            this.transform = transform;
            geometry.AddRange(geometryObjects);
        }

        internal override Transform GetTransform() => new Transform(transform);

        internal FamilyElementVisibility Visibility { get; private set; }

        public void SetVisibility(FamilyElementVisibility visibility)
        {
            Change(Visibility, visibility, v => Visibility = v);
        }
    }

    public enum CheckoutStatus
    {
        OwnedByCurrentUser,
        OwnedByOtherUser,
        NotOwned,
    }

    public static class WorksharingUtils
    {
        // Elements nobody has checked out are not owned.
        public static CheckoutStatus GetCheckoutStatus(Document document, ElementId elementId)
        {
            CheckoutStatus status;
            return document.checkouts.TryGetValue(elementId.IntegerValue, out status) ? status : CheckoutStatus.NotOwned;
        }
    }

    // Who has the elements of a workshared document checked out.
    public partial class Document
    {
        internal readonly Dictionary<int, CheckoutStatus> checkouts = new Dictionary<int, CheckoutStatus>();

        // host side: the element is checked out by the current user or another one (or by nobody)
        public void SetCheckoutStatus(ElementId elementId, CheckoutStatus status)
        {
            checkouts[elementId.IntegerValue] = status;
        }
    }

    public static class BuiltInFailures
    {
        public static class ImportFailures
        {
            public static FailureDefinitionId LostAcisObjectsOnImport { get; } = new FailureDefinitionId(new System.Guid("9c3f4a21-6b5e-4d8a-a0f2-37e1c5b8d402"));
        }
    }
}
