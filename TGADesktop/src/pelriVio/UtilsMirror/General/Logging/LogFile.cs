/*
 * Holds a log file's path and whether Logger deletes the file when it is first requested.
 */
namespace pelriVio.UtilsMirror.General.Logging
{
    public class LogFile
    {
        public string sPath;
        public bool bClearOnFirstUse;

        internal LogFile(string in_sPath, bool in_bClearOnFirstUse)
        {
            sPath = in_sPath;
            bClearOnFirstUse = in_bClearOnFirstUse;
        }
    }
}
