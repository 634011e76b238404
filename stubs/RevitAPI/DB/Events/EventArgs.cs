// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Events
{
    public class RevitAPIEventArgs : EventArgs
    {
    }

    public class RevitAPIPreDocEventArgs : RevitAPIEventArgs
    {
        internal RevitAPIPreDocEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public class DocumentOpenedEventArgs : RevitAPIPreDocEventArgs
    {
        internal DocumentOpenedEventArgs(Document document) : base(document)
        {
        }
    }

    public class DocumentClosingEventArgs : RevitAPIPreDocEventArgs
    {
        internal DocumentClosingEventArgs(Document document) : base(document)
        {
        }
    }

    public class DocumentChangedEventArgs : RevitAPIEventArgs
    {
        private readonly Document document;
        private readonly string transactionName;
        private readonly ICollection<ElementId> added;
        private readonly ICollection<ElementId> deleted;
        private readonly ICollection<ElementId> modified;

        internal DocumentChangedEventArgs(Document document, string transactionName, ICollection<ElementId> added, ICollection<ElementId> deleted, ICollection<ElementId> modified)
        {
            this.document = document;
            this.transactionName = transactionName;
            this.added = added;
            this.deleted = deleted;
            this.modified = modified;
        }

        /// <summary>
        /// This stub gives only the added ids; Revit's class also has GetDeletedElementIds,
        /// GetModifiedElementIds and GetTransactionNames.
        /// </summary>
        public ICollection<ElementId> GetAddedElementIds() => added.ToList();
    }

    public class FailuresProcessingEventArgs : RevitAPIEventArgs
    {
        private readonly FailuresAccessor failuresAccessor;

        internal FailuresProcessingEventArgs(FailuresAccessor failuresAccessor)
        {
            this.failuresAccessor = failuresAccessor;
        }

        internal FailureProcessingResult ProcessingResult { get; private set; } = FailureProcessingResult.Continue;

        public FailuresAccessor GetFailuresAccessor() => failuresAccessor;

        public void SetProcessingResult(FailureProcessingResult result)
        {
            ProcessingResult = result;
        }
    }
}
