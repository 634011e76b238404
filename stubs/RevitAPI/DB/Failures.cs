// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum FailureSeverity
    {
        None,
        Warning,
        Error,
        DocumentCorruption,
    }

    public enum FailureProcessingResult
    {
        Continue,
        ProceedWithCommit,
        ProceedWithRollBack,
        WaitForUserInput,
    }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureDefinitionId
    {
        public FailureDefinitionId(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }

        public override bool Equals(object obj) => obj is FailureDefinitionId other && other.Guid == Guid;

        public override int GetHashCode() => Guid.GetHashCode();

        public static bool operator ==(FailureDefinitionId a, FailureDefinitionId b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);

        public static bool operator !=(FailureDefinitionId a, FailureDefinitionId b) => !(a == b);
    }

    public class FailureHandlingOptions
    {
        private IFailuresPreprocessor preprocessor;

        internal bool ClearAfterRollback { get; private set; }

        internal IFailuresPreprocessor GetFailuresPreprocessor() => preprocessor;

        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor)
        {
            this.preprocessor = preprocessor;
            return this;
        }

        public FailureHandlingOptions SetClearAfterRollback(bool clearAfterRollback)
        {
            ClearAfterRollback = clearAfterRollback;
            return this;
        }
    }

    // host side: one failure posted in a document during a transaction (Document.PostFailure)
    public class FailureMessage
    {
        /// <summary>
        /// Revit's FailureMessage constructor takes only the definition id and gets the severity
        /// from the registered definition. This stub takes the severity, description and failing
        /// elements directly.
        /// </summary>
        public FailureMessage(FailureDefinitionId id, FailureSeverity severity, string description, ICollection<ElementId> failingElementIds)
        {
            Id = id;
            Severity = severity;
            Description = description;
            FailingElementIds = failingElementIds ?? new List<ElementId>();
        }

        internal FailureDefinitionId Id { get; }
        internal FailureSeverity Severity { get; }
        internal string Description { get; }
        internal ICollection<ElementId> FailingElementIds { get; }
    }

    public class FailureMessageAccessor
    {
        internal FailureMessageAccessor(FailureMessage message)
        {
            Message = message;
        }

        internal FailureMessage Message { get; }

        public FailureSeverity GetSeverity() => Message.Severity;

        public FailureDefinitionId GetFailureDefinitionId() => Message.Id;

        public ICollection<ElementId> GetFailingElementIds() => Message.FailingElementIds.ToList();
    }

    // The failures of the transaction being committed; deletions go through the document's change log.
    public class FailuresAccessor
    {
        private readonly Document document;
        private readonly Transaction transaction;
        private FailureHandlingOptions options;

        internal FailuresAccessor(Document document, Transaction transaction)
        {
            this.document = document;
            this.transaction = transaction;
            options = transaction.GetFailureHandlingOptions();
        }

        internal bool HasMessages => document.failureMessages.Count > 0;

        internal bool HasErrors => document.failureMessages.Any(m => m.Severity != FailureSeverity.Warning);

        public IList<FailureMessageAccessor> GetFailureMessages() => document.failureMessages.Select(m => new FailureMessageAccessor(m)).ToList();

        public void DeleteWarning(FailureMessageAccessor failure)
        {
            if (failure.GetSeverity() != FailureSeverity.Warning)
                throw new Exceptions.ArgumentException("The failure is not a warning.");
            document.failureMessages.Remove(failure.Message);
        }

        public void DeleteAllWarnings()
        {
            document.failureMessages.RemoveAll(m => m.Severity == FailureSeverity.Warning);
        }

        public void DeleteElements(IList<ElementId> idsToDelete)
        {
            document.Delete(idsToDelete.Where(id => document.GetElement(id) != null).ToList());
        }

        // Resolving removes the messages; what they complained about stays as it is.
        public void ResolveFailures(IList<FailureMessageAccessor> failures)
        {
            foreach (FailureMessageAccessor failure in failures)
                document.failureMessages.Remove(failure.Message);
        }

        public FailureHandlingOptions GetFailureHandlingOptions() => options;

        public void SetFailureHandlingOptions(FailureHandlingOptions options)
        {
            this.options = options;
        }
    }

    public partial class Document
    {
        internal readonly List<FailureMessage> failureMessages = new List<FailureMessage>();

        // host side: posts a failure for the open transaction; it is handled when the transaction commits
        public void PostFailure(FailureMessage message)
        {
            // Unlike Revit, whose PostFailure returns a FailureMessageKey for the posted message,
            // this stub only stores the message and returns nothing.
            if (!IsModifiable)
                throw new Exceptions.InvalidOperationException("Failures can only be posted inside a transaction.");
            failureMessages.Add(message);
        }

        internal void ClearFailureMessages()
        {
            failureMessages.Clear();
        }
    }
}
