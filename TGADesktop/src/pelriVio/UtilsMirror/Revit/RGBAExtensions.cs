/*
 * Extension methods convert an RGBA value to a Revit Color, which drops alpha, or to a
 * ColorWithTransparency keeping all four channels.
 */
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit
{

    public static class RGBAExtensions
    {
        public static Autodesk.Revit.DB.Color ToColor(this RGBA c)
        {
            return new Autodesk.Revit.DB.Color(c.Red, c.Green, c.Blue);
        }
        public static ColorWithTransparency ToColorWithTransparency(this RGBA c)
        {
            // Alpha is carried only by this conversion.
            return new ColorWithTransparency(c.Red, c.Green, c.Blue, c.Alpha);
        }
    }
}
