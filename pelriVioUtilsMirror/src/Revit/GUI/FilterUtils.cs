/*
 * Finds parameter filters by name in a document and checks which filters a view has applied.
 * Project lookups scan every ParameterFilterElement and return the first one whose name matches.
 * View lookups walk the ids returned by View.GetFilters and return null when nothing matches.
 * isFilterExistingInProject and isFilterActiveInView are null checks on top of the getters.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.Revit.TransactionHandling;

namespace pelriVio.UtilsMirror.Revit.GUI
{
    public class FilterUtils
    {

        public static bool isFilterExistingInProject(Document doc, string filterName)
        {
            return (getFilterInProject(doc, filterName) != null);
        }

        public static ParameterFilterElement getFilterInProject(Document doc, string filterName)
        {
            // The name comparison is exact and case-sensitive; several filters may share a name,
            // and only the first one collected is kept.
            List<ParameterFilterElement> m = new List<ParameterFilterElement>(
                    from ParameterFilterElement e in
                        new FilteredElementCollector(doc).OfClass(typeof(ParameterFilterElement))
                    where e.Name == filterName
                    select e
                );

            // Returns null rather than throwing when no filter has that name.
            if (m.Count > 0)
                return m.First();
            else
                return null;
        }


        public static ElementId getFilterIdFromView(Document doc, View view, ParameterFilterElement filter)
        {
            ICollection<ElementId> ids = view.GetFilters();
            foreach (ElementId filterId in ids)
            {
                FilterElement filterInView = doc.GetElement(filterId) as FilterElement;
                // Filters are matched by name, not by id, so the result is the id of the filter
                // applied to the view that carries the given filter's name.
                if (filterInView.Name == filter.Name)
                    return filterId;
            }
            return null;
        }

        public static FilterElement getFilterFromView(Document doc, View view, ElementId filterId)
        {
            ICollection<ElementId> ids = view.GetFilters();
            foreach (ElementId id in ids)
            {
                // Compares the requested id with each filter applied to the view, so a filter that
                // exists in the project but is not added to this view yields null.
                if (filterId == id)
                    return doc.GetElement(id) as FilterElement;
            }
            return null;
        }

        /// <summary>
        /// "Active" here means only that the filter is applied to the view; its enabled or
        /// visibility state is not examined.
        /// </summary>
        public static bool isFilterActiveInView(Document doc, View view, ElementId filterId)
        {
            FilterElement f = getFilterFromView(doc, view, filterId);
            return (f != null);
        }

    }
}
