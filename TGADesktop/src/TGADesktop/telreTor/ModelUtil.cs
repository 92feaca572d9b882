/*
 * Finds host model elements for commands. setRoomLabelingParams reads an ElementId attribute from
 * a ProNode and resolves it in the active document to a spatial element. It then writes each
 * "Attributes" child's name/value pairs to that element's instance parameters. getRevitElement
 * looks up an id in the active document first, then in the documents DocumentHelpers enumerates,
 * and returns the owning document and its transformation.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.Revit;

namespace TGADesktop.telreTor
{
    internal static class ModelUtil
    {
        public static bool setRoomLabelingParams(UIApplication uiApp, ProNode par)
        {
            var idAttr = par.getAttrByName("ElementId");
            // Fails on a missing attribute, no values, a null first value, or an empty string.
            if (idAttr == null || idAttr.values.Count == 0 || idAttr.values[0] == null || idAttr.values[0] as string == "")
            {
                return false;
            }
            var id = idAttr.values[0] as string;

            // Only the active document is searched: its rooms and spaces are labelled.
            var targetElementId = ElementGetters.getElementWithAnyId(uiApp.ActiveUIDocument.Document, id)?.Id;
            if (targetElementId == null)
            {
                return false;
            }
            // Rooms, spaces and areas all derive from SpatialElement, so any of them passes.
            if (!(uiApp.ActiveUIDocument.Document.GetElement(targetElementId) is SpatialElement))
            {
                return false;
            }

            var room = uiApp.ActiveUIDocument.Document.GetElement(targetElementId) as SpatialElement;

            // Every child named "Attributes" is applied in order. If one fails, false is returned
            // and the changes from earlier children stay.
            foreach (var child in par.children)
            {
                if (child.m_strName == "Attributes")
                {
                    var attributes = new Dictionary<string, string>();
                    foreach (ProNodeAttr attr in child.m_attrs)
                    {
                        // Only each attribute's first value is used. A duplicate name within one
                        // child makes Dictionary.Add throw ArgumentException, and an attribute
                        // with no values throws.
                        attributes.Add(attr.m_strName, attr.values[0] as string);
                    }

                    if (!SharedParameterHandler.SynchronizeInstanceParams(room, attributes))
                        return false;
                }
            }
            // Also returns true when no "Attributes" child exists.
            return true;
        }

        /// <summary>
        /// An element in the active document takes precedence; only if none has this id are the
        /// enumerated documents searched in order. The first match wins.
        /// </summary>
        internal static Element getRevitElement(UIApplication uiApp, ElementId id, out Document doc,
            out Transform transform)
        {
            var activeDoc = uiApp.ActiveUIDocument.Document;
            var found = activeDoc.GetElement(id);
            if (found != null)
            {
                doc = activeDoc;
                // Active-document elements need no coordinate mapping.
                transform = Transform.Identity;
                return found;
            }
            foreach (DocumentInfo documentInfo in DocumentHelpers.EnumerateAllDocuments(activeDoc, false))
            {
                found = documentInfo.Document.GetElement(id);
                if (found != null)
                {
                    doc = documentInfo.Document;
                    transform = documentInfo.Transformation;
                    return found;
                }
            }
            // Out parameters must be assigned even when nothing is found.
            doc = null;
            transform = null;
            return null;
        }

        /// <summary>
        /// Same lookup, with the transformation discarded.
        /// </summary>
        public static Element getRevitElement(UIApplication uiApp, ElementId id, out Document doc)
        {
            Transform transform;
            return getRevitElement(uiApp, id, out doc, out transform);
        }
    }
}
