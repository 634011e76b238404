// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Imitates Revit's Transaction, TransactionGroup and SubTransaction over a stub Document. Each
    /// one records a change mark when it starts, and rolling back undoes the document to that mark.
    /// The document's single open-transaction slot and its stacks of open groups and
    /// sub-transactions make inner items end before outer ones.
    /// </summary>
    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        RolledBack,
        Committed,
        Pending,
        Error,
    }

    public class Transaction : IDisposable
    {
        private readonly Document document;
        private string name;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private FailureHandlingOptions failureHandlingOptions = new FailureHandlingOptions();
        private int mark;
        private bool disposed;

        public Transaction(Document document, string name)
        {
            this.document = document ?? throw new Exceptions.ArgumentNullException("document");
            this.name = name;
        }

        public bool IsValidObject => !disposed;

        public string GetName() => name;

        public TransactionStatus GetStatus() => status;

        public bool HasStarted() => status != TransactionStatus.Uninitialized;

        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;

        public FailureHandlingOptions GetFailureHandlingOptions() => failureHandlingOptions;

        public void SetFailureHandlingOptions(FailureHandlingOptions options)
        {
            failureHandlingOptions = options ?? throw new Exceptions.ArgumentNullException("options");
        }

        public TransactionStatus Start()
        {
            if (disposed)
                throw new Exceptions.InvalidOperationException("The transaction has been disposed.");
            if (status == TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("The transaction has already been started.");
            if (string.IsNullOrEmpty(name))
                throw new Exceptions.InvalidOperationException("The transaction has no name.");
            if (!document.IsValidObject)
                throw new Exceptions.InvalidOperationException("The document is closed.");
            if (document.IsReadOnly)
                throw new Exceptions.InvalidOperationException("The document is read-only.");
            if (document.openTransaction != null)
                throw new Exceptions.InvalidOperationException("Another transaction is already open in the document.");
            document.openTransaction = this;
            mark = document.ChangeMark;
            status = TransactionStatus.Started;
            return status;
        }

        public TransactionStatus Commit()
        {
            return Commit(failureHandlingOptions);
        }

        private TransactionStatus Commit(FailureHandlingOptions options)
        {
            if (status != TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            if (document.openSubTransactions.Count > 0)
                throw new Exceptions.InvalidOperationException("A sub-transaction is still open.");
            // Posted failures go to the preprocessor, then to the application's FailuresProcessing
            // handlers; errors left unresolved roll the transaction back.
            FailuresAccessor failures = new FailuresAccessor(document, this);
            if (failures.HasMessages)
            {
                FailureProcessingResult result = FailureProcessingResult.Continue;
                // Of the FailureHandlingOptions, only the failures preprocessor is read here.
                // Settings such as forced modal handling or clearing after rollback, which Revit
                // honours, have no effect in this stub.
                if (options.GetFailuresPreprocessor() != null)
                    result = options.GetFailuresPreprocessor().PreprocessFailures(failures);
                if (result == FailureProcessingResult.Continue && failures.HasMessages)
                    result = document.Application.ControlledApplication.RaiseFailuresProcessing(failures);
                if (result == FailureProcessingResult.ProceedWithRollBack)
                    return RollBack(options);
            }
            if (failures.HasErrors)
                return RollBack(options);
            document.ClearFailureMessages();
            ICollection<ElementId> added, deleted, modified;
            document.ChangedSince(mark, out added, out deleted, out modified);
            document.openTransaction = null;
            status = TransactionStatus.Committed;
            document.ForgetChangesIfIdle();
            document.Application.RaiseDocumentChanged(new Events.DocumentChangedEventArgs(document, name, added, deleted, modified));
            return status;
        }

        public TransactionStatus RollBack()
        {
            return RollBack(failureHandlingOptions);
        }

        private TransactionStatus RollBack(FailureHandlingOptions options)
        {
            if (status != TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            while (document.openSubTransactions.Count > 0)
                document.openSubTransactions[document.openSubTransactions.Count - 1].RollBack();
            document.UndoTo(mark);
            document.ClearFailureMessages();
            document.openTransaction = null;
            status = TransactionStatus.RolledBack;
            document.ForgetChangesIfIdle();
            return status;
        }

        // A transaction still open when disposed is rolled back.
        public void Dispose()
        {
            if (disposed)
                return;
            if (status == TransactionStatus.Started)
                RollBack();
            disposed = true;
        }
    }

    public class TransactionGroup : IDisposable
    {
        private readonly Document document;
        private string name;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private int mark;
        private bool disposed;

        public TransactionGroup(Document document, string name)
        {
            this.document = document ?? throw new Exceptions.ArgumentNullException("document");
            this.name = name;
        }

        public bool IsValidObject => !disposed;

        public string GetName() => name;

        public TransactionStatus GetStatus() => status;

        public bool HasStarted() => status != TransactionStatus.Uninitialized;

        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;

        public TransactionStatus Start()
        {
            if (disposed)
                throw new Exceptions.InvalidOperationException("The transaction group has been disposed.");
            if (status == TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("The transaction group has already been started.");
            if (!document.IsValidObject)
                throw new Exceptions.InvalidOperationException("The document is closed.");
            if (document.IsReadOnly)
                throw new Exceptions.InvalidOperationException("The document is read-only.");
            if (document.openTransaction != null)
                throw new Exceptions.InvalidOperationException("A transaction group cannot be started while a transaction is open.");
            document.openGroups.Add(this);
            mark = document.ChangeMark;
            status = TransactionStatus.Started;
            return status;
        }

        public TransactionStatus Commit() => End(TransactionStatus.Committed);

        // Merges the transactions of the group into one; here as Commit, the changes are kept.
        public TransactionStatus Assimilate() => End(TransactionStatus.Committed);

        public TransactionStatus RollBack() => End(TransactionStatus.RolledBack);

        private TransactionStatus End(TransactionStatus result)
        {
            if (status != TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("The transaction group has not been started.");
            if (document.openGroups[document.openGroups.Count - 1] != this)
                throw new Exceptions.InvalidOperationException("An inner transaction group is still open.");
            if (document.openTransaction != null)
                throw new Exceptions.InvalidOperationException("A transaction inside the group is still open.");
            if (result == TransactionStatus.RolledBack)
                document.UndoTo(mark);
            document.openGroups.RemoveAt(document.openGroups.Count - 1);
            status = result;
            document.ForgetChangesIfIdle();
            return status;
        }

        // A group still open when disposed is rolled back.
        public void Dispose()
        {
            if (disposed)
                return;
            if (status == TransactionStatus.Started)
                RollBack();
            disposed = true;
        }
    }

    // Works inside an open transaction; its roll back undoes only what was changed since its start.
    public class SubTransaction : IDisposable
    {
        private readonly Document document;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private int mark;
        private bool disposed;

        public SubTransaction(Document document)
        {
            this.document = document ?? throw new Exceptions.ArgumentNullException("document");
        }

        public bool IsValidObject => !disposed;

        public TransactionStatus GetStatus() => status;

        public bool HasStarted() => status != TransactionStatus.Uninitialized;

        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;

        public TransactionStatus Start()
        {
            if (status == TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("The sub-transaction has already been started.");
            if (!document.IsModifiable)
                throw new Exceptions.InvalidOperationException("A sub-transaction needs an open transaction.");
            document.openSubTransactions.Add(this);
            mark = document.ChangeMark;
            status = TransactionStatus.Started;
            return status;
        }

        public TransactionStatus Commit() => End(TransactionStatus.Committed);

        public TransactionStatus RollBack() => End(TransactionStatus.RolledBack);

        private TransactionStatus End(TransactionStatus result)
        {
            if (status != TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("The sub-transaction has not been started.");
            if (document.openSubTransactions[document.openSubTransactions.Count - 1] != this)
                throw new Exceptions.InvalidOperationException("An inner sub-transaction is still open.");
            if (result == TransactionStatus.RolledBack)
                document.UndoTo(mark);
            document.openSubTransactions.RemoveAt(document.openSubTransactions.Count - 1);
            status = result;
            return status;
        }

        public void Dispose()
        {
            if (disposed)
                return;
            if (status == TransactionStatus.Started)
                RollBack();
            disposed = true;
        }
    }
}
