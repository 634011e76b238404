// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    internal enum ChangeKind
    {
        Other,
        Added,
        Modified,
        Deleted,
    }

    // The change log: every change to the document records how to undo it (and which element it
    // concerns), so that transactions and groups can roll back what was done since they started.
    public partial class Document
    {
        private struct Change
        {
            internal Action Undo;
            internal ChangeKind Kind;
            internal ElementId ElementId;
        }

        private readonly List<Change> changeLog = new List<Change>();
        internal Transaction openTransaction;
        internal readonly List<TransactionGroup> openGroups = new List<TransactionGroup>();
        internal readonly List<SubTransaction> openSubTransactions = new List<SubTransaction>();

        public bool IsModifiable => !closed && openTransaction != null;

        // While a document is being read from a file its content is built without a log.
        internal bool Loading { get; set; }

        // Every change calls this before it changes anything; outside a started transaction Revit
        // refuses the change.
        internal void RecordChange(Action undo, ChangeKind kind = ChangeKind.Other, ElementId elementId = null)
        {
            if (Loading)
                return;
            if (!IsModifiable)
                throw new Exceptions.InvalidOperationException("Modification of the document is forbidden outside of an open transaction.");
            changeLog.Add(new Change { Undo = undo, Kind = kind, ElementId = elementId });
        }

        internal int ChangeMark => changeLog.Count;

        // Undoes the changes recorded after the mark, newest first.
        internal void UndoTo(int mark)
        {
            for (int i = changeLog.Count - 1; i >= mark; i--)
            {
                Action undo = changeLog[i].Undo;
                changeLog.RemoveAt(i);
                undo();
            }
        }

        // The elements added, deleted and modified by the changes after the mark.
        internal void ChangedSince(int mark, out ICollection<ElementId> added, out ICollection<ElementId> deleted, out ICollection<ElementId> modified)
        {
            var addedSet = new HashSet<ElementId>();
            var deletedSet = new HashSet<ElementId>();
            var modifiedSet = new HashSet<ElementId>();
            foreach (Change change in changeLog.Skip(mark))
            {
                if (change.ElementId == null)
                    continue;
                switch (change.Kind)
                {
                    case ChangeKind.Added:
                        addedSet.Add(change.ElementId);
                        deletedSet.Remove(change.ElementId);
                        break;
                    case ChangeKind.Deleted:
                        if (!addedSet.Remove(change.ElementId))
                            deletedSet.Add(change.ElementId);
                        modifiedSet.Remove(change.ElementId);
                        break;
                    case ChangeKind.Modified:
                        if (!addedSet.Contains(change.ElementId))
                            modifiedSet.Add(change.ElementId);
                        break;
                }
            }
            added = addedSet.OrderBy(id => id.IntegerValue).ToList();
            deleted = deletedSet.OrderBy(id => id.IntegerValue).ToList();
            modified = modifiedSet.OrderBy(id => id.IntegerValue).ToList();
        }

        // When nothing is open any more, the recorded changes can no longer be undone.
        internal void ForgetChangesIfIdle()
        {
            if (openTransaction == null && openGroups.Count == 0)
                changeLog.Clear();
        }
    }
}
