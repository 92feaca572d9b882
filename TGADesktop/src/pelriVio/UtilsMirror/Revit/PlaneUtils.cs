/*
 * Builds a Revit plane from a normal and an origin, normal first.
 */
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit
{
	public static class PlaneUtils
	{
		public static Plane CreatePlaneByNormalAndOrigin(XYZ normal, XYZ origin)
		{
			return Plane.CreateByNormalAndOrigin(normal, origin);
		}
	}
}
