/*
 * Case-insensitive, invariant-culture string equality as an extension method; a null receiver
 * throws.
 */
namespace pelriVio.UtilsMirror.General.PrimitiveUtils
{
    public static class StringUtils
    {
        public static bool equalsNoCase(this string thisString, string otherString)
        {
            return thisString.Equals(otherString, System.StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
