/*
 * Abstract text form of a mapping table; MappingFile.getSerializer picks the subclass by file
 * version.
 */
namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper.Versions
{
    abstract class MappingFileSerializer
    {
        public abstract string toString(MappingFile mapping);

        public abstract void fromString(MappingFile mapping, string sString);
    }
}
