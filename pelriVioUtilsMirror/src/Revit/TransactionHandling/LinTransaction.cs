/*
 * Wraps one Revit Transaction per document so that nested requests share a single real
 * transaction. TransactionManager.getTransaction creates an instance, registers it in the
 * per-document dictionary and the shared stack, and starts it. Later requests for the same
 * document raise transactionCount instead of opening another Transaction. commit, rollback and
 * Dispose act on the Revit transaction only when transactionCount is 0. Construction also makes
 * sure the document has an outermost LinTransactionGroup, and the instance that caused that
 * group's creation assimilates it on its final Dispose.
 */
using System;
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.TransactionHandling
{
    //this is the transaction wrapper which shall replace Transaction
    public class LinTransaction : IDisposable
    {
        //documentSpecific
        internal Document document { get; set; }
        internal string   name     { get; set; }

        /// <summary>
        /// LinTransactionInterruptor swaps this for a new Transaction with the same name when an
        /// interruption ends, so getRevitTransaction returns whichever object is current at call
        /// time.
        /// </summary>
        internal Transaction         revitTransaction       = null;
        /// <summary>
        /// Non-null only when this constructor caused the document's outermost group to be created;
        /// that group then ends in this instance's final Dispose.
        /// </summary>
        internal LinTransactionGroup createdTransactionGroup = null;

        /// <summary>
        /// Counts reuses by getTransaction beyond the first. Three nested using blocks raise it to
        /// 2; the first two Dispose calls only decrement, and the third does the real teardown.
        /// </summary>
        internal int transactionCount = 0;

        //we have a tree structure
        internal bool               isInsideInterruption   = false;
        /// <summary>
        /// Child created by getTransaction while this instance is marked as interrupted;
        /// parentTransaction links back, and only the root sits in the manager's dictionary.
        /// </summary>
        internal LinTransaction     nestedLinTransaction = null;
        internal LinTransaction     parentTransaction    = null;

        //constructor
        internal LinTransaction( Document document, string name )
        {
            if ( TransactionManager.bDebugTransactionmanager )
            {
                //DEBUG
            }

            if ( document == null )
                throw new ArgumentNullException(
                    "The document used to initialize the transaction object must not be null." );
            if ( string.IsNullOrEmpty( name ) )
                throw new ArgumentNullException(
                    "The transaction name used to initialize the transaction object must not be null or an empty string." );

            // Created but not started; TransactionManager calls start() after registering the
            // instance.
            revitTransaction = new Transaction( document, name );
            this.document    = document;
            this.name        = name;

            // Checked before getTransactionGroup, which creates and starts a group when none
            // exists, so this comparison tells whether this instance owns the group.
            bool transactionGroupExisted = TransactionManager.isTransactionGroupExisting( document );
            LinTransactionGroup transactionGroup = TransactionManager.getTransactionGroup( document, name );
            if ( !transactionGroupExisted ) createdTransactionGroup = transactionGroup;
        }

        /// <summary>
        /// The preprocessor is attached to the current revitTransaction only; a Transaction
        /// recreated after an interruption does not carry it.
        /// </summary>
        public void suppressAllFailures()
        {
            FailureHandlingOptions failOpt = revitTransaction.GetFailureHandlingOptions();
            failOpt.SetFailuresPreprocessor( new SwallowAllFailuresPreprocessor() );
            revitTransaction.SetFailureHandlingOptions( failOpt );
        }

        internal void start()
        {
            revitTransaction.Start();
            if ( TransactionManager.bDebugTransactionmanager )
            {
                //DEBUG
            }
        }

        /// <summary>
        /// With bForceCommitIfNested a nested caller makes its changes permanent at once, while the
        /// shared transaction keeps running for the outer scopes.
        /// </summary>
        public void commit( bool bForceCommitIfNested = false, bool visualizeWorking = true )
        {
            if ( transactionCount > 0 )
            {
                //a nested commit must not complete the real transaction, otherwise
                //the outer transaction results would be lost => only regenerate

                if ( bForceCommitIfNested )
                    forceCommitAndRestart();
                else
                    document.Regenerate();
                return;
            }

            TransactionStatus state = revitTransaction.Commit();
            if ( state != TransactionStatus.Committed )
            {
                //no real need for consequences ?!
            }

            if ( TransactionManager.bDebugTransactionmanager )
            {
                //DEBUG
            }
        }

        public void rollback()
        {
            //nested transactions are not rolled back here
            if ( transactionCount > 0 ) return;

            //may return an error status ?
            TransactionStatus state = revitTransaction.RollBack();
            if ( state != TransactionStatus.RolledBack )
            {
                //no real need for consequences ?!
            }

            if ( TransactionManager.bDebugTransactionmanager )
            {
                //DEBUG
            }
        }

        /// <summary>
        /// Order of teardown: dispose the Revit transaction, unlink from the parent, drop the
        /// dictionary entry (roots only), remove from the stack, and then close any group this
        /// instance created.
        /// </summary>
        public void Dispose()
        {
            if ( transactionCount > 0 )
            {
                if ( TransactionManager.bDebugTransactionmanager )
                {
                    //DEBUG
                }
                transactionCount--;
                return;
            }

            if ( TransactionManager.bDebugTransactionmanager )
            {
                //DEBUG
            }

            transactionCount--;

            revitTransaction.Dispose();

            //remove the parent following linking
            if ( parentTransaction != null ) parentTransaction.nestedLinTransaction = null;

            //remove the entries out of the document entrys
            if ( parentTransaction == null && document.IsValidObject ) TransactionManager.transactions.Remove( document );

            //remove out of identifier list
            int idx = TransactionManager.transactionsAndTransactionGroupsStack.IndexOf( this );
            if ( idx != -1 ) TransactionManager.transactionsAndTransactionGroupsStack.RemoveAt( idx );

            //close accompanying transactiongroup?
            if ( createdTransactionGroup != null )
            {
                //remove out of identifier list
                int idxTa = TransactionManager.transactionsAndTransactionGroupsStack.IndexOf( createdTransactionGroup );
                if ( idxTa != -1 ) TransactionManager.transactionsAndTransactionGroupsStack.RemoveAt( idxTa );

                if ( document.IsValidObject ) TransactionManager.upmostTransactionGroups.Remove( document );
                // assimilate merges the group's transactions into one undo step, or rolls the
                // group back if rollbackWhenFinished was set.
                createdTransactionGroup.assimilate();
                createdTransactionGroup.Dispose();
            }
        }

        public Transaction getRevitTransaction()
        {
            return revitTransaction;
        }

        //allowed because this transaction keeps being the (base) one
        public bool forceCommitAndRestart()
        {
            TransactionStatus status = revitTransaction.Commit();
            bool              committed = status == TransactionStatus.Committed;
            if ( !committed )
            {
                //perhaps greater consequences
            }

            TransactionStatus status2 = revitTransaction.Start();
            if ( status2 != TransactionStatus.Started )
            {
                //perhaps greater consequences
            }

            return committed;
        }

        public void rollbackGroupWhenFinished()
        {
            // Creation is disabled, so this only flags a group that already exists; the flag takes
            // effect when that group is committed or assimilated.
            LinTransactionGroup transactionGroup = TransactionManager.getTransactionGroup( document, "", false );
            if ( transactionGroup == null )
            {
                //oha this must never happen
                return;
            }

            transactionGroup.rollbackWhenFinished = true;
        }
    }
}
