using Autodesk.Revit.UI;
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Windows;


namespace pelriVio.UtilsMirror.Revit.ResourceHandling
{
    public class FamilyTemplateLoader
    {
        public enum FamilyTemplate
        {
            MECHANICAL_EQUIPMENT, //Metric Mechanical Equipment
            PIPE_ACCESSORY, //Metric Pipe Accessory
            AIR_TERMINAL, //Metric Air Terminal
            DUCT_ACCESSORY, //Metric Duct Accessory
            DUCT_ACCESSORY_KLAPPE, //Metric Duct Accessory Klappe
            PLUMBING_FIXTURE, //Metric Plumbing Fixture
            FLOOR_HEATING, //Metric Floor Heating
            MECHANICAL_EQUIPMENT_FACE_BASED
        }

        /// <summary>
        /// Same as createFamilyDocumentViaTemplateFromSupportFolder(string,Autodesk.Revit.UI.UIApplication) but using an enum
        /// </summary>
        /// <param name="templateName"></param>
        /// <param name="uiApp"></param>
        /// <returns></returns>
        public static Autodesk.Revit.DB.Document createFamilyDocumentViaTemplateFromSupportFolder(FamilyTemplate templateName, UIApplication uiApp)
        {
            return createFamilyDocumentViaTemplateFromSupportFolder(getFileNamePrefix(templateName), uiApp, Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// returns a matching file name prefix for the given template name
        /// </summary>
        /// <param name="familyTemplate"></param>
        /// <returns></returns>
        public static string getFileNamePrefix(FamilyTemplate familyTemplate)
        {
            switch (familyTemplate)
            {
                case FamilyTemplate.PIPE_ACCESSORY: return "Metric Pipe Accessory";
                case FamilyTemplate.AIR_TERMINAL: return "Metric Air Terminal";
                case FamilyTemplate.DUCT_ACCESSORY: return "Metric Duct Accessory";
                case FamilyTemplate.DUCT_ACCESSORY_KLAPPE: return "Metric Duct Accessory Klappe";
                case FamilyTemplate.PLUMBING_FIXTURE: return "Metric Plumbing Fixture";
                case FamilyTemplate.FLOOR_HEATING: return "Metric Floor Heating";
                case FamilyTemplate.MECHANICAL_EQUIPMENT_FACE_BASED: return "Metric Mechanical Equipment face based";
                case FamilyTemplate.MECHANICAL_EQUIPMENT: return "Metric Mechanical Equipment";
            }
            // Unknown enum values fall back to mechanical equipment.
            return "Metric Mechanical Equipment";
        }

        /// <summary>
        /// Creates a family document from a matching family template in the support folder or the revit family template folder
        /// 
        /// Always use the english version. Do not include any file extensions.
        /// 
        /// This function will return null if no matching template is found.
        /// </summary>
        /// <param name="sTemplateName">the template name, do not used file-extensions</param>
        /// <param name="uiApp">used to get the version number</param>
        /// <param name="callingAssembly">the assembly beside which the shipped templates are searched, null for the one that called this method</param>
        /// <returns></returns>
        public static Autodesk.Revit.DB.Document createFamilyDocumentViaTemplateFromSupportFolder(String sTemplateName, UIApplication uiApp, Assembly callingAssembly = null)
        {
            // Parsed as the year used in the versioned template file name, for example "Metric Air
            // Terminal_2021.rft".
            uint iRevitYear = uint.Parse(uiApp.Application.VersionNumber);

            string sTargetFolder = Path.GetDirectoryName((callingAssembly ?? Assembly.GetCallingAssembly()).Location);

            #region Support Folder
            // A "RevitMain" folder next to the assembly's folder takes precedence as the support
            // location over the assembly's own folder.
            string sShippedFamilyTemplateFolder = Path.Combine(Path.GetDirectoryName(sTargetFolder), "RevitMain");
            if (Directory.Exists(sShippedFamilyTemplateFolder))
            {
                sShippedFamilyTemplateFolder = Path.Combine(sShippedFamilyTemplateFolder, "Support", "Revit Family Templates");
            }
            else
            {
                sShippedFamilyTemplateFolder = Path.Combine(sTargetFolder, "Support", "Revit Family Templates");
            }
            #endregion
            {//search for matching template with revit version in filename
                string sTemplateFile = Path.Combine(sShippedFamilyTemplateFolder, sTemplateName + "_" + iRevitYear + ".rft");
                if (File.Exists(sTemplateFile))
                {
                    return uiApp.Application.NewFamilyDocument(sTemplateFile);
                }
            }

            {//search for generic version of template
                string sTemplateFile = Path.Combine(uiApp.Application.FamilyTemplatePath, sTemplateName + ".rft");
                if (File.Exists(sTemplateFile))
                {
                    return uiApp.Application.NewFamilyDocument(sTemplateFile);
                }
            }
            {//search for the support folder for a generic version of template
                string sTemplateFile = Path.Combine(sShippedFamilyTemplateFolder, sTemplateName + ".rft");
                if (File.Exists(sTemplateFile))
                {
                    return uiApp.Application.NewFamilyDocument(sTemplateFile);
                }
            }

            return null;

        }

        /// <summary>
        /// This function will create a revit family document by prompting the user to select a file of installed revit-templates
        /// 
        /// If the selected template cannot be opened, a message is shown.
        /// </summary>
        /// <param name="uiApp"></param>
        /// <returns></returns>
        public static Autodesk.Revit.DB.Document createFamilyDocumentViaTemplateFromUserSelection(UIApplication uiApp)
        {
            OpenFileDialog fileDialogSelect = new OpenFileDialog();
            fileDialogSelect.Title = "Bitte passendes Family-Template auswählen";
            fileDialogSelect.InitialDirectory = uiApp.Application.FamilyTemplatePath;
            fileDialogSelect.Filter = "Family Templates (*.rft)|*.rft";
            // The dialog result is ignored; if it is cancelled, an empty file name reaches
            // NewFamilyDocument and ends in the message below.
            fileDialogSelect.ShowDialog();

            Autodesk.Revit.DB.Document fDoc = null;
            try
            {
                fDoc = uiApp.Application.NewFamilyDocument(fileDialogSelect.FileName);
                // Reading the owner family makes an unusable document fail inside the try block.
                var fCat = fDoc.OwnerFamily.Category;
                var fFamCat = fDoc.OwnerFamily.FamilyCategory;
            }
            catch (ArgumentException)
            {
                MessageBox.Show(i18n.__TR("Öffnen der Datei fehlgeschlagen"));
            }
            catch (InvalidOperationException)
            {
                MessageBox.Show(i18n.__TR("Öffnen der Datei fehlgeschlagen"));
                fDoc?.Close(false);
                fDoc = null;
            }
            catch (Exception)
            {
                throw;
            }

            // Null whenever opening failed.
            return fDoc;
        }
    }
}
