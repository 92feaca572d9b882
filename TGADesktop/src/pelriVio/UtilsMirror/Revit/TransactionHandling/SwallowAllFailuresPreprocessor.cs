using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.TransactionHandling {
	/// <summary>
	/// Deletes every warning and continues; errors are not warnings and are left to Revit's failure
	/// processing.
	/// </summary>
	public class SwallowAllFailuresPreprocessor : IFailuresPreprocessor {
		public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor) {
			IList<FailureMessageAccessor> failures = failuresAccessor.GetFailureMessages();

			foreach (FailureMessageAccessor curFailure in failures) {
				if (curFailure.GetSeverity() == FailureSeverity.Warning)
					failuresAccessor.DeleteWarning(curFailure);
			}

			return FailureProcessingResult.Continue;
		}
	}
}
