// Stand-in for Revit (the host): what a FailuresProcessing handler does with the failures of a
// transaction: tell them apart, delete the failing elements, resolve the failures.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	public class FailureDefinitionId
	{
		public FailureDefinitionId(Guid guid) { Guid = guid; }

		public Guid Guid { get; }
	}

	public static class BuiltInFailures
	{
		public static class ImportFailures
		{
			public static FailureDefinitionId LostAcisObjectsOnImport { get; } = new FailureDefinitionId(Guid.NewGuid());
		}
	}

	public partial class FailureMessageAccessor
	{
		/// <summary>The stand-in's failure messages are made from a description: they have no failure definition.</summary>
		public FailureDefinitionId GetFailureDefinitionId() => null;

		/// <summary>The stand-in's failure messages name no failing elements.</summary>
		public ICollection<ElementId> GetFailingElementIds() => new List<ElementId>();
	}

	public partial class FailuresAccessor
	{
		public FailureHandlingOptions GetFailureHandlingOptions() => document.openTransaction.GetFailureHandlingOptions();

		public void SetFailureHandlingOptions(FailureHandlingOptions options) => document.openTransaction.SetFailureHandlingOptions(options);

		public void DeleteElements(IList<ElementId> idsToDelete) => document.Delete(idsToDelete);

		/// <summary>The failures are resolved: they are no longer reported.</summary>
		public void ResolveFailures(IList<FailureMessageAccessor> failures)
		{
			foreach (FailureMessageAccessor failure in failures)
				document.postedFailures.Remove(failure.Message);
		}
	}

	public partial class FailureHandlingOptions
	{
		/// <summary>The stand-in's rollback always clears the posted failures.</summary>
		public FailureHandlingOptions SetClearAfterRollback(bool clearAfterRollback) => this;
	}
}
