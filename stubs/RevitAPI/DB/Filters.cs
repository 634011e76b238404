// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class FilterElement : Element
    {
        protected FilterElement(Document document, string name) : base(document)
        {
            Name = name;
        }
    }

    // A view filter: elements of its categories that pass its element filter.
    public class ParameterFilterElement : FilterElement
    {
        private readonly List<ElementId> categories;

        private ParameterFilterElement(Document document, string name, ICollection<ElementId> categories, ElementFilter elementFilter) : base(document, name)
        {
            this.categories = categories.ToList();
            ElementFilter = elementFilter;
        }

        internal ElementFilter ElementFilter { get; }

        /// <summary>
        /// This stub checks only the name, and the categories are stored but never tested against
        /// elements; Revit also rejects categories or parameters it cannot filter on, and it needs
        /// an open transaction.
        /// </summary>
        public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories, ElementFilter elementFilter)
        {
            if (string.IsNullOrEmpty(name) || document.Elements.OfType<FilterElement>().Any(f => f.Name == name))
                throw new Exceptions.ArgumentException("The filter name is empty or already used.");
            return new ParameterFilterElement(document, name, categories, elementFilter);
        }
    }

    public abstract class FilterRule
    {
        internal abstract bool Passes(Element element);
    }

    // Compares a parameter's string value (of the element or of its type).
    public class FilterStringRule : FilterRule
    {
        internal FilterStringRule(ElementId parameterId, string value, bool caseSensitive)
        {
            ParameterId = parameterId;
            RuleString = value;
            CaseSensitive = caseSensitive;
        }

        internal ElementId ParameterId { get; }

        internal string RuleString { get; }

        internal bool CaseSensitive { get; }

        internal override bool Passes(Element element)
        {
            Element type = element.Document.GetElement(element.GetTypeId());
            Parameter parameter = Find(element) ?? (type != null ? Find(type) : null);
            string value = parameter?.AsString();
            return value != null && string.Equals(value, RuleString, CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }

        private Parameter Find(Element element) => element.AllParameters().FirstOrDefault(p => p.Id == ParameterId);
    }

    public static class ParameterFilterRuleFactory
    {
        public static FilterRule CreateEqualsRule(ElementId parameter, string value, bool caseSensitive)
        {
            return new FilterStringRule(parameter, value, caseSensitive);
        }
    }

    public class ElementParameterFilter : ElementSlowFilter
    {
        private readonly List<FilterRule> rules;

        public ElementParameterFilter(FilterRule rule) : base(false)
        {
            rules = new List<FilterRule> { rule };
        }

        internal override bool Matches(Element element) => rules.All(r => r.Passes(element));
    }

    public class Profile : GeometryObject
    {
        internal Profile(CurveArray curves)
        {
            Curves = curves;
        }

        public CurveArray Curves { get; }

        internal override IEnumerable<XYZ> BoundingPoints() => Curves.Curves.SelectMany(c => c.Tessellate());
    }
}
