using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.TransactionHandling {
	/// <summary>
	/// Deletes every failure message as a warning and continues; errors that are not warnings are
	/// not handled differently here.
	/// </summary>
	public class SwallowAllFailuresPreprocessor : IFailuresPreprocessor {
		public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor) {
			IList<FailureMessageAccessor> failures = failuresAccessor.GetFailureMessages();

			foreach (FailureMessageAccessor curFailure in failures) {
				failuresAccessor.DeleteWarning(curFailure);
			}

			return FailureProcessingResult.Continue;
		}
	}
}
