/*
 * Shows or hides a category in a view, reached directly or through a built-in category looked up
 * in the view's document.
 */
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit
{
    public static class CategoryExtensions
    {
        public static bool ShowCategory(this View view, Category cat, bool show)
        {
            // Categories the view cannot hide return false and leave the view unchanged.
            if (!view.CanCategoryBeHidden(cat.Id))
                return false;

            view.SetCategoryHidden(cat.Id, !show);
            return true;
        }

        public static bool ShowCategory(this View view, BuiltInCategory bic, bool show)
        {
            Category cat = view.Document.GetCategory(bic);
            if (cat == null)
                return false;

            return view.ShowCategory(cat, show);
        }

        public static Category GetCategory(this Document doc, BuiltInCategory bic)
        {
            return Category.GetCategory(doc, bic);
        }
    }
}
