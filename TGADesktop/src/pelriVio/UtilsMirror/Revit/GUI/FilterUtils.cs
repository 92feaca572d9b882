/*
 * Looks up parameter filters by name among all filter elements of a document, and by name or id
 * among the filters applied to a view. Every lookup returns null or false when nothing matches.
 */
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using System.Windows;

using System.Windows.Interop;

namespace pelriVio.UtilsMirror.Revit.GUI {
    public class FilterUtils {


        public static bool isFilterExistingInProject(Document doc, string filterName) {
            return getFilterInProject(doc, filterName) != null;
        }


        public static ParameterFilterElement getFilterInProject(Document doc, string filterName) {
            // Names are compared exactly, including case. If several filters share the name, only
            // the first found by the collector is returned.
            List<ParameterFilterElement> selectedFilters = new List<ParameterFilterElement>(new FilteredElementCollector(doc).OfClass(typeof(ParameterFilterElement)).Cast<ParameterFilterElement>().Where(e => e.Name == filterName));
            if (selectedFilters.Count > 0) {
                return selectedFilters.First();
            }
            return null;
        }

        /// <summary>
        /// Compares the view's filters with the given filter by name, not by id, so a different
        /// filter element with the same name also matches.
        /// </summary>
        public static ElementId getFilterIdFromView(Document doc, View view, ParameterFilterElement filter) {
            foreach (ElementId id in view.GetFilters()) {
                FilterElement filterElement = doc.GetElement(id) as FilterElement;
                if (filterElement.Name == filter.Name) {
                    return id;
                }
            }
            return null;
        }

        public static FilterElement getFilterFromView(Document doc, View view, ElementId filterId) {
            foreach (ElementId id in view.GetFilters()) {
                if (filterId == id) {
                    return doc.GetElement(id) as FilterElement;
                }
            }
            return null;
        }

        /// <summary>
        /// True only when the id is among the filters added to the view. Whether the filter is
        /// enabled or visible is not checked.
        /// </summary>
        public static bool isFilterActiveInView(Document doc, View view, ElementId filterId) {
            return getFilterFromView(doc, view, filterId) != null;
        }


    }
}
