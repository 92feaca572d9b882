using System;

using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.TransactionHandling {
	/// <summary>
	/// Commits and closes the current transaction for the document so code can run outside it, then
	/// opens a new one with the same name on Dispose.
	/// </summary>
	public class LinTransactionInterruptor : IDisposable {
		private LinTransaction transaction;
		private Document document;
		private string transactionName = ""; // needed for restart
		private bool interrupting = true;

		public LinTransactionInterruptor(Document document) {
			this.document = document;

			TransactionManager.transactions.TryGetValue (document, out transaction);
			// An interrupted transaction is already closed; the live one is nested under it, if any.
			while (transaction != null && transaction.isInsideInterruption) {
				transaction = transaction.nestedLinTransaction;
			}
			if (transaction == null) {
				interrupting = false;
				return;
			}

			transactionName = transaction.name;
			// The Revit transaction itself is committed, also when nested, as it is disposed next.
			transaction.revitTransaction.Commit ();


			transaction.revitTransaction.Dispose ();
			transaction.isInsideInterruption = true;
		}

		public void Dispose() {
			if (interrupting == true) {
				// A fresh Revit transaction is needed because the old one was disposed; failure
				// handling options set earlier are not carried over.
				transaction.revitTransaction = new Transaction (document, transactionName);
				transaction.revitTransaction.Start ();


				transaction.isInsideInterruption = false;
			}
		}
	}
}
