/*
 * Returns a vector perpendicular to a given one, without normalizing it, or the zero vector for a
 * zero input.
 */
using pelriVio.UtilsMirror.General.PrimitiveUtils;
using Autodesk.Revit.DB; 
 
namespace pelriVio.UtilsMirror.Revit.LinMath {
    public class Geometry {

 
        /// <summary>
        /// append an arbitrary direction that is perpendicular to the input vector
        /// </summary>
        /// <param name="vector1"></param>
        /// <returns></returns>
        public static XYZ getArbitraryPerpendicularVector(XYZ vector1) {
            if (vector1.IsAlmostEqualTo(XYZ.Zero)) {
                return XYZ.Zero;
            } else if (vector1.Z.isAlmostEqual(0, 0.00000001)) {
                return new XYZ(0, 0, 1);
            } else {
                XYZ vector2;
                if (!vector1.Y.isAlmostEqual(0, 0.00000001) || !vector1.Z.isAlmostEqual(0, 0.00000001)) {
                    vector2 = new XYZ(1, 0, 0);
                } else {
                    vector2 = new XYZ(0, 1, 0);
                }
                // Here Z is non-zero, so the X axis is chosen, and (x, y, z) × (1, 0, 0) = (0, z,
                // −y). For example, (1, 2, 3) gives (0, 3, −2).
                return vector1.CrossProduct(vector2);
            }
        }
    }
}
