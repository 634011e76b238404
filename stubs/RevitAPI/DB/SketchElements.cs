// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class SketchPlane : Element
    {
        private SketchPlane(Document document, Plane plane) : base(document)
        {
            Plane = plane;
        }

        internal Plane Plane { get; }

        /// <summary>
        /// GetPlane is internal in this stub, whereas Revit's SketchPlane.GetPlane is public.
        /// </summary>
        internal Plane GetPlane() => Plane;

        public static SketchPlane Create(Document document, Plane plane)
        {
            return new SketchPlane(document, plane ?? throw new Exceptions.ArgumentNullException("plane"));
        }
    }

    public enum FamilyElementVisibilityType
    {
        Model,
        ViewSpecific,
    }

    public class FamilyElementVisibility
    {
        public FamilyElementVisibility(FamilyElementVisibilityType type)
        {
            VisibilityType = type;
        }

        internal FamilyElementVisibilityType VisibilityType { get; }
        public bool IsShownInCoarse { get; set; } = true;
        public bool IsShownInMedium { get; set; } = true;
        public bool IsShownInFine { get; set; } = true;
    }

    // A curve drawn in the model on a sketch plane.
    public abstract class CurveElement : Element
    {
        protected CurveElement(Document document, Curve curve, SketchPlane sketchPlane) : base(document)
        {
            SketchPlane = sketchPlane;
            Location = new LocationCurve(curve) { Owner = this };
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Lines);
        }

        public SketchPlane SketchPlane { get; }

        /// <summary>
        /// GeometryCurve is internal and read-only here, and the visibility is an internal
        /// property, whereas Revit's CurveElement has a public GeometryCurve with a setter and a
        /// public GetVisibility.
        /// </summary>
        internal Curve GeometryCurve => ((LocationCurve)Location).Curve;

        internal FamilyElementVisibility Visibility { get; private set; }

        public void SetVisibility(FamilyElementVisibility visibility)
        {
            Change(Visibility, visibility, v => Visibility = v);
        }

        internal override bool DependsOn(Element other) => other == SketchPlane || base.DependsOn(other);
    }

    // Detail curves are drawn in views; none are made here.
    public class DetailCurve : CurveElement
    {
        internal DetailCurve(Document document, Curve curve, SketchPlane sketchPlane) : base(document, curve, sketchPlane)
        {
        }
    }

    public class ModelCurve : CurveElement
    {
        internal ModelCurve(Document document, Curve curve, SketchPlane sketchPlane) : base(document, curve, sketchPlane)
        {
        }

        internal static ModelCurve Create(Document document, Curve curve, SketchPlane sketchPlane)
        {
            if (curve is Line)
                return new ModelLine(document, curve, sketchPlane);
            if (curve is Arc)
                return new ModelArc(document, curve, sketchPlane);
            return new ModelCurve(document, curve, sketchPlane);
        }
    }

    public class ModelLine : ModelCurve
    {
        internal ModelLine(Document document, Curve curve, SketchPlane sketchPlane) : base(document, curve, sketchPlane)
        {
        }
    }

    public class ModelArc : ModelCurve
    {
        internal ModelArc(Document document, Curve curve, SketchPlane sketchPlane) : base(document, curve, sketchPlane)
        {
        }
    }

    public class ModelCurveArray : IEnumerable
    {
        private readonly List<ModelCurve> items = new List<ModelCurve>();
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public ModelCurve get_Item(int index) => items[index];
        public void Append(ModelCurve item) => items.Add(item);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    // A form of a family (extrusion, free form): its geometry is a solid.
    public abstract class GenericForm : Element
    {
        protected GenericForm(Document document, Solid solid, bool isSolid) : base(document)
        {
            IsSolid = isSolid;
            foreach (Face face in solid.FaceList)
                face.OwnerId = Id;
            geometry.Add(solid);
            // Whether the form is shown (Yes/No); a family parameter can drive it.
            AddParameter(new InternalDefinition(BuiltInParameter.FAMILY_ELEM_VISIBILITY_TYPE, "Visible", ParameterType.YesNo), false, 1);
        }

        /// <summary>
        /// IsSolid is internal and fixed when the form is made, whereas Revit's GenericForm has a
        /// public IsSolid that can also be set.
        /// </summary>
        internal bool IsSolid { get; }

        private Category subcategory;

        // The subcategory of the family category the form is drawn in (null: the category itself).
        public Category Subcategory
        {
            get => subcategory;
            set => Change(subcategory, value, v => subcategory = v);
        }

        internal FamilyElementVisibility Visibility { get; private set; }

        public void SetVisibility(FamilyElementVisibility visibility)
        {
            Change(Visibility, visibility, v => Visibility = v);
        }
    }

    public class Extrusion : GenericForm
    {
        internal Extrusion(Document document, Solid solid, bool isSolid, SketchPlane sketchPlane, double extrusionEnd) : base(document, solid, isSolid)
        {
            Sketch = sketchPlane;
            ExtrusionEnd = extrusionEnd;
        }

        internal SketchPlane Sketch { get; }

        internal double ExtrusionEnd { get; }
    }

    public class FreeFormElement : GenericForm
    {
        private FreeFormElement(Document document, Solid solid) : base(document, solid, true)
        {
        }

        internal static FreeFormElement Read(Document document, Solid geometry, bool isSolid) => new FreeFormElement(document, geometry, isSolid);

        private FreeFormElement(Document document, Solid solid, bool isSolid) : base(document, solid, isSolid)
        {
        }

        public static FreeFormElement Create(Document document, Solid geometry)
        {
            if (!document.IsFamilyDocument)
                throw new Exceptions.InvalidOperationException("Free form elements can only be created in family documents.");
            return new FreeFormElement(document, geometry ?? throw new Exceptions.ArgumentNullException("geometry"));
        }
    }

    public class ReferencePlane : Element
    {
        internal ReferencePlane(Document document, XYZ bubbleEnd, XYZ freeEnd, XYZ cutVector, View view) : base(document)
        {
            BubbleEnd = bubbleEnd;
            FreeEnd = freeEnd;
            Direction = freeEnd.Subtract(bubbleEnd).Normalize();
            Normal = Direction.CrossProduct(cutVector).Normalize();
            OwnerViewId = view?.Id ?? ElementId.InvalidElementId;
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_ReferencePlanes);
        }

        public XYZ BubbleEnd { get; }
        public XYZ FreeEnd { get; }
        public XYZ Direction { get; }
        public XYZ Normal { get; }
        public ElementId OwnerViewId { get; }
    }
}
