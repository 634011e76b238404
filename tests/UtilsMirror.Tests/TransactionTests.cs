/*
 * Tests the LinTransaction scopes handed out by getTransaction. Nested calls on one document
 * return the same object, and only the outermost commit reaches the document, while each document
 * gets its own transaction. A scope disposed uncommitted rolls back. The tests also cover forced
 * commits, rolling back a whole group, cleanup of transactions left open, and pausing through
 * LinTransactionInterruptor. Commits are counted through DocumentChanged and checked together with
 * IsModifiable and the materials that survive.
 */
using System.Linq;
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using Xunit;

namespace UtilsMirror.Tests
{
    public class TransactionTests
    {
        /// <summary>
        /// The counter lives in a one-element array because an out parameter cannot be captured by
        /// the lambda. Caller and handler share the same array.
        /// </summary>
        private static Document NewDocument(out int[] commits)
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            int[] count = { 0 };
            doc.Application.DocumentChanged += (s, e) => count[0]++;
            commits = count;
            return doc;
        }

        /// <summary>
        /// Names of every material in the document, used to see which creations survived a commit
        /// or rollback.
        /// </summary>
        private static string[] Materials(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(Material)).Select(m => m.Name).ToArray();

        [Fact]
        public void NestedScopes_ShareTheDocumentsRevitTransaction_OnlyTheOutermostCommits()
        {
            Document doc = NewDocument(out int[] commits);
            Document other = new Document(doc.Application, "");
            using (LinTransaction outer = doc.getTransaction("Außen"))
            {
                Assert.True(doc.IsModifiable);
                using (LinTransaction inner = doc.getTransaction("Innen"))
                {
                    // A nested call on the same document returns the outer scope itself.
                    Assert.Same(outer, inner);
                    Material.Create(doc, "Stahl");
                    // Nested: commit only regenerates, rollback does nothing.
                    inner.commit();
                    inner.rollback();
                }
                Assert.Equal(0, commits[0]);
                Assert.True(doc.IsModifiable);
                // Every document has its own transaction.
                using (LinTransaction second = other.getTransaction("Anderes"))
                {
                    Assert.NotSame(outer, second);
                    Assert.True(other.IsModifiable);
                    second.commit();
                }
                outer.commit();
                // Two commits: the other document's transaction and the outer one.
                Assert.Equal(2, commits[0]);
            }
            Assert.False(doc.IsModifiable);
            // Once disposed, no transaction or transaction group stays registered for the
            // document.
            Assert.False(TransactionManager.isTransactionExisting(doc));
            Assert.False(TransactionManager.isTransactionGroupExisting(doc));
            Assert.Equal(new[] { "Stahl" }, Materials(doc));
        }

        [Fact]
        public void Scopes_RollBackWithoutCommit_ForcedCommitRestarts_GroupRollbackUndoesTheWholeScope()
        {
            Document doc = NewDocument(out int[] commits);
            // Disposed without commit, the scope rolls back, so "A" is gone.
            using (doc.getTransaction("Ohne Commit"))
                Material.Create(doc, "A");
            Assert.Empty(Materials(doc));

            using (LinTransaction outer = doc.getTransaction("Gruppe"))
            {
                Material.Create(doc, "B");
                using (LinTransaction inner = doc.getTransaction("Innen"))
                    inner.commit(true);
                Assert.Equal(1, commits[0]);
                Assert.True(doc.IsModifiable);
                // The outer commit is counted, but the group is then rolled back. That removes "C"
                // and also "B", which had already been committed.
                outer.rollbackGroupWhenFinished();
                Material.Create(doc, "C");
                outer.commit();
            }
            Assert.Equal(2, commits[0]);
            Assert.Empty(Materials(doc));

            using (LinTransaction t = doc.getTransaction("Zwischenstand"))
            {
                Material.Create(doc, "D");
                // Returns true after committing "D" and starting a new transaction. The rollback
                // then removes only "E".
                Assert.True(t.forceCommitAndRestart());
                Material.Create(doc, "E");
                t.rollback();
            }
            Assert.Equal(new[] { "D" }, Materials(doc));

            // Left open (e.g. after an error): cleaned up by rolling back.
            doc.getTransaction("Offen");
            Material.Create(doc, "F");
            TransactionManager.cleanAllOpenTransactions();
            Assert.False(doc.IsModifiable);
            Assert.Null(doc.getTransaction("", false));
            Assert.Equal(new[] { "D" }, Materials(doc));
        }

        [Fact]
        public void CleanAllOpenTransactions_RollsBackTheOpenTransactionOfEveryDocument()
        {
            Document doc = NewDocument(out _);
            Document other = new Document(doc.Application, "");
            doc.getTransaction("Erstes");
            Material.Create(doc, "A");
            other.getTransaction("Zweites");
            Material.Create(other, "B");
            // Cleanup covers every document. Both open transactions roll back and the stack ends
            // up empty.
            TransactionManager.cleanAllOpenTransactions();
            Assert.False(doc.IsModifiable || other.IsModifiable);
            Assert.Empty(Materials(doc).Concat(Materials(other)));
            Assert.Null(other.getTransaction("", false));
            Assert.Empty(TransactionManager.transactionsAndTransactionGroupsStack);
        }

        [Fact]
        public void Interruptor_KeepsTheWorkSoFarAndPausesTheTransactionUntilDisposed()
        {
            Document doc = NewDocument(out int[] commits);
            // Without a transaction there is nothing to interrupt.
            using (new LinTransactionInterruptor(doc))
                Assert.False(doc.IsModifiable);

            using (LinTransaction t = doc.getTransaction("Außen"))
            {
                Material.Create(doc, "A");
                // The interruptor commits the work so far (count 1) and leaves the document
                // unmodifiable until it is disposed.
                using (new LinTransactionInterruptor(doc))
                {
                    Assert.False(doc.IsModifiable);
                    Assert.Equal(1, commits[0]);
                    // Asked not to create one, it gets none.
                    Assert.Null(doc.getTransaction("Nicht neu", false));
                    Assert.False(doc.IsModifiable);
                    // Work during the pause gets a transaction of its own.
                    using (LinTransaction during = doc.getTransaction("Während"))
                    {
                        Assert.NotSame(t, during);
                        Material.Create(doc, "B");
                        // A second interruption pauses this one.
                        using (new LinTransactionInterruptor(doc))
                            Assert.False(doc.IsModifiable);
                        Assert.True(doc.IsModifiable);
                        during.commit();
                    }
                    // With "during" disposed, the document is back in the outer pause.
                    Assert.False(doc.IsModifiable);
                }
                Assert.True(doc.IsModifiable);
                // After the pause, the original scope is active again.
                Assert.Same(t, doc.getTransaction("", false));
                Material.Create(doc, "C");
                // The rollback undoes only "C". "A" was committed by the interruption and "B" by
                // its own transaction.
                t.rollback();
            }
            Assert.False(doc.IsModifiable);
            Assert.Equal(new[] { "A", "B" }, Materials(doc));
        }
    }
}
