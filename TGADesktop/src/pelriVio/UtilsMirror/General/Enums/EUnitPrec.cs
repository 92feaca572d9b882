/*
 * Precision levels 0–8, where n reads as n decimal places or a fraction of 1/2^n (3 means three
 * places or 1/8). The value -1 marks an invalid level.
 */
namespace pelriVio.UtilsMirror.General.Enums
{
    public enum EUnitPrec
    {
        eUnitPrecInvalid		= -1,
        eUnitPrecZero			= 0,
        eUnitPrecOneOr1by2		= 1,
        eUnitPrecTwoOr1by4		= 2,
        eUnitPrecThreeOr1by8	= 3,
        eUnitPrecFourOr1by16	= 4,
        eUnitPrecFiveOr1by32	= 5,
        eUnitPrecSixOr1by64		= 6,
        eUnitPrecSevenOr1by128	= 7,
        eUnitPrecEightOr1by256	= 8,
    }
}
