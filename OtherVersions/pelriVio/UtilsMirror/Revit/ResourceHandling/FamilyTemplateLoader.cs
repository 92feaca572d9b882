/*
 * Builds the file names of Revit family templates (.rft) and creates new family documents from
 * them, either by searching fixed folders or by letting the user pick a file. The enum overload
 * turns a template kind into a file-name prefix with getFileNamePrefix and passes its own caller's
 * assembly to the string overload. The string overload finds the support folder from that assembly
 * and tries the candidate files in a fixed order. The dialog method opens whatever file the user
 * chose and handles some open failures with a message box.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using MessageBox = System.Windows.MessageBox;

namespace pelriVio.UtilsMirror.Revit.ResourceHandling
{
    public class FamilyTemplateLoader
    {
        public enum FamilyTemplate
        {
            MECHANICAL_EQUIPMENT,
            PIPE_ACCESSORY,
            AIR_TERMINAL,
            DUCT_ACCESSORY,
            DUCT_ACCESSORY_KLAPPE,
            PLUMBING_FIXTURE,
            FLOOR_HEATING,
            MECHANICAL_EQUIPMENT_FACE_BASED
        }

        /// <summary>
        /// Maps each kind to the file name without extension. MECHANICAL_EQUIPMENT has no case of
        /// its own and reaches the default, as would any value not listed.
        /// </summary>
        public static string getFileNamePrefix(FamilyTemplate familyTemplate)
        {
            switch (familyTemplate)
            {
                case FamilyTemplate.PIPE_ACCESSORY:
                    return "Metric Pipe Accessory";
                case FamilyTemplate.AIR_TERMINAL:
                    return "Metric Air Terminal";
                case FamilyTemplate.DUCT_ACCESSORY:
                    return "Metric Duct Accessory";
                case FamilyTemplate.DUCT_ACCESSORY_KLAPPE:
                    return "Metric Duct Accessory Klappe";
                case FamilyTemplate.PLUMBING_FIXTURE:
                    return "Metric Plumbing Fixture";
                case FamilyTemplate.FLOOR_HEATING:
                    return "Metric Floor Heating";
                case FamilyTemplate.MECHANICAL_EQUIPMENT_FACE_BASED:
                    return "Metric Mechanical Equipment face based";
                default:
                    return "Metric Mechanical Equipment";
            }
        }
        public static Document createFamilyDocumentViaTemplateFromSupportFolder(FamilyTemplate templateName, UIApplication uiApp)
        {
            string prefix = getFileNamePrefix(templateName);
            // Assembly.GetCallingAssembly() is read here and passed on, so the folder is found
            // beside the assembly that called this overload. If the string overload looked up its
            // own caller, it would get this library's assembly.
            return createFamilyDocumentViaTemplateFromSupportFolder(prefix, uiApp, Assembly.GetCallingAssembly());
        }
        /// <summary>
        /// Tries three places in order: the support folder with a version suffix (for example
        /// "Metric Air Terminal_2021.rft"), the application's template path, and then the support
        /// folder without a suffix. Returns null if none exists. The support folder is the one
        /// beside callingAssembly, or beside the assembly that called this method when it is null.
        /// </summary>
        public static Document createFamilyDocumentViaTemplateFromSupportFolder(String sTemplateName, UIApplication uiApp, Assembly callingAssembly = null)
        {
            // uint.Parse throws if VersionNumber is not purely numeric.
            uint version = uint.Parse(uiApp.Application.VersionNumber);
            String assemblyFolder = Path.GetDirectoryName((callingAssembly ?? Assembly.GetCallingAssembly()).Location);
            // RevitMain is a sibling of the assembly's folder. For an assembly in
            // "…\Plugins\AddIn", this gives "…\Plugins\RevitMain".
            String mainFolder = Path.Combine(Path.GetDirectoryName(assemblyFolder), "RevitMain");
            String supportFolder;
            // If a RevitMain folder exists, its Support folder is used instead of the one beside
            // the assembly.
            if (Directory.Exists(mainFolder))
            {
                supportFolder = Path.Combine(mainFolder, "Support", "Revit Family Templates");
            }
            else
            {
                supportFolder = Path.Combine(assemblyFolder, "Support", "Revit Family Templates");
            }
            String templatePathName = Path.Combine(supportFolder, sTemplateName + "_" + version + ".rft");
            if (File.Exists(templatePathName))
            {
                return uiApp.Application.NewFamilyDocument(templatePathName);
            }
            // The second try looks in the folder the Revit application is set to use for family
            // templates, with no version suffix.
            templatePathName = Path.Combine(uiApp.Application.FamilyTemplatePath, sTemplateName + ".rft");
            if (File.Exists(templatePathName))
            {
                return uiApp.Application.NewFamilyDocument(templatePathName);
            }
            templatePathName = Path.Combine(supportFolder, sTemplateName + ".rft");
            if (File.Exists(templatePathName))
            {
                return uiApp.Application.NewFamilyDocument(templatePathName);
            }
            // Exceptions from NewFamilyDocument are not caught here and reach the caller.
            return null;
        }
        public static Document createFamilyDocumentViaTemplateFromUserSelection(UIApplication uiApp)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "Bitte passendes Family-Template auswählen",
                InitialDirectory = uiApp.Application.FamilyTemplatePath,
                Filter = "Family Templates (*.rft)|*.rft"
            };
            // The dialog's return value is not checked. Whatever FileName it leaves, possibly
            // empty, goes straight to NewFamilyDocument inside the try.
            dialog.ShowDialog();
            Document doc = null;
            try
            {
                doc = uiApp.Application.NewFamilyDocument(dialog.FileName);
                // These two values are not used afterwards. Any exception they throw is handled by
                // the catches below, in the same way as one from opening.
                var category = doc.OwnerFamily.Category;
                var familyCategory = doc.OwnerFamily.FamilyCategory;
            }
            catch (System.ArgumentException)
            {
                // Only a message is shown. doc keeps what was assigned before the throw, and is
                // null if opening itself failed.
                MessageBox.Show(i18n.__TR("Öffnen der Datei fehlgeschlagen"));
            }
            catch (System.InvalidOperationException)
            {
                MessageBox.Show(i18n.__TR("Öffnen der Datei fehlgeschlagen"));
                // The opened document, if any, is closed without saving, and null is returned.
                doc?.Close(false);
                doc = null;
            }
            catch (Exception)
            {
                // Any other exception is passed on unchanged.
                throw;
            }

            return doc;
        }
    }
}
