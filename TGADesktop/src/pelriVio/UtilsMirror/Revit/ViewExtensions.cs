/*
 * Reads a view's phase and the id of its generating level, returning null or InvalidElementId when
 * there is none.
 */
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit
{
	public static class ViewExtensions
	{
		public static Phase GetPhase(this View view)
		{
			// A null view gives a null parameter here, so the method returns null.
			var parameter = view?.get_Parameter(BuiltInParameter.VIEW_PHASE);
			if (parameter != null)
				return view?.Document.GetElement(parameter.AsElementId()) as Phase;
			return null;
		}

		public static ElementId GetAssociatedLevelId(this View view)
		{
			var elementId = ElementId.InvalidElementId;
			var assocLevel = view.GenLevel;
			if (assocLevel != null)
				elementId = assocLevel.Id;
			return elementId;
		}
	}
}
