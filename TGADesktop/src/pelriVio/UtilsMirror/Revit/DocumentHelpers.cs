/*
 * Lists the host document followed by its Revit link instances, wrapping each as a DocumentInfo.
 * Each DocumentInfo carries the document, a transform, and a map from host phase ids to the
 * matching phase ids in that document. For the host, the transform is identity and every phase
 * maps to itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
namespace pelriVio.UtilsMirror.Revit
{
    public class DocumentInfo
    {
        public DocumentInfo(Document document)
        {
            Document = document;
            Transformation = Transform.Identity;
            PhaseMap = document.Phases.OfType<Phase>().ToDictionary(p => p.Id, p => p.Id);
        }

        public DocumentInfo(RevitLinkInstance rli)
        {
            RevitLinkInstance = rli;
            Document = rli.GetLinkDocument();
            Transformation = rli.GetTotalTransform();
            RevitLinkType = rli.Document.GetElement(rli.GetTypeId()) as RevitLinkType;
            // An unloaded link has no document, so PhaseMap stays null and IsLinkedIfc stays
            // false.
            if (Document != null)
            {
                // Phases are matched by name. A host phase with no link phase of the same name
                // maps to InvalidElementId.
                PhaseMap = rli.Document.Phases.OfType<Phase>()
                              .ToDictionary(p => p.Id, p => Document.Phases.OfType<Phase>().FirstOrDefault(q => p.Name == q.Name)?.Id ?? ElementId.InvalidElementId);
                // True only for a linked document whose link type name ends in .ifc, .ifczip or
                // .ifcxml, ignoring case.
                IsLinkedIfc = Document.IsLinked && ifcExt.Any(ext => RevitLinkType.Name.EndsWith(ext, StringComparison.InvariantCultureIgnoreCase));
            }
        }
        public Document Document { get; }
        public bool IsLinkedIfc { get; }
        public RevitLinkType RevitLinkType { get; }
        public RevitLinkInstance RevitLinkInstance { get; }
        public Transform Transformation { get; }
        public IReadOnlyDictionary<ElementId, ElementId> PhaseMap { get; }

        private static string[] ifcExt = new string[] { ".ifc", ".ifczip", ".ifcxml" };
    }
    public static class DocumentHelpers
    {
        public static IEnumerable<DocumentInfo> EnumerateAllDocuments(this Document document, bool includeUnloaded = false)
        {
            // The host is always yielded first. Links are collected only when the enumeration goes
            // past the host.
            yield return new DocumentInfo(document);
            var links = new FilteredElementCollector(document)
                .OfCategory(BuiltInCategory.OST_RvtLinks)
                .OfClass(typeof(RevitLinkInstance)).OfType<RevitLinkInstance>();

            foreach (var link in links)
            {
                // Unloaded links are skipped unless includeUnloaded is set. When they are
                // included, their Document is null.
                if (includeUnloaded || link.GetLinkDocument() != null)
                {
                    yield return new DocumentInfo(link);
                }
            }
        }
    }
}
