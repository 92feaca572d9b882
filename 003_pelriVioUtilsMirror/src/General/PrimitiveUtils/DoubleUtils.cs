namespace pelriVio.UtilsMirror.General.PrimitiveUtils
{
    public class DoubleUtils
    {
        public static bool isAlmostEqual(double thisDouble, double value, double epsilon)
        {
            // Strict comparison: a difference exactly equal to epsilon counts as unequal.
            return System.Math.Abs(thisDouble - value) < epsilon;
        }
    }
}
