using System;
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.TransactionHandling
{
    //some commands like
    //OPEN
    //WAIT
    // and UPDATE MODEL
    //may not be executed as transaction
    //

    public class LinTransactionInterruptor : IDisposable
    {
        //members
        private LinTransaction transaction     = null;
        private Document       document        = null;
        private string         transactionName = "";
        /// <summary>
        /// False when the document had no transaction; Dispose then does nothing.
        /// </summary>
        private bool           interrupting    = true;

        //constructor
        public LinTransactionInterruptor( Document document )
        {
            this.document = document;
            TransactionManager.transactions.TryGetValue( document, out transaction );
            // An interruption already running has paused the outer wrappers; the open one is nested.
            while ( transaction != null && transaction.isInsideInterruption )
                transaction = transaction.nestedLinTransaction;

            //this case is OK: there is just no transaction left to be interrupted
            if ( transaction == null )
            {
                interrupting = false;
            }
            else
            {
                transactionName = transaction.name;
                // Commits and disposes the open transaction so work that must run outside a
                // transaction can run; the changes made so far are kept.
                transaction.revitTransaction.Commit();

                if ( TransactionManager.bDebugTransactionmanager )
                {
                    //DEBUG
                }

                transaction.revitTransaction.Dispose();
                // Makes getTransaction skip this wrapper and nest a new transaction while the
                // interruption lasts.
                transaction.isInsideInterruption = true;
            }
        }

        public void Dispose()
        {
            if ( interrupting )
            {
                // A Revit transaction cannot restart after Dispose, so a new one with the same
                // name replaces it inside the same wrapper.
                transaction.revitTransaction = new Transaction( document, transactionName );
                transaction.revitTransaction.Start();

                if ( TransactionManager.bDebugTransactionmanager )
                {
                    //DEBUG
                }

                transaction.isInsideInterruption = false;
            }
        }
    }
}
