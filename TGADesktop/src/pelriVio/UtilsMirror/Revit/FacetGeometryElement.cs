/*
 * Turns a Revit element's geometry into coloured triangle buffers for a mesh provider. The
 * constructor reads the element's geometry once at the chosen detail level, keeps it with its
 * transform, and walks it recursively: solids and faces become triangulated meshes, meshes are
 * kept, instances add their own transform, and edges, curves and profiles become tessellated point
 * lists. Every mesh and point is moved by the accumulated transform before it is stored. Setting
 * LevelOfDetail clears both lists and walks the stored geometry again. StreamTriangles packs all
 * stored faces into one vertex buffer and one index buffer, shifting each face's indices by the
 * vertices written before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;
using Autodesk.Revit.UI;


namespace pelriVio.UtilsMirror.Revit
{

    public class FacetGeometryElement : Views.IMeshProvider
    {
        /// <summary>
        /// Each entry is already in the transformed coordinates, so streaming uses its vertices as
        /// they are.
        /// </summary>
        private readonly List<TriangulatedFace> faces_;


        /// <summary>
        /// Each inner list is one curve tessellated into points, already moved by the transform.
        /// </summary>
        private List<List<XYZ>> curves_;

        /// <summary>
        /// Null means Face.Triangulate() uses its own default; otherwise the value, from 0 to 1, is
        /// passed to Triangulate.
        /// </summary>
        private double? levelOfDetail_;

        /// <summary>
        /// The geometry and its transform are kept so that the LevelOfDetail setter can rebuild
        /// faces and curves without reading the element again.
        /// </summary>
        private GeometryElement geometry_;
        private Transform geometryTransform_;

        public FacetGeometryElement(Element element, Transform transform = null,
           ViewDetailLevel viewLevelOfDetail = ViewDetailLevel.Medium,
           bool includeNonVisibleObjects = false)
        {
            this.faces_ = new List<TriangulatedFace>();
            this.curves_ = new List<List<XYZ>>();

            this.Element = element;

            // A null view means the model bounding box is used. Its corners are moved by the
            // transform, as the faces are, so that the box encloses the geometry where it is drawn.
            BoundingBoxXYZ box = element.get_BoundingBox(null);
            // If either the box or the transform is null, the box is kept as it is; otherwise all
            // 8 corners are transformed, each wrapped as a zero-size box, and the results are
            // merged.
            this.BoundingBox = box == null || transform == null ? box : (from x in new[] { box.Min.X, box.Max.X }
                                                                        from y in new[] { box.Min.Y, box.Max.Y }
                                                                        from z in new[] { box.Min.Z, box.Max.Z }
                                                                        let corner = transform.OfPoint(new XYZ(x, y, z))
                                                                        select new BoundingBoxXYZ { Min = corner, Max = corner }).GetBoundingBox();

            // With no transform, Identity leaves every point where the model puts it.
            Transform geometryTransform = transform != null ? transform : Transform.Identity;

            Options options = new Options();
            options.DetailLevel = viewLevelOfDetail;
            // Only the shapes are read; geometry references are not requested.
            options.ComputeReferences = false;
            options.IncludeNonVisibleObjects = includeNonVisibleObjects;
            GeometryElement geom = element.get_Geometry(options);
            this.geometry_ = geom;
            this.geometryTransform_ = geometryTransform;


            // Faces are triangulated here, while levelOfDetail_ is still null. Setting
            // LevelOfDetail afterwards collects them anew with that level of detail.
            AddGeometryElement(geom, geometryTransform);
        }

        public double? LevelOfDetail
        {
            get
            {
                return this.levelOfDetail_;
            }
            set
            {
                // Null passes the check and returns to default triangulation; 0 and 1 are accepted
                // and anything outside that range throws before any state changes.
                if (value.HasValue && (value < 0 || value.Value > 1))
                {
                    throw new ArgumentException("level of detail needs to be between 0 and 1.", "LevelOfDetail");
                }

                this.levelOfDetail_ = value;
                // Both lists are cleared first, or the rebuilt geometry would be appended after
                // the old copies.
                this.faces_.Clear();
                this.curves_.Clear();
                AddGeometryElement(this.geometry_, this.geometryTransform_);
            }
        }

        public IReadOnlyList<TriangulatedFace> Faces { get { return this.faces_; } }

        public IReadOnlyList<List<XYZ>> Curves { get { return this.curves_; } }

        public Element Element { get; private set; }

        private void AddGeometryElement(GeometryElement geometryElement, Transform transform)
        {
            if (geometryElement == null) return;

            AddGeometryObjects(geometryElement, transform);
        }

        private void AddGeometryObjects(IEnumerable<GeometryObject> objects, Transform transform)
        {
            foreach (GeometryObject obj in objects)
            {
                // Types not listed here are skipped; GeometryElement and GeometryInstance recurse,
                // and an Edge is turned into its curve first.
                if (obj is Solid) AddSolid(obj as Solid, transform);
                else if (obj is Face) AddFace(obj as Face, transform);
                else if (obj is Mesh) AddMesh(obj as Mesh, transform);
                else if (obj is GeometryElement) AddGeometryElement(obj as GeometryElement, transform);
                else if (obj is GeometryInstance) AddInstance(obj as GeometryInstance, transform);
                else if (obj is Edge) AddCurve((obj as Edge).AsCurve(), transform);
                else if (obj is Curve) AddCurve(obj as Curve, transform);
                else if (obj is Profile) AddProfile(obj as Profile, transform);
            }
        }

        private void AddSolid(Solid solid, Transform transform)
        {
            if (solid == null) return;

            foreach (Face face in solid.Faces)
            {
                AddFace(face, transform);
            }
        }

        private void AddFace(Face face, Transform transform)
        {
            if (face == null) return;

            Mesh mesh = null;

            // Faces collected in the constructor always take this branch, because levelOfDetail_
            // is still null then.
            if (!this.LevelOfDetail.HasValue)
            {
                mesh = face?.Triangulate();
            }
            else
            {
                mesh = face?.Triangulate(this.LevelOfDetail.Value);
            }

            if (mesh != null)
            {
                RGBA color = null;

                // The face's material decides the colour.
                if (face.MaterialElementId != ElementId.InvalidElementId)
                {
                    // If the face has no valid material id, or the id is not a Material, the
                    // colour stays null.
                    Material material = Element.Document.GetElement(face.MaterialElementId) as Material;
                    if (material != null)
                    {
                        // Revit material transparency runs from 0 to 100, so it is scaled to a
                        // byte: 100 gives 255, and 50 gives 127.5, which the cast truncates to
                        // 127.
                        color = new RGBA(material.Color.Red, material.Color.Green, material.Color.Blue, (byte)(material.Transparency * 2.55));
                    }
                }

                // The mesh is transformed once here, so later passes read final coordinates.
                this.faces_.Add(new TriangulatedFace(mesh.get_Transformed(transform), Element.UniqueId, color));
            }
        }

        private void AddMesh(Mesh mesh, Transform transform)
        {
            if (mesh == null) return;

            this.faces_.Add(new TriangulatedFace(mesh.get_Transformed(transform), Element.UniqueId));
        }

        private void AddInstance(GeometryInstance geometryInstance, Transform transform)
        {
            if (geometryInstance?.SymbolGeometry == null) return;

            // The instance's own transform is applied first and the outer one after it, so nested
            // instances keep composing down the tree.
            Transform newTransform = transform.Multiply(geometryInstance.Transform);
            AddGeometryObjects(geometryInstance.SymbolGeometry, newTransform);
        }

        private void AddProfile(Profile profile, Transform transform)
        {
            if (profile?.Curves == null) return;

            foreach (Curve curve in profile.Curves)
            {
                AddCurve(curve, transform);
            }
        }

        private void AddCurve(Curve curve, Transform transform)
        {
            // An unbound curve has no end points to tessellate between, so it is skipped.
            if (curve == null || !curve.IsBound) return;

            IList<XYZ> points = curve.Tessellate();
            List<XYZ> transformedTessellatedPoints = new List<XYZ>();

            foreach (XYZ projPoint in points)
            {
                transformedTessellatedPoints.Add(transform.OfPoint(projPoint));
            }

            this.curves_.Add(transformedTessellatedPoints);
        }





        public BoundingBoxXYZ BoundingBox { get; private set; }

        public View View { get; set; }

        /// <summary>
        /// Always true, so the provider is drawn in the transparent pass whatever the face colours
        /// are.
        /// </summary>
        public bool RequiresTransparentPass { get { return true; } }

        public bool RequiresCameraChangePass { get { return false; } }

        /// <summary>
        /// Reports no lines: both counts are zero and both buffers are null.
        /// </summary>
        void Views.IMeshProvider.StreamLines(out int vertexCount, out VertexBuffer vertexBuffer, out int lineCount, out IndexBuffer indexBuffer)
        {
            vertexCount = 0;
            lineCount = 0;
            vertexBuffer = null;
            indexBuffer = null;
        }

        /// <summary>
        /// Three passes over Faces: count vertices and triangles, write every vertex, then write
        /// triangles with indices shifted into the shared buffer.
        /// </summary>
        void Views.IMeshProvider.StreamTriangles(out int vertexCount, out VertexBuffer vertexBuffer, out int triangleCount, out IndexBuffer indexBuffer)
        {
            vertexCount = 0;
            triangleCount = 0;

            foreach (TriangulatedFace triangulatedFace in this.Faces)
            {
                vertexCount = vertexCount + triangulatedFace.Mesh.Vertices.Count;
                triangleCount = triangleCount + triangulatedFace.Mesh.NumTriangles;
            }

            // With no triangles, no buffers are created and the caller gets zero counts and null
            // buffers.
            if (triangleCount == 0)
            {
                vertexBuffer = null;
                indexBuffer = null;
                return;
            }

            // The vertex buffer is sized in floats: floats per coloured vertex times the total
            // vertex count.
            int vertexBufferSize = VertexPositionColored.GetSizeInFloats() * vertexCount;
            // Holds running sums of vertex counts; for faces of 4 and 6 vertices it ends as 0, 4,
            // 10, and entry i is where face i's vertices begin.
            List<long> startVertexIndex = new List<long>(this.Faces.Count);
            startVertexIndex.Add(0);
            vertexBuffer = new VertexBuffer(vertexBufferSize);
            // The buffer must be mapped before the stream can write to it and unmapped afterwards.
            vertexBuffer.Map(vertexBufferSize);
            VertexStreamPositionColored stream = vertexBuffer.GetVertexStreamPositionColored();

            // create vertices for all faces
            foreach (TriangulatedFace triangulatedFace in this.Faces)
            {
                Mesh mesh = triangulatedFace.Mesh;


                RGBA currentColor = triangulatedFace.Color;




                foreach (XYZ vertex in mesh.Vertices)
                {
                    // Every vertex of a face gets that face's colour.
                    stream.AddVertex(new VertexPositionColored(vertex, currentColor.ToColorWithTransparency()));
                }

                startVertexIndex.Add(startVertexIndex.Last() + mesh.Vertices.Count);
            }

            vertexBuffer.Unmap();

            // The index buffer is sized in short ints, per triangle times triangle count.
            int indexBufferSize = triangleCount * IndexTriangle.GetSizeInShortInts();

            indexBuffer = new IndexBuffer(indexBufferSize);
            indexBuffer.Map(indexBufferSize);

            int faceIndex = 0;

            IndexStreamTriangle indexStream = indexBuffer.GetIndexStreamTriangle();

            foreach (TriangulatedFace triangulatedFace in this.Faces)
            {
                Mesh mesh = triangulatedFace.Mesh;

                // Faces are walked in the same order as in the vertex pass, so faceIndex picks the
                // matching offset.
                long faceStartVertexIndex = startVertexIndex[faceIndex];

                for (int j = 0; j < mesh.NumTriangles; j++)
                {
                    MeshTriangle triangle = mesh.get_Triangle(j);

                    // Mesh indices are local to their face; with the offsets above, triangle 0, 1,
                    // 2 of the second face becomes 4, 5, 6.
                    indexStream.AddTriangle(new IndexTriangle(
                        (int)(faceStartVertexIndex + triangle.get_Index(0)),
                        (int)(faceStartVertexIndex + triangle.get_Index(1)),
                        (int)(faceStartVertexIndex + triangle.get_Index(2))
                    ));
                }

                faceIndex++;
            }
            indexBuffer.Unmap();
        }
    }
}
