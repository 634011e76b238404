// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementType : Element
    {
        protected ElementType(Document document) : base(document)
        {
        }

        internal override bool IsType => true;

        public virtual string FamilyName => Category?.Name ?? "";
    }

    // A family: in a project a loaded family (its types are FamilySymbols, its content was read
    // from a family file or family document); in a family document the document's own family.
    public partial class Family : Element
    {
        internal Family(Document document, string name, Category familyCategory) : base(document)
        {
            Name = name;
            FamilyCategory = familyCategory;
            Category = familyCategory;
        }

        // The family of a family document (its OwnerFamily).
        internal Family(Document familyDocument, bool initial) : base(familyDocument, initial)
        {
            InitName(familyDocument.Title);
            FamilyCategory = familyDocument.Settings.Categories.get_Item(BuiltInCategory.OST_GenericModel);
            Category = FamilyCategory;
        }

        // The family file content and the family document read from it.
        internal XElement Content { get; private set; }
        internal Document Source { get; private set; }

        public Category FamilyCategory { get; internal set; }

        // Setting it changes the category of a family document's family.
        public ElementId FamilyCategoryId
        {
            get => FamilyCategory?.Id ?? ElementId.InvalidElementId;
            set
            {
                Category category = Document.Settings.Categories.Find(value);
                if (category == null || category.Parent != null)
                    throw new Exceptions.ArgumentException("The id is not the id of a top level category.");
                Change(FamilyCategory, category, c => { FamilyCategory = c; Category = c; });
            }
        }

        public bool IsEditable => Content != null;

        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(Symbols().Select(s => s.Id));

        internal IEnumerable<FamilySymbol> Symbols() => Document.Elements.OfType<FamilySymbol>().Where(s => s.Family == this);

        // Takes the content of a family file: one symbol per type (one named like the family when
        // it has no types), their type parameter values set when new or when overwriting; the
        // instances placed before get the instance parameters the family gained.
        internal void Load(XElement content, Document source, bool overwriteParameterValues, string onlySymbol)
        {
            XElement oldContent = Content;
            Document oldSource = Source;
            Document.RecordChange(() => { Content = oldContent; Source = oldSource; }, ChangeKind.Modified, Id);
            Content = content;
            Source = source;
            List<FamilyType> types = source.FamilyManager.Types.Cast<FamilyType>().ToList();
            IEnumerable<string> names = types.Count > 0 ? types.Select(t => t.Name) : new[] { Name };
            foreach (string typeName in names.Where(n => onlySymbol == null || n == onlySymbol))
            {
                FamilySymbol symbol = Symbols().FirstOrDefault(s => s.Name == typeName);
                bool isNew = symbol == null;
                if (isNew)
                    symbol = new FamilySymbol(this, typeName);
                if (isNew || overwriteParameterValues)
                    symbol.TakeTypeValues(types.FirstOrDefault(t => t.Name == typeName));
            }
            foreach (FamilyInstance instance in Document.Elements.OfType<FamilyInstance>().Where(i => i.Symbol.Family == this).ToList())
                instance.TakeInstanceParameters();
        }

        // The project's definition of a family parameter of this family.
        internal InternalDefinition ProjectDefinition(FamilyParameter familyParameter) => ParameterElement.ForFamilyParameter(this, familyParameter).GetDefinition();

        // The forms and model curves of the family, as its symbols show them.
        internal IEnumerable<GeometryObject> SymbolGeometry()
        {
            if (Source == null)
                return Enumerable.Empty<GeometryObject>();
            return Source.Elements.OfType<GenericForm>().Where(f => f.IsSolid).SelectMany(f => f.geometry)
                .Concat(Source.Elements.OfType<CurveElement>().Select(c => (GeometryObject)c.GeometryCurve));
        }
    }

    public partial class FamilySymbol : ElementType
    {
        private bool active;

        internal FamilySymbol(Family family, string name) : base(family.Document)
        {
            Family = family;
            Category = family.FamilyCategory;
            Name = name;
        }

        public Family Family { get; }

        public override string FamilyName => Family.Name;

        public bool IsActive => active;

        public void Activate()
        {
            if (!active)
                Change(active, true, v => active = v);
        }

        // The family type of the same name in the family's content.
        internal FamilyType FamilyType => Family.Source?.FamilyManager.Types.Cast<FamilyType>().FirstOrDefault(t => t.Name == Name);

        // The type parameters of the family, with the values of the family type.
        internal void TakeTypeValues(FamilyType type)
        {
            if (Family.Source == null)
                return;
            foreach (FamilyParameter familyParameter in Family.Source.FamilyManager.GetParameters().Where(p => !p.IsInstance))
            {
                InternalDefinition definition = Family.ProjectDefinition(familyParameter);
                Parameter parameter = AllParameters().FirstOrDefault(p => p.Definition == definition);
                if (parameter == null)
                {
                    parameter = new Parameter(this, definition, familyParameter.StorageType, false, familyParameter.GUID);
                    AttachParameter(parameter);
                }
                object value;
                if (type != null && type.values.TryGetValue(familyParameter, out value))
                {
                    object old = parameter.Value;
                    Parameter changed = parameter;
                    Document.RecordChange(() => changed.InitValue(old), ChangeKind.Modified, Id);
                    parameter.InitValue(value);
                }
            }
        }

        internal override bool DependsOn(Element other) => other == Family || base.DependsOn(other);
    }
}
