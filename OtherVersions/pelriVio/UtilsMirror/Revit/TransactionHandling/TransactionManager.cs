using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace pelriVio.UtilsMirror.Revit.TransactionHandling
{
    /// <summary>
    /// TransactionManager manages all transactions and transaction groups
    /// There will be only one transaction and transaction group per document allowed!
    /// By default all calls of getTransaction/getTransactionGroup will start a new undo-point!
    /// Use bAllowCreation=false to prevent that behaviour
    /// </summary>
    public class TransactionManager
    {
        public static bool bDebugTransactionmanager = false;
        /// <summary>
        /// the current list of transactions per document
        /// </summary>
        internal static Dictionary<Document, LinTransaction> transactions = new Dictionary<Document, LinTransaction>();
        /// <summary>
        /// the current list of transaction group per document
        /// </summary>
        internal static Dictionary<Document, LinTransactionGroup> upmostTransactionGroups = new Dictionary<Document, LinTransactionGroup>();
        /// <summary>
        /// a combined stack of Transactions +TransactionsGroups to keep track of the order for multiple open transaction on different documents.
        /// </summary>
        internal static List<object> transactionsAndTransactionGroupsStack = new List<object>();
        /// <summary>
        /// Cleans up all open transactions. Should be used on each command entry point (in a try/finally statement)
        /// </summary>
        public static void cleanAllOpenTransactions()
        {
            int countTrans = 0;
            int countGroup = 0;

            // Walks the stack from the newest entry down so inner transactions are rolled back
            // before the groups that enclose them.
            for (int i = transactionsAndTransactionGroupsStack.Count - 1; i >= 0; i--)
            {
                // A Dispose also removes the group its transaction created, so i can be past the end.
                if (i >= transactionsAndTransactionGroupsStack.Count)
                {
                    continue;
                }
                //Spam rollbacks until all transactions are closed (work-around for ELEMENTID_INVALID_ELEMENT_EXCEPTION)
                object nextItem = transactionsAndTransactionGroupsStack[i];
                // Each stack entry is either a transaction or a group, so exactly one of these two
                // casts is non-null.
                LinTransaction nextTransaction = nextItem as LinTransaction;
                LinTransactionGroup nextTransactionGroup = nextItem as LinTransactionGroup;
                if (nextTransaction != null)
                {
                    // A reused transaction's count is dropped, so the rollback and Dispose end it.
                    nextTransaction.transactionCount = 0;
                    nextTransaction.rollback();
                    nextTransaction.Dispose();
                    countTrans++;
                    // The rollback or dispose of a transaction can empty the shared stack; once it
                    // is empty both per-document maps are cleared and the loop stops.
                    if (transactionsAndTransactionGroupsStack.Count == 0)
                    {
                        transactions.Clear();
                        upmostTransactionGroups.Clear();
                        return;
                    }
                }
                if (nextTransactionGroup != null)
                {
                    nextTransactionGroup.rollback();
                    nextTransactionGroup.Dispose();
                    countGroup++;
                }
            }
        }

        /// <summary>
        /// get the transaction per document
        /// the document needs to be explicitly returned for calling SubTransactions.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="allowCreation">if true will create a new transaction if non exists for that document. If false will return null if non exists.</param>
        /// <returns></returns>
        public static LinTransaction getTransaction(Document document, string name, bool allowCreation = true)
        {
            LinTransaction transaction = null;

            // Only one top-level transaction is kept per document; later calls reuse it instead of
            // starting another.
            transactions.TryGetValue(document, out transaction);

            if (transaction == null && !allowCreation)
            {
                return null;
            }
            else if(transaction == null)
            {
                transaction = new LinTransaction(document, name);
                transactions.Add(document, transaction);
                //create the stack
                transactionsAndTransactionGroupsStack.Add(transaction);

                transaction.start();
                return transaction;
            }
            else
            {
                LinTransaction linTransactionChild = null;
                // While a transaction is interrupted, requests are served by its innermost nested
                // transaction, or by a new one hung under the last interrupted link.
                while (transaction != null && transaction.isInsideInterruption)
                {
                    linTransactionChild = transaction;
                    transaction = transaction.nestedLinTransaction;
                }
                // The chain ended in an interrupted transaction, so a nested one is started
                // beneath it when creation is allowed; it is not added to the dictionary or the stack.
                if (transaction == null)
                {
                    if (!allowCreation)
                    {
                        return null;
                    }
                    transaction = new LinTransaction(document, name);
                    linTransactionChild.nestedLinTransaction = transaction;
                    transaction.parentTransaction = linTransactionChild;
                    transaction.start();
                    return transaction;
                }
                else
                {
                    // Each reuse with creation allowed bumps the count, so a matching number of
                    // commits is presumably expected before the real commit.
                    if (allowCreation)
                    {
                        transaction.transactionCount++;
                    }
                    return transaction;
                }
            }
        }

        /// <summary>
        /// Gets a transaction group for a document. Per document only one transaction group is allowed.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="name"></param>
        /// <param name="bAllowCreation"></param>
        /// <returns></returns>
        public static LinTransactionGroup getTransactionGroup(Document document, String name, bool bAllowCreation = true)
        {
            LinTransactionGroup transactionGroup = null;
            upmostTransactionGroups.TryGetValue(document, out transactionGroup);

            // Returns the existing group even when creation is allowed, so a second caller never
            // gets its own undo point.
            if(transactionGroup != null || !bAllowCreation)
            {
                return transactionGroup;
            }

            transactionGroup = new LinTransactionGroup(document, name);
            // The group is flagged to dispose and is pushed on the shared stack, so the cleanup
            // can roll it back.
            transactionGroup.dispose = true;
            transactionGroup.start();

            upmostTransactionGroups.Add(document, transactionGroup);
            transactionsAndTransactionGroupsStack.Add(transactionGroup);
            return transactionGroup;
        }

        /// <summary>
        /// Checks if a transaction for that document exists.
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static bool isTransactionExisting(Document document)
        {
            LinTransaction transaction = null;
            // Uses "||", so this is true whenever the document has a key in the map.
            return transactions.TryGetValue(document, out transaction) || transaction != null;
        }

        /// <summary>
        /// Checks if a transaction group for that document exists.
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static bool isTransactionGroupExisting(Document document)
        {
            LinTransactionGroup transactionGroup = null;
            // A null stored under the key counts as no group.
            return upmostTransactionGroups.TryGetValue(document, out transactionGroup) && transactionGroup != null;
        }
    }
}
