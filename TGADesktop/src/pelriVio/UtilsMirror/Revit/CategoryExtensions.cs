/*
 * Revit view extensions that hide or show a category. They return false and change nothing when
 * the category cannot be hidden or is not found in the view's document.
 */
using System.ComponentModel;
using System.Security.Cryptography;

using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit
{
    public static class CategoryExtensions
    {
        public static bool ShowCategory(this View view, Category cat, bool show)
        {
            if (!view.CanCategoryBeHidden(cat.Id))
            {
                return false;
            }

            // Hidden is the inverse of show, so show=true unhides the category.
            view.SetCategoryHidden(cat.Id, !show);
            return true;
        }

        public static bool ShowCategory(this View view, BuiltInCategory bic, bool show)
        {
            var cat = view.Document.GetCategory(bic);
            if (cat == null)
            {
                return false;
            }

            return view.ShowCategory(cat, show);
        }

        public static Category GetCategory(this Document doc, BuiltInCategory bic)
        {
            return Category.GetCategory(doc, bic);
        }
    }
}
