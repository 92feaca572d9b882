/*
 * Applies a tree of nodes to elements of the active Revit document. A node named "MetadataBatch"
 * runs each of its children through recursive calls inside one transaction, and commits only if
 * every child returns Success. Any other node names an element by its "elementId" attribute. Its
 * optional "Attributes" child is written as shared parameters, and after that its optional "EED"
 * child is written as extended data through EedManager. Each result is a new node named "Success"
 * or "Failure".
 */
using System;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows;
using pelriVio.UtilsMirror.Revit.DataStorage;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters;
using pelriVio.UtilsMirror.Revit.TransactionHandling;

namespace pelriVio.UtilsMirror.Revit.CommandWrappers {
    public class WriteMetaDataToElem {
        public static TGADesktop.telreTor.ProNode execute(UIApplication uiApp, TGADesktop.telreTor.ProNode par) {

            // A batch node carries no element of its own. Its children go through recursive calls,
            // so a child that is itself named "MetadataBatch" is run as a nested batch.
            if (par.m_strName == "MetadataBatch") {

                try {
                    using (var trans = TransactionManager.getTransaction(uiApp.ActiveUIDocument.Document, "pelriVio Building Update", true)) {
                        foreach (TGADesktop.telreTor.ProNode node in par.children) {
                            // A child's Failure fails the batch; leaving without commit rolls back
                            // what the batch has written so far.
                            if (execute(uiApp, node).m_strName != "Success") {
                                return new TGADesktop.telreTor.ProNode("Failure");
                            }
                        }
                        // The commit is reached only after every child has returned Success.
                        trans.commit(false);
                    }
                    return new TGADesktop.telreTor.ProNode("Success");
                } catch {
                    return new TGADesktop.telreTor.ProNode("Failure");
                }
            } else {
                // identify Element
                var attr_element_id = par.findAttr("elementId");
                // A node without an elementId attribute cannot name its target, so it fails.
                if (attr_element_id == null) {
                    return new TGADesktop.telreTor.ProNode("Failure");
                }
                // Only the first value is used. It is read with "as string", so a value of any
                // other type becomes null.
                string elementIdOrUniqueId = attr_element_id.m_values[0] as string;
                // The value may be either kind of id. The null-conditional turns an element that
                // is not found into a null id, and so into Failure.
                ElementId targetElemId = ElementGetters.getElementWithAnyId(uiApp.ActiveUIDocument.Document, elementIdOrUniqueId)?.Id;
                if (targetElemId == null) {
                    return new TGADesktop.telreTor.ProNode("Failure");
                }
                // - write meta data
                TGADesktop.telreTor.ProNode sharedParamProNode = par.findChild("Attributes");
                // The Attributes child is optional. Without it, no shared parameters are written.
                if (sharedParamProNode != null) {
                    try {
                        // Metadata is written before extended data; if it throws or fails, extended
                        // data is not attempted.
                        if (!SharedParametersManager.getInstance(uiApp).writeParamsViaProNode(sharedParamProNode, targetElemId)) {
                            return new TGADesktop.telreTor.ProNode("Failure");
                        }
                    } catch (Exception ex) {
                        // An exception, unlike a false return, is also shown to the user in a
                        // message box before Failure is returned.
                        MessageBox.Show("Schreiben eines Shared Parameters fehlgeschlagen: " + ex.Message);
                        return new TGADesktop.telreTor.ProNode("Failure");
                    }
                }
                // - write eed data
                TGADesktop.telreTor.ProNode eedProNode = par.findChild("EED");
                // The element is fetched again by id because the extended data writer takes an
                // Element. The EED child is optional, like Attributes.
                Element targetElem = uiApp.ActiveUIDocument.Document.GetElement(targetElemId);
                if (eedProNode != null && targetElem != null) {
                    try {
                        if (!EedManager.writeToElementViaProNode(uiApp.ActiveUIDocument.Document,
                            targetElem,
                            eedProNode)) {
                            return new TGADesktop.telreTor.ProNode("Failure");
                        }
                    } catch (Exception ex) {
                        MessageBox.Show("Schreiben der EED fehlgeschlagen: " + ex.Message);
                        return new TGADesktop.telreTor.ProNode("Failure");
                    }
                }
                // Success is also returned when the node has neither an Attributes nor an EED
                // child.
                return new TGADesktop.telreTor.ProNode("Success");
            }

        }
    }
}
