// Stand-in for Revit (the host): the geometry of elements (get_Geometry, get_BoundingBox) as solids
// of planar faces that triangulate into meshes, and the colours of materials. Of the stand-in's
// elements only walls have geometry: a box along the wall's line.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }

	public partial class Options
	{
		public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;

		public bool ComputeReferences { get; set; }

		public bool IncludeNonVisibleObjects { get; set; }
	}

	public partial class Element
	{
		/// <summary>The element's geometry; null for an element that has none.</summary>
		public GeometryElement get_Geometry(Options options)
		{
			IList<GeometryObject> objects = Geometry();
			return objects == null ? null : new GeometryElement(objects);
		}

		/// <summary>The box around the element's geometry (the stand-in's views do not cut it); null without geometry.</summary>
		public BoundingBoxXYZ get_BoundingBox(View view) => get_Geometry(new Options())?.GetBoundingBox();

		internal virtual IList<GeometryObject> Geometry() => null;
	}

	public partial class Wall
	{
		/// <summary>The stand-in's one wall type: 200 mm thick, 3 m high (in feet).</summary>
		private const double WIDTH = 0.2 / 0.3048, HEIGHT = 3 / 0.3048;

		internal override IList<GeometryObject> Geometry()
		{
			Curve line = ((LocationCurve)Location).Curve;
			XYZ p0 = line.GetEndPoint(0), p1 = line.GetEndPoint(1);
			XYZ side = XYZ.BasisZ.CrossProduct(p1 - p0).Normalize() * (WIDTH / 2);
			XYZ[] bottom = { p0 - side, p1 - side, p1 + side, p0 + side };
			XYZ[] top = bottom.Select(p => p + XYZ.BasisZ * HEIGHT).ToArray();
			var faces = new List<Face> { new Face(bottom.Reverse().ToArray()), new Face(top) };
			for (int i = 0; i < 4; i++)
				faces.Add(new Face(bottom[i], bottom[(i + 1) % 4], top[(i + 1) % 4], top[i]));
			return new List<GeometryObject> { new Solid(faces) };
		}
	}

	public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
	{
		private readonly List<GeometryObject> objects;

		internal GeometryElement(IEnumerable<GeometryObject> objects) { this.objects = objects.ToList(); }

		public BoundingBoxXYZ GetBoundingBox()
		{
			List<XYZ> points = objects.OfType<Solid>().SelectMany(s => s.Faces).SelectMany(f => f.corners).ToList();
			return new BoundingBoxXYZ
			{
				Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
				Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z))
			};
		}

		public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class GeometryInstance : GeometryObject
	{
		internal GeometryInstance(GeometryElement symbolGeometry, Transform transform)
		{
			SymbolGeometry = symbolGeometry;
			Transform = transform;
		}

		public GeometryElement SymbolGeometry { get; }

		public Transform Transform { get; }
	}

	public class Solid : GeometryObject
	{
		internal Solid(IEnumerable<Face> faces) { Faces = faces.ToList(); }

		public IList<Face> Faces { get; }
	}

	/// <summary>A planar face: a convex polygon.</summary>
	public class Face : GeometryObject
	{
		internal readonly XYZ[] corners;

		internal Face(params XYZ[] corners) { this.corners = corners; }

		/// <summary>The stand-in's faces have no material.</summary>
		public ElementId MaterialElementId => ElementId.InvalidElementId;

		/// <summary>The polygon as a fan of triangles from its first corner.</summary>
		public Mesh Triangulate() => new Mesh(corners, Enumerable.Range(1, corners.Length - 2).Select(i => new MeshTriangle(0, (uint)i, (uint)i + 1)), MaterialElementId);

		/// <summary>A planar face triangulates alike at every level of detail.</summary>
		public Mesh Triangulate(double levelOfDetail) => Triangulate();
	}

	public class Edge : GeometryObject
	{
		private readonly Curve curve;

		internal Edge(Curve curve) { this.curve = curve; }

		public Curve AsCurve() => curve;
	}

	public class Profile : GeometryObject
	{
		internal Profile(IEnumerable<Curve> curves) { Curves = curves.ToList(); }

		public IList<Curve> Curves { get; }
	}

	public partial class Curve
	{
		/// <summary>The stand-in's curves are all bound.</summary>
		public bool IsBound => true;

		public IList<XYZ> Tessellate() => new List<XYZ> { start, end };
	}

	public class Mesh : GeometryObject
	{
		private readonly List<MeshTriangle> triangles;

		internal Mesh(IEnumerable<XYZ> vertices, IEnumerable<MeshTriangle> triangles, ElementId materialElementId)
		{
			Vertices = vertices.ToList();
			this.triangles = triangles.ToList();
			MaterialElementId = materialElementId;
		}

		public IList<XYZ> Vertices { get; }

		public int NumTriangles => triangles.Count;

		public ElementId MaterialElementId { get; }

		public MeshTriangle get_Triangle(int idx) => triangles[idx];

		public Mesh get_Transformed(Transform transform) => new Mesh(Vertices.Select(transform.OfPoint), triangles, MaterialElementId);
	}

	public class MeshTriangle
	{
		private readonly uint[] indices;

		internal MeshTriangle(params uint[] indices) { this.indices = indices; }

		public uint get_Index(int idx) => indices[idx];
	}

	public class BoundingBoxXYZ
	{
		public XYZ Min { get; set; }

		public XYZ Max { get; set; }
	}

	public class Outline
	{
		public Outline(XYZ minimumPoint, XYZ maximumPoint)
		{
			MinimumPoint = minimumPoint;
			MaximumPoint = maximumPoint;
		}

		public XYZ MinimumPoint { get; }

		public XYZ MaximumPoint { get; }
	}

	public class Color
	{
		public Color(byte red, byte green, byte blue)
		{
			Red = red;
			Green = green;
			Blue = blue;
		}

		public byte Red { get; }

		public byte Green { get; }

		public byte Blue { get; }
	}

	public class ColorWithTransparency
	{
		internal readonly uint red, green, blue, transparency;

		public ColorWithTransparency(uint red, uint green, uint blue, uint transparency)
		{
			this.red = red;
			this.green = green;
			this.blue = blue;
			this.transparency = transparency;
		}
	}

	public partial class Material
	{
		public Color Color { get; } = new Color(128, 128, 128);

		/// <summary>0 (opaque) to 100 (clear).</summary>
		public int Transparency { get; }
	}
}
