/*
 * Traversal rule that only collects the id of every element that reaches the per-element step, in
 * depth-first visiting order, start element first.
 */
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.Traversion.TraversionRules {
	public class TRGetElementIds : RevitTraversion.ITraversionRule {
		/// <summary>
		/// Elements cancelled by another rule never reach the per-element step and are missing
		/// here. Nothing clears the list, so a reused instance keeps appending across traversals.
		/// </summary>
		List <ElementId> elementIds = new List<ElementId> ();

		/// <summary>
		/// Returns the live list, not a copy.
		/// </summary>
		public List<ElementId> getResultList() {
			return elementIds;
		}

		public RevitTraversion.InitializeUserDataFunction getFunctionInitializeUserData() {
			return delegate(Dictionary<string, object> traversionUserData, Element startElement) {
			};
		}

		public RevitTraversion.FillUserDataObjectFunction getFunctionOnEachElement() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int inputConnectorId, int previousOutputConnectorId) {
				elementIds.Add (curElement.Id);
			};
		}

		public RevitTraversion.CancelCriteriaFunction getFunctionCancelCriteria() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int inputConnectorId, int previousOutputConnectorId) {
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
