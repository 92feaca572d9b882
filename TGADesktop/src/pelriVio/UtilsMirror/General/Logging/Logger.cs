using System;
using System.Collections.Generic;
using System.IO;

namespace pelriVio.UtilsMirror.General.Logging
{
    /// <summary>
    /// Class for helping on creating log files using our standards.
    /// 
    /// Usage: Logger.getByEnum(Logger.ELogFile.eCsRevitConn).log("my log string");
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Each enum element represents a different log file.
        /// </summary>
        public enum ELogFile
        {
            eCsRevitConn
            , eCsModelCreator
            , eCsModelCreatorWeb
        };

        #region Class instance management

        /// <summary>
        /// Provides a way to use each log file as a singleton object.
        /// 
        /// Usage: Logger.getByEnum(Logger.ELogFile.eCsRevitConn).log("my log string");
        /// </summary>
        /// <param name="eLogFile"></param>
        /// <returns></returns>
        public static Logger getByEnum(ELogFile eLogFile)
        {
            // Registers the known log files on first use; every lookup goes through here.
            init();

            string sPath = getPathByEnum(eLogFile);

            Logger logger = null;
            // Instances are keyed by path, not by enum value, so values sharing a path share one
            // Logger.
            instances.TryGetValue(sPath, out logger);

            if (logger == null)
            {
                LogFile logFile = null;
                logFiles.TryGetValue(eLogFile, out logFile);

                logger = new Logger(logFile); // has own a private constructor
                instances.Add(sPath, logger);

                try
                {
                    // The file is deleted only when its Logger is first created, i.e. once per
                    // process; a failed delete is ignored.
                    if (logFile.bClearOnFirstUse && File.Exists(logFile.sPath))
                    {
                        File.Delete(logFile.sPath);
                    }
                } catch (Exception) { }
            }

            return logger;
        }

        static Dictionary<string, Logger> instances = new Dictionary<string, Logger>();

        static Dictionary<ELogFile, LogFile> logFiles = new Dictionary<ELogFile, LogFile>();
        static bool bInitialized = false;

        /// <summary>
        /// This method should be called as soon as possible.
        /// </summary>
        private static void init()
        {
            if (bInitialized == true)
            {
                return;
            }

            // All logs live in a subfolder of the user's temp directory; GetTempPath ends with a
            // separator, so plain concatenation works.
            string outputDir = System.IO.Path.GetTempPath();
            logFiles.Add(ELogFile.eCsRevitConn, new LogFile(outputDir + @"pelriVio\log_revitConn.txt", true));
            logFiles.Add(ELogFile.eCsModelCreator, new LogFile(outputDir + @"pelriVio\log_modelCreator.txt", true));
            logFiles.Add(ELogFile.eCsModelCreatorWeb, new LogFile(outputDir + @"pelriVio\log_modelCreatorWeb.txt", true));

            bInitialized = true;
        }

        private static string getPathByEnum(ELogFile eLogFile)
        {
            LogFile logFile = null;
            logFiles.TryGetValue(eLogFile, out logFile);

            if (logFile == null || String.IsNullOrEmpty(logFile.sPath))
            {
                // Fallback path for enum values not registered in init.
                return System.IO.Path.GetTempPath() + @"pelriVio\log_std.txt";
            }

            return logFile.sPath;
        }

        private static bool getClearOnFirstUse(ELogFile eLogFile)
        {
            LogFile logFile = null;
            logFiles.TryGetValue(eLogFile, out logFile);

            if (logFile == null)
            {
                return false;
            }

            return logFile.bClearOnFirstUse;
        }

        /// <summary>
        /// This constructor should never be called directly. Use getByEnum instead! Ensures the singleton.
        /// </summary>
        /// <param name="logFile"></param>
        private Logger(LogFile logFile)
        {
            this.logFile = logFile;
        }

        #endregion

        #region Instance specific

        private LogFile logFile;

        /// <summary>
        /// Writes a line to a log file.
        /// </summary>
        /// <param name="sText"></param>
        public void log(string sText)
        {
            try
            {
                // AppendText creates a missing file but not a missing folder.
                using (StreamWriter sw = File.AppendText(logFile.sPath))
                {
                    sw.WriteLine(sText);
                }
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                try
                {
                    // Creates the folder and retries through log; any failure here is swallowed so
                    // logging never throws.
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(logFile.sPath));
                    log(sText);
                }
                catch (Exception){
                    return;
                }
            }
            catch (Exception) { }
        }

        #endregion
    }
}
