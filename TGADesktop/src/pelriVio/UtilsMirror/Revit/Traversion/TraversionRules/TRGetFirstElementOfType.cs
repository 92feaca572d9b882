/*
 * Traversal rule that remembers the first visited element whose runtime type exactly equals the
 * given type, and can stop the traversal once it has one.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.Traversion.TraversionRules {
	public class TRGetFirstElementOfType : RevitTraversion.ITraversionRule {
		private bool bAbortIfFound;

		private Type type;

		private object retrievedElement;

		public TRGetFirstElementOfType (Type type, bool bAbortIfFound = false) {
			this.bAbortIfFound = bAbortIfFound;
			this.type = type;
		}

		public object getElement() {
			return retrievedElement;
		}

		public RevitTraversion.InitializeUserDataFunction getFunctionInitializeUserData() {
			return delegate(Dictionary<string, object> traversionUserData, Element startElement) {

			};
		}

		public RevitTraversion.FillUserDataObjectFunction getFunctionOnEachElement() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int inputConnectorId, int previousOutputConnectorId) {
				// Keeps the first match only; nothing resets it, so a reused instance keeps its
				// earlier result.
				if (retrievedElement == null) {
					// Exact type comparison: an instance of a subclass of the requested type is
					// not taken.
					if (curElement.GetType () == type) {
						retrievedElement = curElement;
					}
				}
			};
		}

		public RevitTraversion.CancelCriteriaFunction getFunctionCancelCriteria() {
			return delegate(Dictionary<string, object> traversionUserData, Element curElement, int inputConnectorId, int previousOutputConnectorId) {
				// With bAbortIfFound, every element checked after a match is cancelled, so the
				// remaining branches stop one step later; the start element itself can be the
				// match.
				return retrievedElement != null && bAbortIfFound == true;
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
