using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.General.PrimitiveUtils;
using System.Collections.Generic;
using System.Linq;

namespace pelriVio.UtilsMirror.Revit
{
    /// <summary>
    /// Utility methods for getting Revit elements
    /// </summary>
    public static class ElementGetters
    {
        #region Public methods
        /// <summary>
        /// Extracts the id from a user supplied handle, or returns null if none is defined.
        /// </summary>
        public static string GetIdFromHandle(string hdlIn)
        {
            // Null, empty and whitespace-only handles all give null, so callers need only one
            // check.
            if (string.IsNullOrWhiteSpace(hdlIn))
                return null;

            string hdl = hdlIn.Trim();
            // Everything from the first '|' or '#' on is dropped: " 1234|extra " gives "1234", and
            // "abc#5" gives "abc".
            int i = hdl.IndexOfAny(new char[] { '|', '#' });

            return (0 <= i)
                ? hdl.Substring(0, i)
                : hdl;
        }

        /// <summary>
        /// Get element by id from model and linked models
        /// </summary>
        public static Element getElementAlsoFromLinkedDocs(
            Document document,
            int elementId)
        {
            // An int is wrapped in an ElementId before the search, so both overloads search the
            // same way.
            return getElementAlsoFromLinkedDocs(document, new ElementId(elementId));
        }

        /// <summary>
        /// Get element by id from model and linked models. 
        /// If the element was found in linked doc, transform will be retrieved 
        /// representing transform from linked doc to host doc
        /// </summary>
        public static Element getElementAlsoFromLinkedDocs(
            Document document,
            int elementId,
            out Autodesk.Revit.DB.Transform transform)
        {
            return getElementAlsoFromLinkedDocs(document, new ElementId(elementId), out transform);
        }

        /// <summary>
        /// Get element by id from model and linked models
        /// </summary>
        public static Element getElementAlsoFromLinkedDocs(
            this Document document,
            ElementId elementId)
        {
            Autodesk.Revit.DB.Transform transform = null;
            return getElementAlsoFromLinkedDocs(document, elementId, out transform);
        }

        /// <summary>
        /// Get element by id from model and linked models. 
        /// If the element was found in linked doc, transform will be retrieved 
        /// representing transform from linked doc to host doc
        /// </summary>
        public static Element getElementAlsoFromLinkedDocs(
            Document document,
            ElementId elementId,
            out Autodesk.Revit.DB.Transform transform)
        {
            // The first document in enumeration order that holds the id wins. Numeric ids are not
            // unique across linked models, so a match may come from a different document than
            // intended.
            foreach (DocumentInfo documentInfo in DocumentHelpers.EnumerateAllDocuments(document, false))
            {
                Element elementFound = documentInfo.Document.GetElement(elementId);
                if (null != elementFound)
                {
                    // The transform is the one given with the matching document. Callers use it to
                    // place linked geometry in host coordinates.
                    transform = documentInfo.Transformation;
                    return elementFound;
                }
            }
            // The out transform is always assigned, and set to null when nothing is found.
            transform = null;

            return null;
        }

        /// <summary>
        /// Get element by unique id from model and linked models
        /// </summary>
        public static Element getElementAlsoFromLinkedDocs(
            Document document,
            string uniqueId)
        {
            Autodesk.Revit.DB.Transform transform = null;
            return getElementAlsoFromLinkedDocs(document, uniqueId, out transform);
        }

        /// <summary>
        /// Get element by unique id from model and linked models. 
        /// If the element was found in linked doc, transform will be retrieved 
        /// representing transform from linked doc to host doc
        /// </summary>
        public static Element getElementAlsoFromLinkedDocs(
            Document document,
            string uniqueId,
            out Autodesk.Revit.DB.Transform transform)
        {
            // Search is by unique id in the same document order, and the first match wins.
            foreach (DocumentInfo documentInfo in DocumentHelpers.EnumerateAllDocuments(document, false))
            {
                Element elementFound = documentInfo.Document.GetElement(uniqueId);
                if (null != elementFound)
                {
                    transform = documentInfo.Transformation;
                    return elementFound;
                }
            }
            transform = null;

            return null;
        }

        /// <summary>
        /// Get element by unknown id type from model
        /// </summary>
        public static Element getElementWithAnyId(
            Document document,
            string idOrUniqueId)
        {
            // The handle suffix is removed before parsing, so "1234|x" is treated as numeric id
            // 1234.
            string identity = GetIdFromHandle(idOrUniqueId);

            if (identity == null)
            {
                return null;
            }

            // id already is numeric
            if (int.TryParse(identity, out var id))
                return document.GetElement(new ElementId(id));

            // Only the given document is searched here. Linked models are searched by
            // getElementWithAnyIdAlsoFromLinkedDocs.
            return document.GetElement(identity);
        }

        /// <summary>
        /// Get element by unknown id type from model and linked models
        /// </summary>
        public static Element getElementWithAnyIdAlsoFromLinkedDocs(
            Document document,
            string idOrUniqueId)
        {
            Autodesk.Revit.DB.Transform transform = null;
            return getElementWithAnyIdAlsoFromLinkedDocs(document, idOrUniqueId, out transform);
        }

        /// <summary>
        /// Get element by unknown id type from model and linked models. 
        /// If the element was found in linked doc, transform will be retrieved 
        /// representing transform from linked doc to host doc
        /// </summary>
        public static Element getElementWithAnyIdAlsoFromLinkedDocs(
            Document document,
            string idOrUniqueId,
            out Autodesk.Revit.DB.Transform transform)
        {
            string identity = GetIdFromHandle(idOrUniqueId);

            if (identity == null)
            {
                // The out transform must be assigned before an early return.
                transform = null;
                return null;
            }

            // id already is numeric
            if (int.TryParse(identity, out var id))
                return getElementAlsoFromLinkedDocs(document, id, out transform);

            return getElementAlsoFromLinkedDocs(document, identity, out transform);
        }

        /// <summary>
        /// Retrieve all element ids from a given document and a family name
        /// </summary>
        public static List<ElementId> getFamilyInstanceIdsByFamilyName(Document doc, string familyName)
        {
            // Instances are matched by their family's name using equalsNoCase. An empty list means
            // no instance matched.
            return new List<ElementId>(new FilteredElementCollector(doc)
                    .OfClass(typeof(FamilyInstance))
                    .Where(e => ((FamilyInstance)e).Symbol.FamilyName.equalsNoCase(familyName))
                    .Select(x => x.Id));
        }

        #endregion
    }
}
