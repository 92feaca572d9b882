/*
 * Traversal rule that collects the boundary connectors of the traversed network. Its own cancel
 * check never fires, so cancel boundaries come from other rules in the same traversal, while dead
 * ends come from unconnected connectors.
 */
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.Traversion.TraversionRules {
	class TRGetOutmostPhysicalConnectors : RevitTraversion.ITraversionRule {
		ConnectorSet outmostConnectors = new ConnectorSet ();
		/// <summary>
		/// True keeps the connector by which a cancelled element was entered; false keeps the
		/// connector ConnectorUtils.getConnectedPhysicalConnector returns for it, plus open
		/// connectors at dead ends.
		/// </summary>
		bool bGetOutsideConnectors;

		public TRGetOutmostPhysicalConnectors(bool bGetOutsideConnectors = false) {
			this.bGetOutsideConnectors = bGetOutsideConnectors;
		}

		public ConnectorSet getConnectors() {
			return outmostConnectors;
		}

		public RevitTraversion.InitializeUserDataFunction getFunctionInitializeUserData() {
			return delegate(Dictionary<string, object> traversionUserData, Element startElement) {
			};
		}

		public RevitTraversion.FillUserDataObjectFunction getFunctionOnEachElement() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int inputConnectorId, int previousOutputConnectorId) {
			};
		}

		public RevitTraversion.CancelCriteriaFunction getFunctionCancelCriteria() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int inputConnectorId, int previousOutputConnectorId) {
				return false;
			};
		}

		public RevitTraversion.OnCancelFunction getFunctionOnCancel() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int inputConnectorId, int previousOutputConnectorId) {
				Connector curCon = ConnectorUtils.getConnectorFromId(curElement, inputConnectorId);
				if (bGetOutsideConnectors) {
					outmostConnectors.Insert (curCon);
				} else {
					// A null result is skipped, so that cancel boundary adds nothing.
					Connector physicalCon = ConnectorUtils.getConnectedPhysicalConnector(curCon);
					if (physicalCon != null) {
						outmostConnectors.Insert (physicalCon);
					}
				}
			};
		}

		public RevitTraversion.OnPipeDeadEndFunction getFunctionOnPipeDeadEnd() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int openPipeConnectorId) {
				Connector openPipeCon = ConnectorUtils.getConnectorFromId (curElement, openPipeConnectorId);
				// Open ends are recorded only in the default mode; with bGetOutsideConnectors they
				// are ignored.
				if (!bGetOutsideConnectors) {
					outmostConnectors.Insert (openPipeCon);
				}
			};
		}
	}
}
