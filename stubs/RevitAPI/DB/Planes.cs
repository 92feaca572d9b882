// Stand-in for Revit (the host): moving and turning an element's location, levels, planes,
// sketch planes with model curves, reference planes and bounding boxes.
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
	public partial class Location
	{
		internal Element owner;

		public bool Move(XYZ translation) => Apply(Transform.CreateTranslation(translation));

		public bool Rotate(Line axis, double angle) => Apply(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));

		/// <summary>Moves the element by the transform: its point or curve, and an instance's own transform.</summary>
		private bool Apply(Transform t)
		{
			var instance = owner as Instance;
			var point = this as LocationPoint;
			var curve = this as LocationCurve;
			Transform oldTransform = instance?.Transform;
			XYZ oldPoint = point?.Point;
			Curve oldCurve = curve?.Curve;
			owner?.Document?.Changed(owner, () =>
			{
				if (instance != null) instance.Transform = oldTransform;
				if (point != null) point.Point = oldPoint;
				if (curve != null) curve.Curve = oldCurve;
			});
			if (instance != null)
				instance.Transform = t * instance.Transform;
			if (point != null)
				point.Point = t.OfPoint(point.Point);
			if (curve != null)
				curve.Curve = curve.Curve.CreateTransformed(t);
			Transforming(t);
			return true;
		}
	}

	public partial class Element
	{
		/// <summary>The view that owns a view-specific element (such as a reference plane), or invalid.</summary>
		public ElementId OwnerViewId { get; internal set; } = ElementId.InvalidElementId;
	}

	public class Level : Element
	{
		/// <summary>
		/// Revit has no public constructor for a level and makes one through Level.Create on a
		/// document, while this constructor takes no document.
		/// </summary>
		public Level(string name, double elevation) { Name = name; Elevation = elevation; }

		/// <summary>
		/// Read-only here, while Revit's Level.Elevation can also be set.
		/// </summary>
		public double Elevation { get; }
	}

	public partial class Plane : GeometryObject
	{
		private Plane(XYZ normal, XYZ origin) { Normal = normal; Origin = origin; }

		public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
		{
			if (normal.IsZeroLength())
				throw new Autodesk.Revit.Exceptions.ArgumentException("The normal has zero length.");
			return new Plane(normal.Normalize(), origin);
		}

		public XYZ Normal { get; }

		public XYZ Origin { get; }

		internal bool Contains(XYZ p) => Math.Abs((p - Origin).DotProduct(Normal)) < 1e-9;
	}

	public class SketchPlane : Element
	{
		private readonly Plane plane;

		private SketchPlane(Plane plane) { this.plane = plane; }

		public static SketchPlane Create(Document document, Plane plane) => document.AddElement(new SketchPlane(plane));

		public Plane GetPlane() => plane;
	}

	public class ModelCurve : Element
	{
		internal ModelCurve(Curve curve, SketchPlane sketchPlane)
		{
			GeometryCurve = curve;
			SketchPlane = sketchPlane;
			Category = Category.Of(BuiltInCategory.OST_Lines);
		}

		public Curve GeometryCurve { get; }

		public SketchPlane SketchPlane { get; }
	}

	public class ModelLine : ModelCurve
	{
		internal ModelLine(Line line, SketchPlane sketchPlane) : base(line, sketchPlane) { }
	}

	/// <summary>A reference plane through the line from its bubble end to its free end, spanned with the cut vector.</summary>
	public class ReferencePlane : Element
	{
		internal ReferencePlane(XYZ bubbleEnd, XYZ freeEnd, XYZ normal) { BubbleEnd = bubbleEnd; FreeEnd = freeEnd; Normal = normal; }

		public XYZ BubbleEnd { get; }

		public XYZ FreeEnd { get; }

		public XYZ Direction => (FreeEnd - BubbleEnd).Normalize();

		public XYZ Normal { get; }
	}
}

namespace Autodesk.Revit.Creation
{
	public partial class ItemFactoryBase
	{
		public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
		{
			FamilyInstance instance = NewFamilyInstance(location, symbol, (Element)null, structuralType);
			instance.LevelId = level.Id;
			instance.StructuralType = structuralType;
			return instance;
		}

		public ModelCurve NewModelCurve(Curve curve, SketchPlane sketchPlane)
		{
			Plane plane = sketchPlane.GetPlane();
			if (!plane.Contains(curve.GetEndPoint(0)) || !plane.Contains(curve.GetEndPoint(1)))
				throw new Autodesk.Revit.Exceptions.ArgumentException("Curve must be in the plane.");
			Line line = curve as Line;
			return document.AddElement(line != null ? new ModelLine(line, sketchPlane) : new ModelCurve(curve, sketchPlane));
		}

		public ReferencePlane NewReferencePlane(XYZ bubbleEnd, XYZ freeEnd, XYZ cutVec, View pView)
		{
			XYZ normal = (freeEnd - bubbleEnd).CrossProduct(cutVec);
			if (normal.IsZeroLength())
				throw new Autodesk.Revit.Exceptions.ArgumentException("The cut vector is parallel to the plane's line.");
			ReferencePlane plane = new ReferencePlane(bubbleEnd, freeEnd, normal.Normalize()) { OwnerViewId = pView?.Id ?? ElementId.InvalidElementId };
			return document.AddElement(plane);
		}
	}
}
