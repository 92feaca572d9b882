/*
 * Describes a mesh source for a view: its bounds, which extra passes it needs, and the view it
 * belongs to.
 */
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit
{
    public interface IMeshProvider
    {
        BoundingBoxXYZ BoundingBox { get; }
        bool RequiresTransparentPass { get; }
        bool RequiresCameraChangePass { get; }
        View View { get; set; }
    }
}
