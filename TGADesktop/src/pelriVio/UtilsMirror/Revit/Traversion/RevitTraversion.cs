using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.Traversion {
	/*
	 * Usage:
	 * 
	 * The RevitTraversion can traverse all elements connected with connectors to a starting element. You only need
	 *  one function RevitTraversion.traverse() which triggers functions defined by an interface ITraversionRule.
	 *  To add your own rules implement this interface and add them to RevitTraversion with RevitTraversion.addRule().
	 */
	public class RevitTraversion {
		/// <summary>
		/// Rules run in the order they were added; every callback loops over this list, so rule
		/// order decides the order of side effects on shared user data.
		/// </summary>
		private List<ITraversionRule> traversionRules = new List<ITraversionRule>();
		/// <summary>
		/// Keyed by integer element id and cleared at the start of each call to traverse, so a second
		/// call on the same instance walks afresh.
		/// </summary>
		private Dictionary<int, bool> alreadyVisited = new Dictionary<int, bool>();
        private static bool bDebug = false;

		public delegate void InitializeUserDataFunction(Dictionary<string, object> traversionUserData, Element startElement);
		public delegate void FillUserDataObjectFunction(Dictionary<string, object> traversionUserData, Element curElement, int inputConnectorId, int previousOutputConnectorId);
		public delegate bool CancelCriteriaFunction( Dictionary<string, object> traversionUserData, Element curElement, int inputConnectorId, int previousOutputConnectorId);
		public delegate void OnCancelFunction( Dictionary<string, object> traversionUserData, Element curElement, int inputConnectorId, int previousOutputConnectorId);
		public delegate void OnPipeDeadEndFunction (Dictionary<string, object> traversionUserData, Element curElement, int openPipeConnectorId);

		/*
		 * This interface is the mechanism to define several traversion rules. 
		 * Insert custom behavior to the methods by implementing this interface.
         * 
         * getFunction* methods specify which code to execute at each element, when traversion of an element
         *  is to be cancelled, on cancelling of an element and on pipes if traversion enters a dead ending.
         *  
         *  Arguments to the passed functions are a user provided dictionary to share data of the traversion
         *  one element which is traversed, the id of the connector through which the element is entered
         *  and the last connector the traversion track came from.
		 */
		public interface ITraversionRule {
			InitializeUserDataFunction getFunctionInitializeUserData ();
			FillUserDataObjectFunction getFunctionOnEachElement ();
			CancelCriteriaFunction getFunctionCancelCriteria();
			OnCancelFunction getFunctionOnCancel ();
			OnPipeDeadEndFunction getFunctionOnPipeDeadEnd ();
		}

		/*
		 * Private method only called by traverseRecursively.
		 * 
         * Returns a copy of a user provided dictionary to be used at the traversion of one specific path.
		 */
		private Dictionary<string, object> copyTraversionData(Dictionary<string, object> dataToBeCopied) {
			Dictionary<string, object> copy = new Dictionary<string, object>();

			foreach (KeyValuePair<string,object> item in dataToBeCopied) {
				copy.Add (item.Key, item.Value);
			}

			return copy;
		}

        /*
         * Add a traversion rule to the system
         */ 
		public void addRule(ITraversionRule traversionRule) {
			traversionRules.Add (traversionRule);
		}

        /*
         * Called to start. This method cycles through all added traversion rules
         *  to get data to start traversion with from the rule.
         *  Finally, traverseRecursively is called to start.
         */ 
		public void traverse(Element startElement) {
			Dictionary<string, object> traversionUserData = new Dictionary<string, object> ();

			foreach (ITraversionRule traversionRule in traversionRules) {
				traversionRule.getFunctionInitializeUserData ()(traversionUserData, startElement);
			}

			// The start element is marked before recursion so a neighbour pointing back to it
			// never re-enters it.
			alreadyVisited.Clear ();
			alreadyVisited.Add (startElement.Id.IntegerValue, true);

			// Canceling is disabled for the start element, so cancel criteria are never asked with
			// inputConnectorId and previousOutputConnectorId of -1.
			traverseRecursively (0, startElement, traversionUserData, false, -1, -1);
		}

        /*
         * Called by traverse and recursively by itself.
         * 
         * Executes the according methods for each passed input parameter for rule config, one element and 
         * so forth.
         */ 
		private void traverseRecursively(int iLevel, Element startElement, Dictionary<string, object> traversionUserData, bool enableCanceling, int inputConnectorId, int previousOutputConnectorId) {
			string indent = "";
			for (int i = 0; i < iLevel; i++) {
				indent += "  ";
			}

			string indent2 = "";
			for (int i = 0; i < 10 - iLevel; i++) {
				indent2 += "  ";
			}

			ConnectorSet startElementConnectors = ConnectorUtils.getConnectors (startElement, false);
			
			// Every rule's criterion is evaluated, with no early exit; if any returns true, every
			// rule's OnCancel runs and the element is neither processed nor expanded.
			if (enableCanceling) {
				bool bCancel = false;
				foreach (ITraversionRule traversionRule in traversionRules) {
					if (traversionRule.getFunctionCancelCriteria () (traversionUserData, startElement, inputConnectorId, previousOutputConnectorId)) {
						bCancel = true;
					}
				}

				if (bCancel) {
					foreach (ITraversionRule traversionRule in traversionRules) {
						traversionRule.getFunctionOnCancel () (traversionUserData, startElement, inputConnectorId, previousOutputConnectorId);
					}
					return;
				}
			}

			// do user defined stuff at each element
			foreach (ITraversionRule traversionRule in traversionRules) {
				traversionRule.getFunctionOnEachElement ()(traversionUserData, startElement, inputConnectorId, previousOutputConnectorId);
			}

			foreach (Connector connector in startElementConnectors) {
				// Only End, Physical and Curve connectors are followed; other connector types are
				// neither traversed nor reported as dead ends.
				if (connector.ConnectorType == ConnectorType.End || connector.ConnectorType == ConnectorType.Physical || connector.ConnectorType == ConnectorType.Curve) {
					bool bFoundSomethingToTraverseTo = false;
					foreach (Connector subConnector in connector.AllRefs) {
						if (subConnector.ConnectorType == ConnectorType.End || subConnector.ConnectorType == ConnectorType.Physical || subConnector.ConnectorType == ConnectorType.Curve) {
							Autodesk.Revit.DB.Element elementToTraverse = subConnector.Owner;
							// AllRefs can include connectors owned by the element itself; these
							// are skipped and do not count as a connection.
							if (elementToTraverse.Id == startElement.Id) {
								// don't auto-traverse to self
							} else {
								// connector is connected
								bFoundSomethingToTraverseTo = true;

								// An element is marked visited before descending, so in a loop it
								// is entered only once, through whichever path reaches it first.
								if (!alreadyVisited.ContainsKey (elementToTraverse.Id.IntegerValue)) {
									alreadyVisited.Add (elementToTraverse.Id.IntegerValue, true);
									// Each child gets its own copy of the user data, so values set
									// further down one branch never reach sibling branches or the
									// parent.
									traverseRecursively (iLevel + 1, elementToTraverse, copyTraversionData (traversionUserData), true, subConnector.Id, connector.Id);
								}
							}
						}
					}

					// A connector counts as a dead end only when no other element is attached; a
					// connector whose neighbour was already visited is not reported.
					if (bFoundSomethingToTraverseTo == false) {
						foreach(ITraversionRule traversionRule in traversionRules) {
							traversionRule.getFunctionOnPipeDeadEnd () (traversionUserData, startElement, connector.Id);
						}
					}
				}
			}
		}

        /*
         * A help method usable as add-on in any place of the above methods for debugging purposes
         */ 
		public static void printElementIds(Dictionary<string,object> traversionUserData, Element element, int inputConnectorId) {
		}
	}
}
