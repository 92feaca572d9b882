/*
 * Extension that treats two doubles as equal when they differ by strictly less than epsilon.
 */
namespace pelriVio.UtilsMirror.General.PrimitiveUtils
{
    public static class DoubleUtils
    {
        public static bool isAlmostEqual(this double thisDouble, double value, double epsilon = 0.00000001)
        {
            return System.Math.Abs(thisDouble - value) < epsilon;
        }
    }
}
