/*
 * Traversal rule that cancels at family instances, optionally sparing those directly attached to
 * the start element. Each element's id is stored as prevElementId after its cancel check, so a
 * candidate sees the id of the element it was reached from.
 */
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.Traversion.TraversionRules {
	public class TRCancelOnFamilyInstances : RevitTraversion.ITraversionRule {
		/// <summary>
		/// When true, a FamilyInstance whose parent is the start element passes the cancel check.
		/// </summary>
		private bool bIgnoreFamilyInstancesDirectlyBesidesStartElement;

		public TRCancelOnFamilyInstances(bool bIgnoreFamilyInstancesDirectlyBesidesStartElement = false) {
			this.bIgnoreFamilyInstancesDirectlyBesidesStartElement = bIgnoreFamilyInstancesDirectlyBesidesStartElement;
		}

		public RevitTraversion.InitializeUserDataFunction getFunctionInitializeUserData() {
			return delegate(Dictionary<string, object> traversionUserData, Element startElement) {
				traversionUserData.Add ("TRCancelOnFamilyInstances.startElementId", startElement.Id.IntegerValue);
				traversionUserData.Add ("TRCancelOnFamilyInstances.prevElementId", -1);
			};
		}

		public RevitTraversion.FillUserDataObjectFunction getFunctionOnEachElement() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int inputConnectorId, int previousOutputConnectorId) {
				traversionUserData ["TRCancelOnFamilyInstances.prevElementId"] = curElement.Id.IntegerValue;
			};
		}

		public RevitTraversion.CancelCriteriaFunction getFunctionCancelCriteria() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int inputConnectorId, int previousOutputConnectorId) {
				int startElementId = (int) traversionUserData ["TRCancelOnFamilyInstances.startElementId"];
				int prevElementId = (int) traversionUserData ["TRCancelOnFamilyInstances.prevElementId"];

				// Example: start 100, flag true; a family instance next to 100 sees prevElementId
				// 100 and passes, while one two steps away sees its parent's id and is cancelled.
				// With the flag false every FamilyInstance is cancelled; the start element is
				// visited without a cancel check.
				if (curElement is FamilyInstance && (startElementId != prevElementId || bIgnoreFamilyInstancesDirectlyBesidesStartElement == false)) {
					return true;
				} else {
					return false;
				}
			};
		}

		public RevitTraversion.OnCancelFunction getFunctionOnCancel() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int inputConnectorId, int previousOutputConnectorId) {
			};
		}

		public RevitTraversion.OnPipeDeadEndFunction getFunctionOnPipeDeadEnd() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int openPipeConnector) {
				return;
			};
		}
	}
}
