/*
 * Wraps a Revit Transaction for one document and keeps TransactionManager's shared maps and
 * transaction-and-group stack in step with it. The constructor asks TransactionManager for an
 * enclosing group and keeps a reference only when isTransactionGroupExisting was false beforehand,
 * so Dispose then removes and assimilates that group too. transactionCount decides whether commit,
 * rollback and Dispose touch the Revit transaction or only the nesting level.
 */
using System;

using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.TransactionHandling {

	public class LinTransaction : IDisposable {

		/// <summary>
		/// Not fixed for the object's life: LinTransactionInterruptor disposes it and assigns a
		/// freshly started Transaction with the same name when it ends.
		/// </summary>
		internal Autodesk.Revit.DB.Transaction revitTransaction;
		/// <summary>
		/// Non-null only when no group existed before this constructor ran; Dispose then owns the
		/// group's teardown.
		/// </summary>
		internal LinTransactionGroup createdTransactionGroup = null;
		/// <summary>
		/// While above zero, commit leaves the Revit transaction open, rollback does nothing and
		/// Dispose only decrements; at 1, the first Dispose drops it to 0 and the second disposes
		/// everything.
		/// </summary>
		internal int transactionCount = 0;

		internal bool isInsideInterruption = false;

		internal LinTransaction nestedLinTransaction = null;
		internal LinTransaction parentTransaction = null;

		internal Autodesk.Revit.DB.Document document {
			get;
			set;
		}

		internal string name {
			get;
			set;
		}

		internal LinTransaction(Document document, string name) {


			if (document == null)
				throw new ArgumentNullException("The document used to initialize the transaction object must not be null.");
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException("The transaction name used to initialize the transaction object must not be null or an empty string.");

			this.revitTransaction = new Transaction(document, name);

			this.document = document;
			this.name = name;

			// create an enclosing transaction group
			bool bTransactionGroupCreatedBeforeCheck = TransactionManager.isTransactionGroupExisting (document);
			// The existence check must run before this call, or a group obtained here could not be
			// told apart from one that was already there.
			LinTransactionGroup newTransactionGroup = TransactionManager.getTransactionGroup(document, name, true);
			if (bTransactionGroupCreatedBeforeCheck == false) {
				createdTransactionGroup = newTransactionGroup;
			}

		}

		public void suppressAllFailures() {
			FailureHandlingOptions failureHandlingOptions = this.revitTransaction.GetFailureHandlingOptions ();
			failureHandlingOptions.SetFailuresPreprocessor (new SwallowAllFailuresPreprocessor ());
			this.revitTransaction.SetFailureHandlingOptions (failureHandlingOptions);
		}

		internal void start() {

			this.revitTransaction.Start();
		}

		/// <summary>
		/// A nested commit only regenerates the document unless forced; forcing commits and
		/// restarts the Revit transaction so it stays open for the outer level.
		/// </summary>
		public void commit(bool bForceCommitIfNested = false) {
			if (transactionCount > 0) {
				if (bForceCommitIfNested) {
					forceCommitAndRestart ();
				} else {
					document.Regenerate ();
				}
			} else {
				this.revitTransaction.Commit ();
			}
		}

		public void rollback() {

			if (transactionCount > 0) {
				return;
			}
			this.revitTransaction.RollBack();
		}

		public void Dispose() {
			/*
 			 * Caution: Do not wrap transactions in c# using code blocks. The end of the transaction
 			 *   in these code blocks will dispose the transaction 
 			 */

			if (transactionCount > 0) {
				transactionCount--;
			} else {
				transactionCount--;
				this.revitTransaction.Dispose();

				if (parentTransaction != null) {
					parentTransaction.nestedLinTransaction = null;
				}

				// A transaction nested under an interruption was never registered in the map.
				if (document.IsValidObject && parentTransaction == null) {
					TransactionManager.transactions.Remove (document);
				}
				int transactionIndex = TransactionManager.transactionsAndTransactionGroupsStack.IndexOf (this);
				if (transactionIndex != -1) {
					TransactionManager.transactionsAndTransactionGroupsStack.RemoveAt (transactionIndex);
				}

				// if this transaction created a transaction group, we need to dispose it as well.
				if (createdTransactionGroup != null) {
					int transactionGroupIndex = TransactionManager.transactionsAndTransactionGroupsStack.IndexOf (createdTransactionGroup);
					if (transactionGroupIndex != -1) {
						TransactionManager.transactionsAndTransactionGroupsStack.RemoveAt (transactionGroupIndex);
					}
					if (document.IsValidObject) {
						TransactionManager.upmostTransactionGroups.Remove (document);
					}
					// Once taken out of the stack and upmost map, the group is assimilated into
					// one undo entry, or rolled back if rollbackWhenFinished was set.
					createdTransactionGroup.assimilate ();
					createdTransactionGroup.Dispose ();
				}
			}

		}

		public Transaction getRevitTransaction() {
			return revitTransaction;
		}

		public bool forceCommitAndRestart() {
			bool bResult = (revitTransaction.Commit () == TransactionStatus.Committed);
			revitTransaction.Start ();
			return bResult;
		}

		/// <summary>
		/// Looks up the existing group without asking for one to be created, then marks it so its
		/// later commit or assimilate rolls it back.
		/// </summary>
		public void rollbackGroupWhenFinished() {
			LinTransactionGroup linTransactionGroup = TransactionManager.getTransactionGroup (document, "", false);
			if (linTransactionGroup == null) {
				return;
			}
			linTransactionGroup.rollbackWhenFinished = true;
		}
	}
}
