/*
 * Selects decimal, fractional, or feet-and-inch output in decimal or fractional form.
 */
namespace pelriVio.UtilsMirror.General.Enums
{
    public enum EUnitFormat
    {
        eUnitFormatDecimal = 0,
        eUnitFormatFraction = 1,
        eUnitFormatFeetInchDecimal = 2,
        eUnitFormatFeetInchFraction = 3,
    }
}
