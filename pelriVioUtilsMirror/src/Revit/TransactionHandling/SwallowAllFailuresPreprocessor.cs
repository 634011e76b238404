/*
 * Failure preprocessor that deletes every failure message of warning severity, leaves errors for
 * Revit to handle, and lets failure processing continue.
 */
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.TransactionHandling
{
    public class SwallowAllFailuresPreprocessor : IFailuresPreprocessor
    {
        public FailureProcessingResult PreprocessFailures( FailuresAccessor failuresAccessor )
        {
            foreach ( FailureMessageAccessor fma in failuresAccessor.GetFailureMessages() )
            {
                if ( fma.GetSeverity() == FailureSeverity.Warning ) failuresAccessor.DeleteWarning( fma );
            }
            return FailureProcessingResult.Continue;
        }
    }
}
