/*
 * Wraps a Revit TransactionGroup and, on Dispose, takes itself out of TransactionManager's stack
 * and upmost-group map. The dispose flag gates everything: start, commit, assimilate, rollback and
 * Dispose do nothing unless it is true. commit and assimilate turn into rollback when
 * rollbackWhenFinished is set.
 */
using System;

using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.TransactionHandling {
	public class LinTransactionGroup : IDisposable {
		private TransactionGroup transactionGroup;
		private Document document;
		public bool dispose = false;
		public bool rollbackWhenFinished = false;

		internal LinTransactionGroup(Document document, string name) {
			this.document = document;
			this.transactionGroup = new TransactionGroup(document, name);
		}

		public TransactionGroup getRevitTransactionGroup() {
			return transactionGroup;
		}

		public void start() {
			if (dispose == true) {
				transactionGroup.Start();
			}
		}

		public void commit() {
			if (dispose == false) {
				return;
			}

			// Checked before the status, so a marked group is rolled back, or only disposed if it
			// is no longer started.
			if (rollbackWhenFinished == true) {
				rollback ();
				return;
			}

			// A group that is no longer started cannot be committed, so it is only disposed.
			if (transactionGroup.GetStatus() != TransactionStatus.Started) {
				Dispose ();
			} else {
				transactionGroup.Commit();
				Dispose();
			}
		}

		public void assimilate() {
			if (dispose == false) {
				return;
			}

			if (rollbackWhenFinished == true) {
				rollback ();
				return;
			}

			if (transactionGroup.GetStatus() != TransactionStatus.Started) {
				Dispose ();
			} else {
				// Unlike commit, this merges the group's transactions into a single undo entry.
				transactionGroup.Assimilate ();
				Dispose ();
			}
		}

		public void rollback() {
			if (dispose == false) {
				return;
			}

			if (transactionGroup.GetStatus() != TransactionStatus.Started) {
				Dispose ();
			} else {
				transactionGroup.RollBack ();
				Dispose ();
			}
		}

		public void Dispose() {
			if (dispose == true) {
				int transactionGroupIndex = TransactionManager.transactionsAndTransactionGroupsStack.IndexOf (this);
				if (transactionGroupIndex != -1) {
					TransactionManager.transactionsAndTransactionGroupsStack.RemoveAt (transactionGroupIndex);
				}
				if (document.IsValidObject) {
					TransactionManager.upmostTransactionGroups.Remove (document);
				}
				transactionGroup.Dispose();
			}
		}
	}
}
