/*
 * Traversal rule that lets the traversal leave the start element through one chosen connector
 * only. It stores the start id and, after each element's cancel check, that element's id, so a
 * candidate can tell whether it was reached straight from the start.
 */
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.Traversion.TraversionRules {
	public class TROnlyGoInOneDirection : RevitTraversion.ITraversionRule {
		/// <summary>
		/// Set by one constructor or the other; the unset one stays null or -1 and is skipped in
		/// the check.
		/// </summary>
		Connector connector;
		int connectorId = -1;

		public TROnlyGoInOneDirection (Connector connector) {
			this.connector = connector;
		}

		public TROnlyGoInOneDirection (int connectorId) {
			this.connectorId = connectorId;
		}

		public RevitTraversion.InitializeUserDataFunction getFunctionInitializeUserData() {
			return delegate(Dictionary<string, object> traversionUserData, Element startElement) {
				traversionUserData.Add ("TROnlyGoInOneDirection.startElementId", startElement.Id.IntegerValue);
				traversionUserData.Add ("TROnlyGoInOneDirection.prevElementId", -1);
			};
		}

		public RevitTraversion.FillUserDataObjectFunction getFunctionOnEachElement() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int inputConnectorId, int previousOutputConnectorId) {
				traversionUserData ["TROnlyGoInOneDirection.prevElementId"] = curElement.Id.IntegerValue;
			};
		}

		public RevitTraversion.CancelCriteriaFunction getFunctionCancelCriteria() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int inputConnectorId, int previousOutputConnectorId) {
				// Only the first step away from the start is filtered. Example: connectorId 3; a
				// neighbour reached through start connector 5 is cancelled, one reached through 3
				// passes, and deeper elements are never cancelled by this rule.
				if ((int)traversionUserData ["TROnlyGoInOneDirection.startElementId"] == (int)traversionUserData ["TROnlyGoInOneDirection.prevElementId"]) {
					if (connector != null && previousOutputConnectorId != connector.Id) {
						// the start element was left through another connector, so we stop here
						return true;
					}
					if (connectorId != -1 && previousOutputConnectorId != connectorId) {
						// the start element was left through another connector id, so we stop here
						return true;
					}
				}

				return false;
			};
		}

		public RevitTraversion.OnCancelFunction getFunctionOnCancel() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int inputConnectorId, int previousOutputConnectorId) {
			};
		}

		public RevitTraversion.OnPipeDeadEndFunction getFunctionOnPipeDeadEnd() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int openPipeConnector) {
			};
		}
	}
}
