// Stand-in for Revit (the host): Revit's own placement of a family type, which an add-in finds by
// reflection. The user places the instances (at the points the host queued) and Revit reports them
// later, when it is idle again (an external event).
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitFramework
{
	public static class FamilySymbolPlacement
	{
		public delegate void CallOnTemporaryFamilyInstance(FamilyInstance familyInstance);

		public delegate void CallWhenFinished(List<ElementId> elementIds);

		/// <summary>
		/// Places one instance (or, unless onlyOneInsertion, one at each click until Escape) and
		/// returns; callWhenFinished gets them when Revit is idle. The stand-in shows no temporary
		/// instance while the user places, and places at the clicked point (no offset).
		/// </summary>
		public static bool PlaceInstance(UIApplication uiApp, FamilySymbol familySymbol, bool onlyOneInsertion, CallOnTemporaryFamilyInstance callOnTemporaryFamilyInstance,
			CallWhenFinished callWhenFinished, double? offset)
		{
			var placed = new List<ElementId>();
			FamilyInstance instance;
			while ((placed.Count == 0 || !onlyOneInsertion) && (instance = uiApp.ActiveUIDocument.PlaceInstanceByUser(familySymbol)) != null)
				placed.Add(instance.Id);
			var finished = new Finished { placed = placed, callWhenFinished = callWhenFinished };
			finished.externalEvent = ExternalEvent.Create(finished);
			finished.externalEvent.Raise();
			return true;
		}

		private class Finished : IExternalEventHandler
		{
			internal List<ElementId> placed;
			internal CallWhenFinished callWhenFinished;
			internal ExternalEvent externalEvent;

			public void Execute(UIApplication app)
			{
				externalEvent.Dispose();
				callWhenFinished(placed);
			}

			public string GetName() => "Family symbol placement";
		}
	}
}
