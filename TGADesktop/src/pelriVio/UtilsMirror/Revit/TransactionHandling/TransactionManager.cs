/*
 * Keeps static, process-wide records of LinTransaction and LinTransactionGroup objects for each
 * Revit Document, so that callers asking for a transaction on the same document share one.
 * getTransaction and getTransactionGroup create and start the outer object on the first request.
 * They record it in a dictionary keyed by document and in a shared list in order of creation, and
 * later requests reuse it. cleanAllOpenTransactions walks that list from the newest entry to the
 * oldest, rolling back and disposing each one. The dictionaries and the list are shared by every
 * caller in the process.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace pelriVio.UtilsMirror.Revit.TransactionHandling
{
    public class TransactionManager
    {
        public static void cleanAllOpenTransactions()
        {
            int transactionsRolledBack = 0;
            int transactionGroupsRolledBack = 0;
            // The list is walked backwards, so later entries are ended before the ones created
            // earlier.
            for (int i = transactionsAndTransactionGroupsStack.Count - 1; i >= 0; i--)
            {
                // A Dispose also removes the group its transaction created, so i can be past the end.
                if (i >= transactionsAndTransactionGroupsStack.Count)
                {
                    continue;
                }
                object transactionOrTransactionGroup = transactionsAndTransactionGroupsStack[i];
                var lt = transactionOrTransactionGroup as LinTransaction;
                var ltg = transactionOrTransactionGroup as LinTransactionGroup;
                if (lt != null)
                {
                    // A reused transaction's count is dropped, so the rollback and Dispose end it.
                    lt.transactionCount = 0;
                    lt.rollback();
                    lt.Dispose();
                    transactionsRolledBack += 1;
                    if (transactionsAndTransactionGroupsStack.Count == 0)
                    {
                        // When the list has emptied, both dictionaries are cleared and the walk
                        // ends.
                        transactions.Clear();
                        upmostTransactionGroups.Clear();
                        break;
                    }
                }
                // An entry is either a transaction or a group, so at most one of these branches
                // runs for it.
                if (ltg != null)
                {
                    ltg.rollback();
                    ltg.Dispose();
                    transactionGroupsRolledBack += 1;
                }
            }
        }
        public static LinTransaction getTransaction(Document document, string name, bool allowCreation = true)
        {
            LinTransaction result = null;
            // Only the outer transaction of each document is kept in the dictionary. Nested ones
            // are reached through nestedLinTransaction.
            transactions.TryGetValue(document, out result);
            if (result == null && !allowCreation)
            {
                return null;
            }
            if (result == null)
            {
                // A new outer transaction is recorded in the dictionary and the list before it is
                // started.
                result = new LinTransaction(document, name);
                transactions.Add(document, result);
                transactionsAndTransactionGroupsStack.Add(result);
                result.start();
                return result;
            }
            LinTransaction currentSubtransaction = null;
            // Follows nestedLinTransaction links while the current transaction is inside an
            // interruption. This stops at the first link that is not interrupted, or at null.
            while (result != null && result.isInsideInterruption == true)
            {
                currentSubtransaction = result;
                result = result.nestedLinTransaction;
            }

            // The last link was interrupted with nothing nested under it, so a new transaction is
            // hung under that link when creation is allowed. It is not added to the maps or the shared list.
            if (result == null)
            {
                if (!allowCreation)
                {
                    return null;
                }
                result = new LinTransaction(document, name);
                currentSubtransaction.nestedLinTransaction = result;
                result.parentTransaction = currentSubtransaction;
                result.start();
                return result;
            }
            // A reused transaction's count goes up only when creation is allowed. A call with
            // false only looks it up. For example, two calls with true leave the count one higher.
            if (allowCreation)
            {
                result.transactionCount += 1;
            }
            return result;
        }
        public static LinTransactionGroup getTransactionGroup(Document document, string name, bool bAllowCreation = true)
        {
            LinTransactionGroup result = null;
            upmostTransactionGroups.TryGetValue(document, out result);
            // Only one top-level group is kept per document. With bAllowCreation false, null is
            // returned when none exists.
            if (result != null || !bAllowCreation)
            {
                return result;
            }
            result = new LinTransactionGroup(document, name);
            result.dispose = true;
            result.start();
            upmostTransactionGroups.Add(document, result);
            transactionsAndTransactionGroupsStack.Add(result);
            return result;
        }
        public static bool isTransactionExisting(Document document)
        {
            LinTransaction linTransaction = null;
            // Returns true whenever the dictionary has an entry for the document.
            if (transactions.TryGetValue(document, out linTransaction) || linTransaction != null)
            {
                return true;
            }
            return false;
        }
        public static bool isTransactionGroupExisting(Document document)
        {
            LinTransactionGroup linTransactionGroup = null;
            // Unlike isTransactionExisting, this also requires the stored group to be non-null.
            if (upmostTransactionGroups.TryGetValue(document, out linTransactionGroup) && linTransactionGroup != null)
            {
                return true;
            }
            return false;
        }
        public static bool bDebugTransactionmanager = false;
        /// <summary>
        /// Only the outer transaction for each document is stored here.
        /// </summary>
        internal static Dictionary<Document, LinTransaction> transactions = new Dictionary<Document, LinTransaction>();
        internal static Dictionary<Document, LinTransactionGroup> upmostTransactionGroups = new Dictionary<Document, LinTransactionGroup>();
        /// <summary>
        /// Holds outer transactions and top-level groups in the order they were created.
        /// cleanAllOpenTransactions relies on that order.
        /// </summary>
        internal static List<object> transactionsAndTransactionGroupsStack = new List<object>();
    }
}
