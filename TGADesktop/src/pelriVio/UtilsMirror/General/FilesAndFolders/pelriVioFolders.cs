/*
 * Builds paths from the folder of the assembly that calls getCurrentFolderBin. Each returned path
 * ends in a backslash and is checked to exist, and a DirectoryNotFoundException is thrown if it
 * doesn't.
 */
namespace pelriVio.UtilsMirror.General.FilesAndFolders
{
    using System.Reflection; // needed for determining current directory
    using System.IO;

    /// <summary>
    /// This class is only used for building filesystem paths.
    /// </summary>
    public class pelriVioFolders
    {
        public static string getCurrentFolderBin()
        {
            Module currentModule = Assembly.GetCallingAssembly().GetModules()[0];

            if (currentModule == null)
            {
                throw new DirectoryNotFoundException("Error retrieving current module, so it's path is undefined.");
            }

            string moduleFolder = currentModule.FullyQualifiedName;
            // Cuts everything after the last backslash, keeping the backslash itself, so
            // "C:\app\x.dll" becomes "C:\app\".
            moduleFolder = moduleFolder.Remove(moduleFolder.LastIndexOf("\\") + 1);

            if (!Directory.Exists(moduleFolder))
            {
                throw new DirectoryNotFoundException("Error retrieving current module's path. Directory does not exist: " + moduleFolder);
            }

            return moduleFolder;
        }

        public static string getCurrentFolderSupport()
        {
            // Because getCurrentFolderBin is called from here, the calling assembly it sees is
            // this one.
            string moduleFolder = getCurrentFolderBin() + "Support\\";
            
            if (!Directory.Exists(moduleFolder))
            {
                throw new DirectoryNotFoundException("Error retrieving current module's support directory path. Directory does not exist: " + moduleFolder);
            }

            return moduleFolder;
        }
    }
}
