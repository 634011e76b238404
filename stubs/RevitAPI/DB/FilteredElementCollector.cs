// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    // Goes over the document's element table; each call narrows the set by one more filter.
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document document;
        private readonly List<ElementFilter> filters = new List<ElementFilter>();

        public FilteredElementCollector(Document document)
        {
            this.document = document ?? throw new Exceptions.ArgumentNullException("document");
        }

        /// <summary>
        /// Revit throws an ArgumentException for an empty id collection; this stub accepts an empty
        /// set, and the collector then yields no elements.
        /// </summary>
        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds) : this(document)
        {
            var ids = new HashSet<ElementId>(elementIds);
            filters.Add(new PredicateFilter(e => ids.Contains(e.Id)));
        }

        /// <summary>
        /// This stub accepts any type and also matches its subclasses, while Revit rejects some
        /// Element subclasses that it cannot filter on natively (Room is one) with an
        /// ArgumentException.
        /// </summary>
        public FilteredElementCollector OfClass(Type type)
        {
            filters.Add(new ElementClassFilter(type));
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            filters.Add(new ElementCategoryFilter(category));
            return this;
        }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            filters.Add(filter ?? throw new Exceptions.ArgumentNullException("filter"));
            return this;
        }

        /// <summary>
        /// With no filter added this yields every element of the document, whereas Revit throws
        /// when a collector with no filter applied is iterated or converted.
        /// </summary>
        private IEnumerable<Element> Matching() => document.Elements.Where(e => filters.All(f => f.PassesFilter(e))).OrderBy(e => e.Id.IntegerValue).ToList();

        public IList<Element> ToElements() => Matching().ToList();

        public ICollection<ElementId> ToElementIds() => Matching().Select(e => e.Id).ToList();

        public Element FirstElement() => Matching().FirstOrDefault();

        public IEnumerator<Element> GetEnumerator() => Matching().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class ElementFilter
    {
        protected ElementFilter(bool inverted)
        {
            Inverted = inverted;
        }

        internal bool Inverted { get; }

        internal bool PassesFilter(Element element) => Matches(element) != Inverted;

        internal abstract bool Matches(Element element);
    }

    public abstract class ElementQuickFilter : ElementFilter
    {
        protected ElementQuickFilter(bool inverted) : base(inverted) { }
    }

    public abstract class ElementSlowFilter : ElementFilter
    {
        protected ElementSlowFilter(bool inverted) : base(inverted) { }
    }

    internal sealed class PredicateFilter : ElementQuickFilter
    {
        private readonly Func<Element, bool> predicate;

        internal PredicateFilter(Func<Element, bool> predicate) : base(false)
        {
            this.predicate = predicate;
        }

        internal override bool Matches(Element element) => predicate(element);
    }

    internal sealed class ElementClassFilter : ElementQuickFilter
    {
        internal ElementClassFilter(Type type) : base(false)
        {
            Type = type ?? throw new Exceptions.ArgumentNullException("type");
        }

        internal Type Type { get; }

        internal override bool Matches(Element element) => Type.IsInstanceOfType(element);
    }

    internal sealed class ElementCategoryFilter : ElementQuickFilter
    {
        internal ElementCategoryFilter(BuiltInCategory category) : base(false)
        {
            CategoryId = new ElementId(category);
        }

        internal ElementId CategoryId { get; }

        internal override bool Matches(Element element) => element.Category?.Id == CategoryId;
    }

    // inverted false passes element types, true passes the other elements.
    public class ElementIsElementTypeFilter : ElementQuickFilter
    {
        public ElementIsElementTypeFilter(bool inverted) : base(inverted) { }

        internal override bool Matches(Element element) => element.IsType;
    }

    public class LogicalOrFilter : ElementLogicalFilter
    {
        public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2) : base(new[] { filter1, filter2 }) { }

        internal override bool Matches(Element element) => Filters.Any(f => f.PassesFilter(element));
    }

    public abstract class ElementLogicalFilter : ElementFilter
    {
        protected ElementLogicalFilter(IList<ElementFilter> filters) : base(false)
        {
            Filters = filters.ToList();
        }

        internal IList<ElementFilter> Filters { get; }
    }
}
