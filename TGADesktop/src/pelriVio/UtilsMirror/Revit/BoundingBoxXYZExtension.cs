/*
 * Extension methods for Revit's axis-aligned boxes: a point-inside test with an optional margin,
 * and a box enclosing many boxes, grown by an offset.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelriVio.UtilsMirror.Revit
{
	public static class BoundingBoxXYZExtension
	{
		public static bool Contains(this BoundingBoxXYZ bb, XYZ p)
		{
			return bb.ContainsWithTolerance(p, 0.0);
		}

		public static bool ContainsWithTolerance(this BoundingBoxXYZ bb, XYZ p, double eps)
		{
			// The tests are strict, so with eps 0 a point lying on a face counts as outside. For
			// example, Min.X=0, Max.X=10 and eps=0.5 accept any X strictly between -0.5 and 10.5.
			return bb.Min.X - eps < p.X && p.X < bb.Max.X + eps
				&& bb.Min.Y - eps < p.Y && p.Y < bb.Max.Y + eps
				&& bb.Min.Z - eps < p.Z && p.Z < bb.Max.Z + eps;
		}

		public static BoundingBoxXYZ GetBoundingBox(this IEnumerable<BoundingBoxXYZ> bbs, double off = 0.0)
		{
			// Null boxes are skipped, so if every entry is null the method returns null instead of
			// a box with infinite corners.
			if (bbs == null || !bbs.Any(b => b != null))
				return null;

			double minX = Double.PositiveInfinity, minY = Double.PositiveInfinity, minZ = Double.PositiveInfinity;
			double maxX = Double.NegativeInfinity, maxY = Double.NegativeInfinity, maxZ = Double.NegativeInfinity;

			foreach (var bb in bbs)
			{
				if (bb == null)
					continue;

				minX = Math.Min(minX, bb.Min.X);
				minY = Math.Min(minY, bb.Min.Y);
				minZ = Math.Min(minZ, bb.Min.Z);
				maxX = Math.Max(maxX, bb.Max.X);
				maxY = Math.Max(maxY, bb.Max.Y);
				maxZ = Math.Max(maxZ, bb.Max.Z);
			}

			return new BoundingBoxXYZ
			{
				Min = new XYZ(minX - off, minY - off, minZ - off),
				Max = new XYZ(maxX + off, maxY + off, maxZ + off),
			};
		}
	}
}
