/*
 * Traversal rule that stops where the path bends. Each visited element writes its id and input
 * connector into the per-branch user data; because the cancel check runs before that write, a
 * candidate compares itself with the element it was reached from. It cancels when its input
 * connector has no opposing connector, or when its input normal differs from the previous
 * element's input normal.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.Traversion.TraversionRules {
	public class TRCancelOnCurves : RevitTraversion.ITraversionRule {
		public RevitTraversion.InitializeUserDataFunction getFunctionInitializeUserData() {
			return delegate(Dictionary<string, object> traversionUserData, Element startElement) {
				// -1 marks no previous input; the start element is entered with connector id -1,
				// so its direct neighbours never get as far as comparing normals.
				traversionUserData.Add ("TRCancelOnCurves.prevInputConnectorId", -1);
				traversionUserData.Add ("TRCancelOnCurves.prevElementId", -1);
			};
		}

		public RevitTraversion.FillUserDataObjectFunction getFunctionOnEachElement() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int inputConnectorId, int previousOutputConnectorId) {
				traversionUserData ["TRCancelOnCurves.prevInputConnectorId"] = inputConnectorId;
				traversionUserData ["TRCancelOnCurves.prevElementId"] = curElement.Id.IntegerValue;
			};
		}

		public RevitTraversion.CancelCriteriaFunction getFunctionCancelCriteria() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int inputConnectorId, int previousOutputConnectorId) {
				Connector curCon = ConnectorUtils.getConnectorFromId(curElement, inputConnectorId);
				XYZ normalInitial = curCon.CoordinateSystem.BasisZ;

				// Without another connector that ConnectorUtils.areConnectorsOpposing pairs with
				// the entry connector, the element is cancelled before any normal is compared.
				bool hasOpposingConnector = false;
				foreach(Connector otherCon in ConnectorUtils.getConnectors(curElement, false)) {
					if (otherCon != curCon && ConnectorUtils.areConnectorsOpposing (otherCon, curCon, true, false)) {
						hasOpposingConnector = true;
						break;
					}
				}
				if (!hasOpposingConnector) {
					return true;
				} 

				// if recursion reached this method here, inputConnectorId is not -1 (id of the start element)
				int previousElementId = (int) traversionUserData ["TRCancelOnCurves.prevElementId"];
				int beforeTheBeforeInputConnectorId = (int) traversionUserData ["TRCancelOnCurves.prevInputConnectorId"];

				if (previousElementId < 0 || beforeTheBeforeInputConnectorId < 0) {
					// there is no previous element of which it's connected connector's coordinate system normal to be compared
					return false;
				}

				// The previous element is looked up again in the document, so one deleted during
				// traversal ends this branch.
				Element previousElement = curElement.Document.GetElement (new ElementId (previousElementId));
				if (previousElement == null) {
					// cancel on deleted elements
					return true;
				}

				Connector previousElementConnector = ConnectorUtils.getConnectorFromId (previousElement, beforeTheBeforeInputConnectorId);
				if (previousElementConnector == null) {
					// cancel on elements with deleted connectors
					return true;
				}

				// Both normals are normalized first, so only direction counts; equal directions
				// let the traversal go on.
				if (previousElementConnector.CoordinateSystem.BasisZ.Normalize().IsAlmostEqualTo (normalInitial.Normalize())) {
					// compare coordinate system normal of current input and of one before's involved connector
					return false;
				}

				return true;
			};
		}

		public RevitTraversion.OnCancelFunction getFunctionOnCancel() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int inputConnectorId, int previousOutputConnectorId) {
				return;
			};
		}

		public RevitTraversion.OnPipeDeadEndFunction getFunctionOnPipeDeadEnd() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int openPipeConnector) {
				return;
			};
		}
	}
}
