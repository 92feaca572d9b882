using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit
{
	public static class PolygonCreator
	{
		private const double eps_ = 1e-9;

		/// <summary>
		/// p is the plane origin and n its normal.
		/// </summary>
		public static SketchPlane CreateSketchPlane(Document doc, XYZ p, XYZ n)
		{
			var plane = PlaneUtils.CreatePlaneByNormalAndOrigin(n, p);
			if (plane == null)
				return null;
			return SketchPlane.Create(doc, plane);
		}

		public static SketchPlane CreateSketchPlane(Document doc, List<XYZ> loop)
		{
			if (loop.Count < 2)
				return null;

			XYZ p = loop[0], n = XYZ.Zero;
			// Finds the first three consecutive points that are not collinear; their cross product
			// is the plane normal.
			for (int i = 0; i < loop.Count - 2; ++i)
			{
				XYZ p0 = loop[i], p1 = loop[i + 1], p2 = loop[i + 2];
				n = (p0 - p1).CrossProduct(p1 - p2);
				if (n.GetLength() >= eps_) // p0 p1 p2 sind nicht kollinear, also spannen sie eine Flaeche auf
					break;
				else if (i == loop.Count - 3)
					return null; // alle drei Punkte sind kollinear, also keine Flaeche
			}

			// Reached for two-point loops or when all points lie on one line. A plane containing
			// the segment is chosen: the normal is perpendicular to the segment and to Z, or to Y
			// if the segment is vertical.
			if (n.GetLength() < eps_)
			{
				var d = loop[1] - p;
				var v = (Math.Abs(d.X) + Math.Abs(d.Y)) > eps_ ? XYZ.BasisZ : XYZ.BasisY;
				n = d.CrossProduct(v).Normalize();
			}

			return CreateSketchPlane(doc, p, n.Normalize());
		}

		static ModelLine CreateModelLine(Document doc, SketchPlane sketchPlane, XYZ p, XYZ q)
		{
			// Segments shorter than eps_ are skipped, so repeated points produce no element.
			if (p.DistanceTo(q) < eps_)
				return null;

			var line = Line.CreateBound(p, q);
			// Family documents create model curves through FamilyCreate, project documents through
			// Create.
			return (doc.IsFamilyDocument
				? doc.FamilyCreate.NewModelCurve(line, sketchPlane)
				: doc.Create.NewModelCurve(line, sketchPlane)
				) as ModelLine;
		}

		// polygon must be coplanar, otherwise this function fails!
		static void DrawPlanarPolygon(Document doc, SketchPlane sketchPlane, List<XYZ> loop, ref List<ElementId> rval)
		{
			if (sketchPlane == null)
			{
				sketchPlane = CreateSketchPlane(doc, loop);
				if (sketchPlane != null)
					rval.Add(sketchPlane.Id);
			}

			if (sketchPlane == null)
				return;

			// Each point is joined from its predecessor, as the closing line runs.
			XYZ first = null;
			XYZ previous = XYZ.Zero;
			foreach (XYZ pt in loop)
			{
				if (first == null)
					first = pt;
				else
				{
					var e = CreateModelLine(doc, sketchPlane, previous, pt);
					if (e != null)
						rval.Add(e.Id);
				}
				previous = pt;
			}

			// Closes the loop from the last point back to the first; if the loop already repeats
			// its first point at the end, this segment is zero length and skipped.
			var closingLine = CreateModelLine(doc, sketchPlane, previous, first);
			if (closingLine != null)
				rval.Add(closingLine.Id);
		}

		// polygon must be coplanar, otherwise this function fails!
		public static List<ElementId> DrawPlanarPolygon(Document doc, List<XYZ> loop)
		{
			// Capacity for one sketch plane plus one line per point.
			var rval = new List<ElementId>(1 + loop.Count);
			DrawPlanarPolygon(doc, null, loop, ref rval);
			return rval;
		}

		// for each loop: same orientation, loop[0] is start and end point
		// this function expects coplanar loops!
		public static List<ElementId> DrawPlanarPolygons(Document doc, List<List<XYZ>> loops)
		{
			// Returns null, not an empty list, on no loops or when no plane can be found.
			if (loops == null || loops.Count == 0)
				return null;

			// All loops share the plane of the first loop, so they must be coplanar with it.
			var sketchPlane = CreateSketchPlane(doc, loops[0]);
			if (sketchPlane == null)
				return null;

			var rval = new List<ElementId>(1 + loops.Sum(loop => loops.Count));
			rval.Add(sketchPlane.Id);

			foreach (var loop in loops)
				DrawPlanarPolygon(doc, sketchPlane, loop, ref rval);

			return rval;
		}
	}
}
