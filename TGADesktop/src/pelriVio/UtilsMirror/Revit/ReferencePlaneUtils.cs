/*
 * Creates a copy of a reference plane through the family document's creator, with the same ends
 * and orientation. The copy can be shifted by a vector, or moved so that its free end sits on a
 * given point.
 */
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit
{
	public class ReferencePlaneUtils
	{
		public static ReferencePlane copyReferencePlane(Document document, ReferencePlane refPlaneToBeCopied, XYZ offset = null)
		{
			// copy a reference plane with set properties
			// the mimimum required ReferencePlane Properties are:
			// Direction, Normal, BubbleEnd, FreeEnd
			var pFrom = refPlaneToBeCopied.BubbleEnd;
			var pTo = refPlaneToBeCopied.FreeEnd;
			// Normal × Direction gives an in-plane vector perpendicular to the plane's direction.
			var normal = refPlaneToBeCopied.Normal.CrossProduct(refPlaneToBeCopied.Direction);

			if (offset != null)
			{
				pFrom += offset;
				pTo += offset;
			}


			var view = ElementGetters.getElementAlsoFromLinkedDocs(document, refPlaneToBeCopied.OwnerViewId) as View;

			return document.FamilyCreate.NewReferencePlane(pFrom, pTo, normal, view);
		}

		public static ReferencePlane copyReferencePlaneToNewLocation(Document document, ReferencePlane refPlaneToBeCopied, XYZ newLocation)
		{
			// The shift is measured from the free end, so the copy's free end lands on
			// newLocation.
			var difference = newLocation - refPlaneToBeCopied.FreeEnd;

			return copyReferencePlane(document, refPlaneToBeCopied, difference);
		}
	}
}
