/*
 * DXF extended-data group codes: 1000–1005 for string, application, control, layer, binary and
 * handle items, 1040–1042 for reals, and 1070–1071 for 16- and 32-bit integers.
 */
namespace pelriVio.UtilsMirror.Revit.DataStorage
{
    public enum EDxfCode
    {
        kDxfXdAsciiString = 1000,
        kDxfRegAppName = 1001,
        kDxfXdControlString = 1002,
        kDxfXdLayerName = 1003,
        kDxfXdBinaryChunk = 1004,
        kDxfXdHandle = 1005,
        kDxfXdReal = 1040,
        kDxfXdDist = 1041,
        kDxfXdScale = 1042,
        kDxfXdInteger16 = 1070,
        kDxfXdInteger32 = 1071,
    }
}
