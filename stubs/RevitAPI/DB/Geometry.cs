// Stand-in for Revit (the host): points, vectors and transforms (internal length unit: feet).
using System;

namespace Autodesk.Revit.DB
{
	public class GeometryObject
	{
		public bool IsElementGeometry { get; internal set; }
	}

	public class Point : GeometryObject
	{
		public Point(XYZ coord) { Coord = coord; }

		public XYZ Coord { get; }
	}

	public class XYZ
	{
		public static XYZ Zero => new XYZ(0, 0, 0);
		public static XYZ BasisX => new XYZ(1, 0, 0);
		public static XYZ BasisY => new XYZ(0, 1, 0);
		public static XYZ BasisZ => new XYZ(0, 0, 1);

		public XYZ() { }

		public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

		public double X { get; }
		public double Y { get; }
		public double Z { get; }

		public double this[int idx] => idx == 0 ? X : idx == 1 ? Y : Z;

		public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);

		public double DistanceTo(XYZ source) => (this - source).GetLength();

		public XYZ Normalize()
		{
			double l = GetLength();
			return l == 0 ? new XYZ(0, 0, 0) : this / l;
		}

		public XYZ Add(XYZ source) => this + source;

		public XYZ Subtract(XYZ source) => this - source;

		public XYZ Multiply(double value) => this * value;

		public XYZ Divide(double value) => this / value;

		public XYZ Negate() => -this;

		public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;

		public XYZ CrossProduct(XYZ source) => new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);

		public bool IsZeroLength() => GetLength() < 1e-9;

		public bool IsUnitLength() => Math.Abs(GetLength() - 1) < 1e-9;

		public bool IsAlmostEqualTo(XYZ source) => IsAlmostEqualTo(source, 1e-9);

		public bool IsAlmostEqualTo(XYZ source, double tolerance) => (this - source).GetLength() <= tolerance;

		public double AngleTo(XYZ source)
		{
			double l = GetLength() * source.GetLength();
			if (l == 0)
				return 0;
			return Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(source) / l)));
		}

		public double AngleOnPlaneTo(XYZ right, XYZ normal)
		{
			double angle = Math.Atan2(normal.DotProduct(CrossProduct(right)), DotProduct(right));
			return angle < 0 ? angle + 2 * Math.PI : angle;
		}

		public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
		public static XYZ operator *(XYZ a, double d) => new XYZ(a.X * d, a.Y * d, a.Z * d);
		public static XYZ operator *(double d, XYZ a) => a * d;
		public static XYZ operator /(XYZ a, double d) => new XYZ(a.X / d, a.Y / d, a.Z / d);

		public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.000000000}, {1:0.000000000}, {2:0.000000000})", X, Y, Z);
	}

	public class Transform
	{
		public Transform(Transform source)
		{
			Origin = source.Origin; BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ;
		}

		private Transform() { }

		public static Transform Identity => new Transform { Origin = XYZ.Zero, BasisX = XYZ.BasisX, BasisY = XYZ.BasisY, BasisZ = XYZ.BasisZ };

		public static Transform CreateTranslation(XYZ vector)
		{
			Transform t = Identity;
			t.Origin = vector;
			return t;
		}

		/// <summary>Rotation by angle (radians, right hand) around the axis through point.</summary>
		public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
		{
			XYZ u = axis.Normalize();
			double c = Math.Cos(angle), s = Math.Sin(angle);
			Func<XYZ, XYZ> rotate = v => v * c + u.CrossProduct(v) * s + u * (u.DotProduct(v) * (1 - c));
			Transform t = new Transform { BasisX = rotate(XYZ.BasisX), BasisY = rotate(XYZ.BasisY), BasisZ = rotate(XYZ.BasisZ), Origin = XYZ.Zero };
			t.Origin = origin - t.OfVector(origin);
			return t;
		}

		public static Transform CreateRotation(XYZ axis, double angle) => CreateRotationAtPoint(axis, angle, XYZ.Zero);

		public XYZ Origin { get; set; }
		public XYZ BasisX { get; set; }
		public XYZ BasisY { get; set; }
		public XYZ BasisZ { get; set; }

		public bool IsIdentity => Origin.IsZeroLength() && BasisX.IsAlmostEqualTo(XYZ.BasisX) && BasisY.IsAlmostEqualTo(XYZ.BasisY) && BasisZ.IsAlmostEqualTo(XYZ.BasisZ);

		public bool IsTranslation => BasisX.IsAlmostEqualTo(XYZ.BasisX) && BasisY.IsAlmostEqualTo(XYZ.BasisY) && BasisZ.IsAlmostEqualTo(XYZ.BasisZ);

		public XYZ OfPoint(XYZ point) => Origin + OfVector(point);

		public XYZ OfVector(XYZ vec) => BasisX * vec.X + BasisY * vec.Y + BasisZ * vec.Z;

		public Transform Multiply(Transform right) => this * right;

		/// <summary>
		/// Revit inverts any invertible transform, scaled ones included; this transpose gives the
		/// true inverse only while all three bases stay unit length and at right angles.
		/// </summary>
		public Transform Inverse
		{
			get
			{
				// The bases are orthonormal in every transform the model makes: the inverse is the transpose.
				Transform t = new Transform
				{
					BasisX = new XYZ(BasisX.X, BasisY.X, BasisZ.X),
					BasisY = new XYZ(BasisX.Y, BasisY.Y, BasisZ.Y),
					BasisZ = new XYZ(BasisX.Z, BasisY.Z, BasisZ.Z),
					Origin = XYZ.Zero
				};
				t.Origin = -t.OfVector(Origin);
				return t;
			}
		}

		public static Transform operator *(Transform left, Transform right) => new Transform
		{
			Origin = left.OfPoint(right.Origin),
			BasisX = left.OfVector(right.BasisX),
			BasisY = left.OfVector(right.BasisY),
			BasisZ = left.OfVector(right.BasisZ)
		};
	}
}

namespace Autodesk.Revit.DB
{
	public abstract partial class Curve : GeometryObject
	{
		protected XYZ start, end;

		public XYZ GetEndPoint(int index) => index == 0 ? start : end;

		public virtual double Length => start.DistanceTo(end);

		public abstract Curve CreateTransformed(Transform transform);
	}

	public class Line : Curve
	{
		private Line(XYZ start, XYZ end) { this.start = start; this.end = end; }

		public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
		{
			// Only points within 1e-9 feet of each other are rejected here, while Revit refuses
			// any line shorter than its short-curve tolerance.
			if (endpoint1.IsAlmostEqualTo(endpoint2))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The points are too close to each other.");
			return new Line(endpoint1, endpoint2);
		}

		public XYZ Direction => (end - start).Normalize();

		public XYZ Origin => start;

		public override Curve CreateTransformed(Transform transform) => new Line(transform.OfPoint(start), transform.OfPoint(end));
	}
}
