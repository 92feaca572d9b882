using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.IO;

namespace TGADesktop.ModelCreator
{
	/// <summary>
	/// Collects temporary documents and files and removes them on Dispose; documents are closed
	/// before files are deleted so no file is still held open.
	/// </summary>
	internal class Cleaner : IDisposable
	{
		private List<string> files = new List<string>();
		private List<Document> revitDocuments = new List<Document>();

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

		public void Dispose()
		{
			foreach (Document rd in revitDocuments)
			{
				try
				{
					// A failed close is ignored so the remaining documents and files are still
					// processed. Temporary documents are closed without saving.
					rd?.Close(false);
				}
				catch (Exception)
				{
				}
			}
			foreach (string sfp in files)
			{
				// A failed delete is ignored so the remaining files are still deleted.
				try
				{
					if (File.Exists(sfp))
						File.Delete(sfp);
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
