using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.TransactionHandling
{
    //THIS CLASS MANAGES THE TRANSACTIONS AND TRANSACTION GROUPS PER DOCUMENT
    //IT TAKES CARE OF USING ONLY A SINGLE TRANSACTION AND WATCHING NESTING DEEPNESS
    public static class TransactionManager
    {
        public static bool bDebugTransactionmanager = false;

        //the transactions and transaction groups are stored per document

        //collections
        internal static Dictionary<Document, LinTransaction>         transactions =
            new Dictionary<Document, LinTransaction>();

        internal static Dictionary<Document, LinTransactionGroup>    upmostTransactionGroups =
            new Dictionary<Document, LinTransactionGroup>();

        /// <summary>
        /// Holds transactions and groups in creation order; cleanup goes through it backwards so
        /// inner items close before outer ones.
        /// </summary>
        internal static List<object>                                 transactionsAndTransactionGroupsStack = new List<object>();

        //rolls back and disposes all open transactions and transaction groups
        public static void cleanAllOpenTransactions()
        {
            int i = 0;
            int j = 0;
            
            // Walks backwards because Dispose removes entries from this list during the loop.
            for ( int t = transactionsAndTransactionGroupsStack.Count - 1; t > -1; t-- )
            {
                // A transaction's Dispose also takes out the group it created, so t may now be past the end.
                if ( t >= transactionsAndTransactionGroupsStack.Count ) continue;
                var transactionsOrTransactionGroup = transactionsAndTransactionGroupsStack[ t ];
                LinTransaction linTransaction = transactionsOrTransactionGroup as LinTransaction;
                LinTransactionGroup linTransactionGroup = transactionsOrTransactionGroup as LinTransactionGroup;

                //get transactions first
                if ( linTransaction != null )
                {
                    linTransaction.rollback();
                    linTransaction.Dispose();
                    i++;

                    //you cant acces the collection afterwards
                    if ( transactionsAndTransactionGroupsStack.Count == 0 )
                    {
                        transactions.Clear();
                        upmostTransactionGroups.Clear();
                        break;
                    }
                }
                // A group that was already disposed as a transaction's created group is no longer
                // in the list, so it is not handled twice.
                if ( linTransactionGroup != null )
                {
                    linTransactionGroup.rollback();
                    linTransactionGroup.Dispose();
                    j++;
                }
            }
        }

        //access methods
        public static LinTransaction getTransaction( this Document document, string name, bool allowCreation = true )
        {
            LinTransaction transaction = null;
            // Only the first transaction per document is stored in the dictionary; nested ones
            // hang off its nestedLinTransaction chain.
            transactions.TryGetValue( document, out transaction );

            //nothing found?
            if ( transaction == null && !allowCreation ) return null;

            //first transaction? => create
            if ( transaction == null )
            {
                //create transaction
                transaction = new LinTransaction( document, name );
                transactions.Add( document, transaction );

                //add as identifier
                transactionsAndTransactionGroupsStack.Add( transaction );
                transaction.start();
                return transaction;
            }

            //otherwise => find the "last" one that was created
            LinTransaction prevTransaction = null;
            // Skips interrupted transactions to reach the one that is currently open.
            while ( transaction != null && transaction.isInsideInterruption )
            {
                prevTransaction = transaction;
                transaction     = transaction.nestedLinTransaction;
            }

            //happens when open command exists in the very first linTransaction scope
            if ( transaction == null && !allowCreation ) return null;
            if ( transaction == null )
            {
                //create transaction
                transaction = new LinTransaction( document, name );
                // Every wrapper in the chain is interrupted, so a fresh one is linked to the last
                // of them; it is not added to the dictionary or the stack.
                prevTransaction.nestedLinTransaction = transaction;
                transaction.parentTransaction        = prevTransaction;

                transaction.start();
                return transaction;
            }

            if ( allowCreation )
            {
                if ( bDebugTransactionmanager )
                {
                    //DEBUG
                }

                // Re-entering an open transaction counts one more nested scope; each call must be
                // paired with one Dispose.
                transaction.transactionCount++;
            }

            return transaction;
        }

        public static LinTransactionGroup getTransactionGroup( this Document document, string name,
                                                               bool bAllowCreation = true )
        {
            LinTransactionGroup transactionGroup = null;
            upmostTransactionGroups.TryGetValue( document, out transactionGroup );
            if ( transactionGroup != null || !bAllowCreation ) return transactionGroup;

            transactionGroup      = new LinTransactionGroup( document, name );
            // Marks the group as managed, so start, commit and Dispose act on the Revit group.
            transactionGroup.dispose = true;
            
            //this will start the group
            transactionGroup.start();

            // Registered after start, so a group whose start threw is never stored.
            upmostTransactionGroups.Add( document, transactionGroup );
            transactionsAndTransactionGroupsStack.Add(transactionGroup);

            return transactionGroup;
        }

        public static bool isTransactionExisting( Document document )
        {
            LinTransaction transaction = null;
            // TryGetValue already decides the result; a stored null still counts as existing.
            return transactions.TryGetValue( document, out transaction ) || transaction != null;
        }

        public static bool isTransactionGroupExisting( Document document )
        {
            LinTransactionGroup transactionGroup = null;
            if ( !upmostTransactionGroups.TryGetValue( document, out transactionGroup ) ) return false;
            return transactionGroup != null;
        }
    }
}
