/*
 * Holds one triangulated mesh with the unique id of the element it came from and an optional
 * colour; only the colour can change after construction.
 */
using Autodesk.Revit.DB;


namespace pelriVio.UtilsMirror.Revit
{
    public class TriangulatedFace
    {

        public TriangulatedFace(Mesh mesh, string uniqueHostId, RGBA color = null)
        {
            Mesh = mesh;
            UniqueHostId = uniqueHostId;
            Color = color;
        }

        public Mesh Mesh { get; private set; }

        public string UniqueHostId { get; private set; }

        public RGBA Color { get; set; }
    }
}
