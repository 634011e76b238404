// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ViewType
    {
        Undefined,
        FloorPlan,
        CeilingPlan,
        Elevation,
        ThreeD,
        Section,
        DrawingSheet,
        Schedule,
    }

    public partial class View : Element
    {
        private readonly HashSet<int> hiddenCategories = new HashSet<int>();
        private readonly List<ElementId> filters = new List<ElementId>();
        private readonly Dictionary<int, OverrideGraphicSettings> filterOverrides = new Dictionary<int, OverrideGraphicSettings>();

        // host side: a view of the document
        public View(Document document, ViewType viewType, string name) : base(document)
        {
            ViewType = viewType;
            Name = name ?? "";
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Views);
            // A view of a project shows its latest phase.
            Phase phase = document.Phases.Cast<Phase>().LastOrDefault();
            if (phase != null)
            {
                var phaseParameter = new Parameter(this, new InternalDefinition(BuiltInParameter.VIEW_PHASE, "Phase", ParameterType.Invalid), StorageType.ElementId, false, System.Guid.Empty);
                phaseParameter.InitValue(phase.Id);
                AttachParameter(phaseParameter);
            }
        }

        public ViewType ViewType { get; }

        public XYZ ViewDirection { get; internal set; } = XYZ.BasisZ.Negate();

        public XYZ Origin { get; internal set; } = XYZ.Zero;

        public Level GenLevel { get; internal set; }

        public SketchPlane SketchPlane { get; set; }

        /// <summary>
        /// Always false in this stub; in Revit a view template reports true.
        /// </summary>
        public bool IsTemplate => false;

        // Categories of views, annotation and links cannot be hidden here.
        public bool CanCategoryBeHidden(ElementId categoryId) => categoryId != null && categoryId != ElementId.InvalidElementId;

        /// <summary>
        /// No check is made here that the category may be hidden, and CanCategoryBeHidden accepts
        /// any valid id, whereas Revit refuses categories that cannot be hidden in the view and
        /// throws for them.
        /// </summary>
        public void SetCategoryHidden(ElementId categoryId, bool hide)
        {
            bool wasHidden = hiddenCategories.Contains(categoryId.IntegerValue);
            if (wasHidden == hide)
                return;
            Change(wasHidden, hide, h => { if (h) hiddenCategories.Add(categoryId.IntegerValue); else hiddenCategories.Remove(categoryId.IntegerValue); });
        }

        // host side: whether the category is hidden in the view
        public bool GetCategoryHidden(ElementId categoryId) => hiddenCategories.Contains(categoryId.IntegerValue);

        public ICollection<ElementId> GetFilters() => filters.ToList();

        public void AddFilter(ElementId filterElementId)
        {
            if (filters.Contains(filterElementId))
                return;
            Document.RecordChange(() => filters.Remove(filterElementId), ChangeKind.Modified, Id);
            filters.Add(filterElementId);
        }

        public OverrideGraphicSettings GetFilterOverrides(ElementId filterElementId)
        {
            OverrideGraphicSettings settings;
            return filterOverrides.TryGetValue(filterElementId.IntegerValue, out settings) ? settings : new OverrideGraphicSettings();
        }

        public void SetFilterOverrides(ElementId filterElementId, OverrideGraphicSettings overrideGraphicSettings)
        {
            OverrideGraphicSettings old;
            filterOverrides.TryGetValue(filterElementId.IntegerValue, out old);
            Document.RecordChange(() => { if (old == null) filterOverrides.Remove(filterElementId.IntegerValue); else filterOverrides[filterElementId.IntegerValue] = old; }, ChangeKind.Modified, Id);
            filterOverrides[filterElementId.IntegerValue] = overrideGraphicSettings;
        }
    }

    public class ViewPlan : View
    {
        // host side: a plan view of a level
        public ViewPlan(Document document, ViewType viewType, string name, Level level) : base(document, viewType, name)
        {
            GenLevel = level;
        }
    }

    public class View3D : View
    {
        // host side: a 3D view
        public View3D(Document document, string name) : base(document, ViewType.ThreeD, name)
        {
            ViewDirection = new XYZ(-1.0, 1.0, -1.0).Normalize();
        }
    }

    public class OverrideGraphicSettings
    {
        // host side (get): the colour the view draws projection lines with
        public Color ProjectionLineColor { get; private set; }

        // host side (get): the colour of the surface pattern in the view
        public Color SurfaceForegroundPatternColor { get; private set; }

        public OverrideGraphicSettings SetProjectionLineColor(Color color)
        {
            ProjectionLineColor = color;
            return this;
        }

        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color color)
        {
            SurfaceForegroundPatternColor = color;
            return this;
        }
    }

    public class Level : Element
    {
        // host side: a level of the project at the elevation (feet)
        public Level(Document document, string name, double elevation) : base(document)
        {
            Name = name ?? "";
            Elevation = elevation;
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Levels);
        }

        internal double Elevation { get; }
    }

    public class Phase : Element
    {
        internal Phase(Document document, string name) : base(document, true)
        {
            InitName(name);
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Phases);
        }
    }

    public class PhaseArray : System.Collections.IEnumerable
    {
        private readonly List<Phase> items;
        internal PhaseArray(IEnumerable<Phase> items)
        {
            this.items = items.ToList();
        }
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public Phase get_Item(int index) => items[index];
        public System.Collections.IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class ProjectInfo : Element
    {
        internal ProjectInfo(Document document) : base(document, true)
        {
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_ProjectInformation);
        }
    }
}
