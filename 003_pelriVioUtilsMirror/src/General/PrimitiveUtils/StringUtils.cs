namespace pelriVio.UtilsMirror.General.PrimitiveUtils
{
    public class StringUtils
    {
        public static bool equalsNoCase(string thisString, string otherString)
        {
            // Throws if thisString is null; a null otherString gives false.
            return thisString.Equals(otherString, System.StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
