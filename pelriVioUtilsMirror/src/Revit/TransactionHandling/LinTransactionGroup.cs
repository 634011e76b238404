using System;
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.TransactionHandling
{
    public class LinTransactionGroup : IDisposable
    {
        //member variables
        private TransactionGroup transactionGroup   = null;
        private Document         document           = null;
        /// <summary>
        /// True only for groups created by TransactionManager; when false, every method does
        /// nothing.
        /// </summary>
        public  bool             dispose            = false;
        public  bool             rollbackWhenFinished = false;

        //constructor
        internal LinTransactionGroup( Document document, string name )
        {
            //we store this here
            this.document = document;

            transactionGroup = new TransactionGroup( document, name );
        }

        public TransactionGroup getRevitTransactionGroup()
        {
            return transactionGroup;
        }

        //we start the transaction when the first transaction begins
        public void start()
        {
            // The Revit group is started only for managed groups.
            if ( dispose ) transactionGroup.Start();
        }

        public void commit()
        {
            if ( dispose )
            {
                // A requested rollback takes precedence over commit and assimilate.
                if ( rollbackWhenFinished )
                {
                    rollback();
                    return;
                }
             
                // A group already ended elsewhere is only cleaned up; committing it would throw.
                if ( transactionGroup.GetStatus() != TransactionStatus.Started )
                {
                    //strange, something already stopped the group
                    Dispose();
                    return;
                }

                //we commit on the outermost transactions only
                transactionGroup.Commit();
                Dispose();
            }
        }

        public void assimilate()
        {
            if ( dispose )
            {
                if ( rollbackWhenFinished )
                {
                    rollback();
                    return;
                }

                if ( transactionGroup.GetStatus() != TransactionStatus.Started )
                {
                    //strange, something already stopped the group
                    Dispose();
                    return;
                }

                //we commit on the outermost transactions only
                transactionGroup.Assimilate();
                Dispose();
            }
        }

        public void rollback()
        {
            if ( dispose )
            {
                if ( transactionGroup.GetStatus() != TransactionStatus.Started )
                {
                    //strange, something already stopped the group
                    Dispose();
                    return;
                }

                //we stop on the outermost transactions only
                transactionGroup.RollBack();
                Dispose();
            }
        }

        //upon deconstruction of the manager, or during transaction teardown, these elements need to be dumped
        public void Dispose()
        {
            if ( dispose )
            {
                //remove out of identifier list
                int idx = TransactionManager.transactionsAndTransactionGroupsStack.IndexOf( this );
                if ( idx != -1 ) TransactionManager.transactionsAndTransactionGroupsStack.RemoveAt( idx );

                //remove the entries out of the document entry
                if ( document.IsValidObject ) TransactionManager.upmostTransactionGroups.Remove( document );
                // Also reached from commit, assimilate and rollback, after the Revit group has
                // ended.
                transactionGroup.Dispose();
            }
        }
    }
}
