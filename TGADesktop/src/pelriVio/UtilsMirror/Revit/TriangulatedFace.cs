using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit
{
    /// <summary>
    /// Stores the coordinates and <see cref="UniqueHostId" /> of a triangulated face.
    /// </summary>
    public class TriangulatedFace
    {
        /// <summary>
        /// The mesh the triangulated face belongs to.
        /// </summary>
        public Mesh Mesh { get; private set; }

        /// <summary>
        /// The identifier of the element that's a host of the <see cref="TriangulatedFace"/>.
        /// </summary>
        public string UniqueHostId { get; private set; }

        /// <summary>
        /// Null when the face has no readable material; settable after construction.
        /// </summary>
        public RGBA Color { get; set; }

        /// <summary>
        /// The colour is optional and defaults to null.
        /// </summary>
        public TriangulatedFace(Mesh mesh, string uniqueHostId, RGBA color = null)
        {
            Mesh = mesh;
            UniqueHostId = uniqueHostId;
            Color = color;
        }
    }
}
