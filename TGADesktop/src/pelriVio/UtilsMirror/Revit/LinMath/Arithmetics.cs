/*
 * Tolerance tests for doubles: IsEqual(a, b, t) holds when |a − b| ≤ t, so IsEqual(1.0, 1.05, 0.1)
 * is true.
 */
using System;

namespace pelriVio.UtilsMirror.Revit.LinMath
{
    public class Arithmetics
    {

        public static bool IsNull (double a, double tolerance) {
            return Math.Abs(a) <= tolerance;
        }

        public static bool IsEqual(double a, double b, double tolerance) {
            return IsNull(a - b, tolerance);
        }



    }
}
