/*
 * Flattens a Revit element's geometry into triangle meshes and tessellated curve point lists, with
 * every result already moved into one coordinate space. The constructor reads the element's
 * geometry once, caches it with the starting transform, and walks it through AddGeometryObjects.
 * That walk hands solids, faces and meshes to the face list, and edges, curves and profiles to the
 * curve list. It recurses into nested geometry elements and instances, multiplying their
 * transforms as it goes. Setting LevelOfDetail clears both lists and walks the cached geometry
 * again, so triangle density can change without asking the element for its geometry a second time.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit
{
    /// <summary>
    /// Stores all the <see cref="TriangulatedFace"/>s.
    /// </summary>
    public class FacetGeometryElement : IMeshProvider
    {
        /// <summary>
        /// Exposed directly through Faces, so a caller holding that reference sees the list emptied
        /// and refilled whenever LevelOfDetail is set.
        /// </summary>
        private readonly List<TriangulatedFace> faces_;
        /// <summary>
        /// One entry per bound curve, edge or profile curve met in the walk, each holding that
        /// curve's points after the transform.
        /// </summary>
        private List<List<XYZ>> curves_;

        /// <summary>
        /// Still null during the constructor's walk, so the first triangulation always uses the
        /// parameterless Triangulate.
        /// </summary>
        private double? levelOfDetail_;

        /// <summary>
        /// Cached together with transform_ so the LevelOfDetail setter can rebuild from the same
        /// geometry and starting transform.
        /// </summary>
        private GeometryElement geometry_;
        private Transform transform_;

        public FacetGeometryElement(Element element, Transform transform = null,
            ViewDetailLevel viewLevelOfDetail = ViewDetailLevel.Medium, bool includeNonVisibleObjects = false)
        {
            faces_ = new List<TriangulatedFace>();
            curves_ = new List<List<XYZ>>();
            Element = element;
            // Passing a null view gives the element's model bounding box; the transform argument
            // is not applied to it.
            BoundingBox = element.get_BoundingBox(null);
            var tf = transform ?? Transform.Identity;
            // References are not computed because only shape and material are read; the
            // non-visible flag is passed straight through to the geometry query.
            var options = new Options { DetailLevel = viewLevelOfDetail, ComputeReferences = false, IncludeNonVisibleObjects = includeNonVisibleObjects };
            geometry_ = element.get_Geometry(options);
            transform_ = tf;
            // When get_Geometry yields null, the walk returns at once and both lists stay empty.
            AddGeometryElement(geometry_, tf);
        }

        /// <summary>
        /// Used to adjust the level of detail used when calling <see cref="Face.Triangulate(double)"/>.  A value of null means <see cref="Face.Triangulate()"/>
        /// will be used. Setting it collects the faces anew.
        /// </summary>
        public double? LevelOfDetail
        {
            get => levelOfDetail_;
            set
            {
                // Null is accepted; any other value must lie in 0 to 1 inclusive, so 1.5 or -0.1
                // throw before any state changes.
                if (value != null && value < 0 || value > 1)
                {
                    throw new System.ArgumentException("level of detail needs to be between 0 and 1.", nameof(LevelOfDetail));
                }
                levelOfDetail_ = value;
                // Every assignment clears and rebuilds both lists, even one that repeats the
                // current value, and the curves are rebuilt too although their tessellation does
                // not use the level.
                faces_.Clear();
                curves_.Clear();
                AddGeometryElement(geometry_, transform_);
            }
        }

        /// <summary>
        /// The triangle faces belonging to this facet geometry.
        /// </summary>
        public IReadOnlyList<TriangulatedFace> Faces => faces_;

        /// <summary>
        /// The curves belonging to this geometry, in which each item in the list contains
        /// the tessellated X, Y, Z locations of a curve.
        /// </summary>
        public IReadOnlyList<List<XYZ>> Curves => curves_;

        /// <summary>
        /// The element used to generate the facet geometry.
        /// </summary>
        public Element Element { get; private set; }

        private void AddGeometryElement(GeometryElement geometryElement, Transform transform)
        {
            if (geometryElement == null)
                return;

            AddGeometryObjects(geometryElement, transform);
        }

        private void AddGeometryObjects(IEnumerable<GeometryObject> objects, Transform transform)
        {
            // Objects of any type not tested below are skipped silently; a GeometryElement or
            // GeometryInstance recurses with the same or a composed transform.
            foreach (var obj in objects)
            {
                if (obj is Solid)
                {
                    AddSolid(obj as Solid, transform);
                }

                else if (obj is Face)
                {
                    AddFace(obj as Face, transform);
                }

                else if (obj is Mesh)
                {
                    AddMesh(obj as Mesh, transform);
                }

                else if (obj is GeometryElement)
                {
                    AddGeometryElement(obj as GeometryElement, transform);
                }

                else if (obj is GeometryInstance)
                {
                    AddInstance(obj as GeometryInstance, transform);
                }

                else if (obj is Edge)
                {
                    AddCurve((obj as Edge).AsCurve(), transform);
                }

                else if (obj is Curve)
                {
                    AddCurve(obj as Curve, transform);
                }

                else if (obj is Profile)
                {
                    AddProfile(obj as Profile, transform);
                }
            }
        }

        private void AddSolid(Solid solid, Transform transform)
        {
            if (solid == null)
                return;

            foreach (Face face in solid.Faces)
            {
                AddFace(face, transform);
            }
        }

        private void AddFace(Face face, Transform transform)
        {
            if (face == null)
                return;

            Mesh mesh = null;
            // With a level set, its value goes to Triangulate as the density, where 0 is coarsest
            // and 1 is finest.
            if (LevelOfDetail == null)
            {
                mesh = face?.Triangulate();
            }
            else
            {
                mesh = face?.Triangulate(LevelOfDetail.Value);
            }

            if (mesh != null)
            {
                RGBA color = null;
                // The face's material decides the colour.
                if (face.MaterialElementId != ElementId.InvalidElementId)
                {
                    if (Element.Document.GetElement(face.MaterialElementId) is Material mat)
                    {
                        // Transparency runs from 0 to 100 and is scaled to a byte, so 40 becomes
                        // 102 and 100 becomes 255; the colour stays null when the face has no
                        // material or the id does not resolve to a Material.
                        color = new RGBA(mat.Color.Red, mat.Color.Green, mat.Color.Blue, (byte)(mat.Transparency * 2.55));
                    }
                }
                // Every face, including those found inside nested instances, is tagged with the
                // top-level element's UniqueId.
                faces_.Add(new TriangulatedFace(mesh.get_Transformed(transform), Element.UniqueId, color));
            }
        }

        private void AddMesh(Mesh mesh, Transform transform)
        {
            if (mesh == null)
                return;

            // Meshes met directly in the geometry carry no colour, unlike triangulated faces.
            faces_.Add(new TriangulatedFace(mesh.get_Transformed(transform), Element.UniqueId));
        }

        private void AddInstance(GeometryInstance geometryInstance, Transform transform)
        {
            if (geometryInstance?.SymbolGeometry == null)
                return;

            // Composition maps symbol-space points by the instance transform first, then by the
            // outer one. For example, with an identity outer transform and an instance shifted by
            // (5,0,0), the symbol point (1,0,0) ends at (6,0,0); deeper nesting keeps multiplying.
            var tf = transform.Multiply(geometryInstance.Transform);
            AddGeometryObjects(geometryInstance.SymbolGeometry, tf);
        }

        private void AddProfile(Profile profile, Transform transform)
        {
            if (profile?.Curves == null)
                return;

            foreach (Curve curve in profile.Curves)
            {
                AddCurve(curve, transform);
            }
        }

        private void AddCurve(Curve curve, Transform transform)
        {
            // Unbound curves have no endpoints to tessellate between, so they add nothing.
            if (curve == null || !curve.IsBound)
                return;

            // The curve is tessellated in its own space, and each point is then moved by the
            // accumulated transform.
            var points = curve.Tessellate();
            var transformedPoints = new List<XYZ>();
            foreach (XYZ point in points)
            {
                transformedPoints.Add(transform.OfPoint(point));
            }

            curves_.Add(transformedPoints);
        }

        #region IMeshProvider Implementation

        /// <summary>
        /// The bounding box of the element the facet geometry was created with.
        /// </summary>
        public BoundingBoxXYZ BoundingBox { get; private set; }

        /// <summary>
        /// The view the mesh is displayed in.
        /// </summary>
        public View View { get; set; }

        public bool RequiresTransparentPass => true;

        public bool RequiresCameraChangePass => false;

        #endregion IMeshProvider Implementation
    }
}
