// Stand-in for Revit (the host): what a family made at run time is built from: imported drawings
// (no DWG reader can be had: an import is a placeholder box), the visibility of family elements,
// arcs and curve arrays, extrusions with planar faces, the plan view and part type a family
// template brings, and the family template folder of the installation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public enum ImportPlacement { Centered, Origin, Shared, Site }

	public enum ImportUnit { Default, Foot, Inch, Meter, Decimeter, Centimeter, Millimeter }

	public enum FamilyElementVisibilityType { Model, ViewSpecific }

	public enum PartType { Undefined, Normal }

	public class DWGImportOptions
	{
		public ImportPlacement Placement { get; set; } = ImportPlacement.Centered;

		public bool OrientToView { get; set; }

		public ImportUnit Unit { get; set; }
	}

	/// <summary>An imported drawing. No DWG can be read here: it stands as a box of 1 ft around its insertion point.</summary>
	public class ImportInstance : Instance, IFamilyFileElement
	{
		private const double HALF_EDGE = 0.5;
		private bool pinned;

		internal ImportInstance(string name, Transform transform)
		{
			Name = name;
			Transform = transform;
			Location = new LocationPoint(transform.Origin);
		}

		public bool Pinned
		{
			get { return pinned; }
			set
			{
				bool old = pinned;
				Document?.Changed(this, () => pinned = old);
				pinned = value;
			}
		}

		internal override IList<GeometryObject> Geometry()
		{
			XYZ[] c = Enumerable.Range(0, 8).Select(i => Transform.OfPoint(new XYZ(i % 2 * 2 - 1, i / 2 % 2 * 2 - 1, i / 4 * 2 - 1) * HALF_EDGE)).ToArray();
			int[][] sides = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
			return new List<GeometryObject> { new Solid(sides.Select(s => new Face(s.Select(i => c[i]).ToArray()))) };
		}

		string[] IFamilyFileElement.FamilyFileFields() => new[] { Name }.Concat(FrameText.Write(Transform)).ToArray();

		internal static ImportInstance FromFamilyFile(Document familyDoc, string[] fields) => new ImportInstance(fields[0], FrameText.Read(fields, 1));
	}

	public partial class Document
	{
		/// <summary>Imports a drawing that must exist; it is placed at the origin (see ImportInstance).</summary>
		public bool Import(string file, DWGImportOptions options, View pDBView, out ElementId elementId)
		{
			if (!File.Exists(file))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The file does not exist: " + file);
			elementId = AddElement(new ImportInstance(Path.GetFileName(file), Transform.Identity)).Id;
			return true;
		}

		/// <summary>What a family template brings: the plan view "Ref. Level" and the family's part type.</summary>
		partial void CreateFamilyParts()
		{
			RegisterFamilyElement(new View(ViewType.FloorPlan, "Ref. Level"));
			var partType = new InternalDefinition("Part Type", ParameterType.Integer, BuiltInParameter.FAMILY_CONTENT_PART_TYPE, BuiltInParameterGroup.PG_MECHANICAL);
			OwnerFamily.parameters.Add(new Parameter(OwnerFamily, partType, StorageType.Integer, false) { value = (int)PartType.Undefined });
		}
	}

	public partial class Options
	{
		public View View { get; set; }
	}

	/// <summary>The point by which Revit finds an instance's room; the stand-in's family templates enable none.</summary>
	public class SpatialElementCalculationPoint : Element
	{
		public XYZ Position { get; set; }
	}

	/// <summary>In which detail levels a family element shows.</summary>
	public class FamilyElementVisibility
	{
		public FamilyElementVisibility(FamilyElementVisibilityType type) { VisibilityType = type; }

		public FamilyElementVisibilityType VisibilityType { get; }

		public bool IsShownInCoarse { get; set; } = true;

		public bool IsShownInMedium { get; set; } = true;

		public bool IsShownInFine { get; set; } = true;
	}

	public partial class Element
	{
		private FamilyElementVisibility visibility;

		/// <summary>The visibility of a family element (an import, a model curve, a form).</summary>
		public void SetVisibility(FamilyElementVisibility visibility)
		{
			FamilyElementVisibility old = this.visibility;
			Document?.Changed(this, () => this.visibility = old);
			this.visibility = visibility;
		}
	}

	/// <summary>A frame (origin and axes) in the fields of a family file line.</summary>
	internal static class FrameText
	{
		internal static string[] Write(Transform t) => new[] { t.Origin, t.BasisX, t.BasisY, t.BasisZ }.Select(FamilyFile.XyzText).ToArray();

		internal static Transform Read(string[] fields, int at) => new Transform(Transform.Identity)
		{
			Origin = FamilyFile.ParseXyz(fields[at]), BasisX = FamilyFile.ParseXyz(fields[at + 1]), BasisY = FamilyFile.ParseXyz(fields[at + 2]), BasisZ = FamilyFile.ParseXyz(fields[at + 3])
		};
	}

	/// <summary>An element placed by a frame of its own, which turns and moves with its Location.</summary>
	internal interface IFramed
	{
		Transform Frame { get; set; }
	}

	public partial class Location
	{
		partial void Transforming(Transform t);

		partial void Transforming(Transform t)
		{
			var framed = owner as IFramed;
			if (framed == null)
				return;
			Transform old = framed.Frame;
			owner.Document?.Changed(owner, () => framed.Frame = old);
			framed.Frame = t * old;
		}
	}

	public partial class Plane
	{
		private XYZ xVec, yVec;

		public static Plane CreateByOriginAndBasis(XYZ origin, XYZ basisX, XYZ basisY)
		{
			Plane plane = CreateByNormalAndOrigin(basisX.CrossProduct(basisY), origin);
			plane.xVec = basisX.Normalize();
			plane.yVec = basisY.Normalize();
			return plane;
		}

		public XYZ XVec => xVec ?? (Math.Abs(Normal.Z) > 0.9 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(Normal).Normalize());

		public XYZ YVec => yVec ?? Normal.CrossProduct(XVec);
	}

	public class Arc : Curve
	{
		private readonly XYZ center, xDirection, yDirection;
		private readonly double radius;

		private Arc(XYZ center, XYZ xDirection, XYZ yDirection, double radius, double startAngle, double endAngle)
		{
			this.center = center;
			this.xDirection = xDirection;
			this.yDirection = yDirection;
			this.radius = radius;
			StartAngle = startAngle;
			EndAngle = endAngle;
			start = PointAt(startAngle);
			end = PointAt(endAngle);
		}

		/// <summary>An arc in the plane around its origin, from startAngle to endAngle (radians, from its XVec to its YVec).</summary>
		public static Arc Create(Plane plane, double radius, double startAngle, double endAngle)
		{
			if (radius <= 0 || endAngle <= startAngle)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The radius or the angles are not valid.");
			return new Arc(plane.Origin, plane.XVec, plane.YVec, radius, startAngle, endAngle);
		}

		internal double StartAngle { get; }

		internal double EndAngle { get; }

		internal XYZ PointAt(double angle) => center + xDirection * (radius * Math.Cos(angle)) + yDirection * (radius * Math.Sin(angle));

		public override Curve CreateTransformed(Transform transform) =>
			new Arc(transform.OfPoint(center), transform.OfVector(xDirection), transform.OfVector(yDirection), radius, StartAngle, EndAngle);
	}

	public class CurveArray : IEnumerable<Curve>
	{
		private readonly List<Curve> curves = new List<Curve>();

		public void Append(Curve curve) => curves.Add(curve);

		public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class CurveArrArray : IEnumerable<CurveArray>
	{
		private readonly List<CurveArray> arrays = new List<CurveArray>();

		public int Size => arrays.Count;

		public void Append(CurveArray curveArray) => arrays.Add(curveArray);

		public IEnumerator<CurveArray> GetEnumerator() => arrays.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>A planar face: its corners, and its frame (origin, X and Y in the face, the normal out of the solid).</summary>
	public class PlanarFace : Face
	{
		internal PlanarFace(Element owner, XYZ origin, XYZ xVector, XYZ yVector, XYZ[] corners) : base(corners)
		{
			Origin = origin;
			XVector = xVector;
			YVector = yVector;
			Reference = new FaceReference(owner, this);
		}

		public XYZ Origin { get; }

		public XYZ XVector { get; }

		public XYZ YVector { get; }

		public XYZ FaceNormal => XVector.CrossProduct(YVector);

		public Reference Reference { get; }
	}

	/// <summary>A reference to a face of an element's geometry.</summary>
	internal class FaceReference : Reference
	{
		internal FaceReference(Element element, PlanarFace face) : base(element) { Face = face; }

		internal PlanarFace Face { get; }
	}

	/// <summary>
	/// A solid swept from its profile on the sketch plane along the plane's normal. Its two caps are
	/// planar faces (the start cap first), the sides of arcs are curved faces, those of lines planar.
	/// </summary>
	public class Extrusion : Element, IFramed
	{
		/// <summary>Straight pieces an arc is drawn with.</summary>
		private const int ARC_PIECES = 16;
		private readonly Plane plane;
		private readonly List<List<Curve>> profile;
		private readonly double depth;

		internal Extrusion(CurveArrArray profile, SketchPlane sketchPlane, double depth)
		{
			plane = sketchPlane.GetPlane();
			this.profile = profile.Select(loop => loop.ToList()).ToList();
			this.depth = depth;
			Location = new LocationPoint(plane.Origin);
		}

		/// <summary>Where the extrusion was moved or turned to since it was made.</summary>
		private Transform Frame { get; set; } = Transform.Identity;

		Transform IFramed.Frame { get { return Frame; } set { Frame = value; } }

		internal override IList<GeometryObject> Geometry()
		{
			XYZ along = plane.Normal * depth;
			var faces = new List<Face>();
			foreach (List<Curve> loop in profile)
			{
				// The corners of the loop: an arc's pieces (its sides are curved, no planar faces), a line's start.
				var corners = new List<XYZ>();
				var planarSides = new List<bool>();
				foreach (Curve curve in loop)
				{
					var arc = curve as Arc;
					for (int i = 0; i < (arc == null ? 1 : ARC_PIECES); i++)
					{
						corners.Add(arc == null ? curve.GetEndPoint(0) : arc.PointAt(arc.StartAngle + i * (arc.EndAngle - arc.StartAngle) / ARC_PIECES));
						planarSides.Add(arc == null);
					}
				}
				XYZ[] bottom = corners.Select(Frame.OfPoint).ToArray();
				XYZ[] top = corners.Select(p => Frame.OfPoint(p + along)).ToArray();
				XYZ x = Frame.OfVector(plane.XVec), y = Frame.OfVector(plane.YVec);
				faces.Add(new PlanarFace(this, Frame.OfPoint(plane.Origin), x, -y, bottom.Reverse().ToArray()));
				faces.Add(new PlanarFace(this, Frame.OfPoint(plane.Origin + along), x, y, top));
				for (int i = 0; i < corners.Count; i++)
				{
					int j = (i + 1) % corners.Count;
					XYZ[] side = { bottom[i], bottom[j], top[j], top[i] };
					faces.Add(planarSides[i] ? new PlanarFace(this, bottom[i], (bottom[j] - bottom[i]).Normalize(), (top[i] - bottom[i]).Normalize(), side) : new Face(side));
				}
			}
			return new List<GeometryObject> { new Solid(faces) };
		}
	}
}

namespace Autodesk.Revit.Creation
{
	using Autodesk.Revit.DB;

	public partial class FamilyItemFactory
	{
		/// <summary>An extrusion of the profile from the sketch plane to end along the plane's normal.</summary>
		public Extrusion NewExtrusion(bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, double end)
		{
			if (profile.Size == 0 || end == 0)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The profile is empty or the extrusion has no depth.");
			return document.AddElement(new Extrusion(profile, sketchPlane, end));
		}
	}

	public partial class Application
	{
		public CurveArray NewCurveArray() => new CurveArray();

		public CurveArrArray NewCurveArrArray() => new CurveArrArray();

		public XYZ NewXYZ(double x, double y, double z) => new XYZ(x, y, z);

		public Options NewGeometryOptions() => new Options();
	}
}

namespace Autodesk.Revit.ApplicationServices
{
	public enum LanguageType { Unknown = -1, English_USA, German, Spanish, French, Italian }

	public partial class Application
	{
		public LanguageType Language { get; set; } = LanguageType.English_USA;

		/// <summary>Where Revit installs its family templates; the stand-in installs none there.</summary>
		public string FamilyTemplatePath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Family Templates");
	}
}
