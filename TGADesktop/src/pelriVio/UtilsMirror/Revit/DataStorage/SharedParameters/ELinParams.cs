/*
 * Enumerates product fields (article number, descriptions, manufacturer, URLs, EAN/GTIN, STLB) and
 * room and apartment fields as named constants.
 */
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    /// <summary>
    /// Members are numbered 0 to 12 in declaration order, so reordering or inserting members
    /// changes existing numeric values.
    /// </summary>
    public enum ELinParams
    {
        LIN_ARTICLE_NUMBER,
        LIN_DIMENSIONS_DESCRIPTION,
        LIN_SHORT_DESCRIPTION,
        LIN_LONG_DESCRIPTION,
        LIN_MANUFACTURER,
        LIN_ROOM_NAME,
        LIN_ROOM_NUMBER,
        LIN_APARTMENT_NAME,
        LIN_APARTMENT_NUMBER,
        LIN_MANUFACTURER_URL,
        LIN_EAN_GTIN,
        LIN_STLB,
        LIN_PRODUCT_URL
    }
}
