using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Xunit;

// pelriVioUtilsMirrorRevit keeps state in statics (TransactionManager, the session's schemas), as in Revit, where one
// add-in serves one session: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UtilsMirrorRevit.Tests
{
    internal static class StandIn
    {
        /// <summary>
        /// A new, empty project document in a new Revit session on the stand-in.
        /// </summary>
        internal static Document NewProject(string pathName = "")
        {
            return new Document(new Application(), pathName);
        }

        /// <summary>
        /// Runs the change inside a committed transaction of the document, as the host's user would.
        /// </summary>
        internal static T Change<T>(Document doc, Func<T> change)
        {
            using (var t = new Transaction(doc, "test"))
            {
                t.Start();
                T result = change();
                t.Commit();
                return result;
            }
        }
    }
}
