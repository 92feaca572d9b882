using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;

namespace TGADesktop.ModelCreator
{
    /// <summary>
    /// This class removes temporary files and closes documents that have to be used temporarily
    /// when the class is diposed of.
    /// </summary>
    class Cleaner : IDisposable
    {
        List<string> files = new List<string>();
        List<Document> revitDocuments = new List<Document>();

        public Cleaner()
        {
        }

        public void addFile(string sFilePath)
        {
            files.Add(sFilePath);
        }

        public void addRevitDocument(Document document)
        {
            revitDocuments.Add(document);
        }
        
        /// <summary>
        /// Documents are closed before files are deleted, so files belonging to them are no longer
        /// open when deletion runs.
        /// </summary>
        public void Dispose()
        {
            foreach (Document revitDocument in revitDocuments)
            {
                // A failure while closing one document does not stop the remaining documents from
                // being closed. Temporary documents are closed without saving.
                try
                {
                    if (revitDocument != null)
                        revitDocument.Close(false);
                }
                catch (Exception)
                { }
            }


            foreach (string sFilePath in files)
            {
                // Paths that no longer exist are skipped, and a failed delete does not stop the
                // remaining files from being deleted.
                try
                {
                    if (File.Exists(sFilePath))
                        File.Delete(sFilePath);
                }
                catch (Exception)
                { }
            }
        }
    }
}
