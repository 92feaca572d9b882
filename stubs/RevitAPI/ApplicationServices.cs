// Stand-in for Revit (the host): the application, the session's documents and its events.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
	public partial class Application
	{
		private static readonly List<Application> s_applications = new List<Application>();
		internal readonly List<Document> documents = new List<Document>();

		/// <summary>The session (the host program starts Revit).</summary>
		public Application(string versionNumber)
		{
			VersionNumber = versionNumber;
			lock (s_applications)
				s_applications.Add(this);
		}

		public string VersionNumber { get; }

		public string VersionName => "Autodesk Revit " + VersionNumber;

		public string SharedParametersFilename { get; set; } = "";

		public DocumentSet Documents => new DocumentSet(documents);

		public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

		public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing;

		internal void RaiseDocumentChanged(DocumentChangedEventArgs args) => DocumentChanged?.Invoke(this, args);

		internal FailureProcessingResult RaiseFailuresProcessing(FailuresAccessor accessor)
		{
			var args = new FailuresProcessingEventArgs(accessor);
			FailuresProcessing?.Invoke(this, args);
			return args.GetProcessingResult();
		}

		internal static IEnumerable<Document> AllOpenDocuments()
		{
			lock (s_applications)
				return s_applications.SelectMany(a => a.documents).ToList();
		}

		/// <summary>
		/// The unit system argument is ignored in this stub, while Revit uses it to make the new
		/// project document in metric or imperial units.
		/// </summary>
		public Document NewProjectDocument(UnitSystem unitSystem) => new Document(this, "Project" + (documents.Count + 1));
	}

	/// <summary>What an add-in may reach of the application while it starts.</summary>
	public class ControlledApplication
	{
		private readonly Application application;

		public ControlledApplication(Application application) { this.application = application; }

		public string VersionNumber => application.VersionNumber;

		public string VersionName => application.VersionName;

		public event EventHandler<DocumentChangedEventArgs> DocumentChanged
		{
			add { application.DocumentChanged += value; }
			remove { application.DocumentChanged -= value; }
		}

		public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing
		{
			add { application.FailuresProcessing += value; }
			remove { application.FailuresProcessing -= value; }
		}
	}
}

namespace Autodesk.Revit.DB
{
	public class DocumentSet : IEnumerable<Document>
	{
		private readonly List<Document> documents;

		internal DocumentSet(IEnumerable<Document> documents) { this.documents = documents.ToList(); }

		public int Size => documents.Count;

		public IEnumerator<Document> GetEnumerator() => documents.GetEnumerator();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}
}

namespace Autodesk.Revit.DB.Events
{
	public class RevitAPIEventArgs : EventArgs
	{
	}

	public class DocumentChangedEventArgs : RevitAPIEventArgs
	{
		private readonly Document document;
		private readonly List<ElementId> added, modified, deleted;

		internal DocumentChangedEventArgs(Document document, string transactionName, List<ElementId> added, List<ElementId> modified, List<ElementId> deleted)
		{
			this.document = document;
			this.added = added.ToList();
			this.modified = modified.Where(id => !added.Contains(id) && !deleted.Contains(id)).ToList();
			this.deleted = deleted.ToList();
			TransactionName = transactionName;
		}

		public string TransactionName { get; }

		public Document GetDocument() => document;

		public ICollection<ElementId> GetAddedElementIds() => added.Where(id => !deleted.Contains(id)).ToList();

		public ICollection<ElementId> GetModifiedElementIds() => modified.ToList();

		public ICollection<ElementId> GetDeletedElementIds() => deleted.ToList();

		public ICollection<string> GetTransactionNames() => new List<string> { TransactionName };
	}

	public class FailuresProcessingEventArgs : RevitAPIEventArgs
	{
		private readonly FailuresAccessor accessor;
		private FailureProcessingResult result = FailureProcessingResult.Continue;

		internal FailuresProcessingEventArgs(FailuresAccessor accessor) { this.accessor = accessor; }

		public FailuresAccessor GetFailuresAccessor() => accessor;

		public FailureProcessingResult GetProcessingResult() => result;

		public void SetProcessingResult(FailureProcessingResult result) { this.result = result; }
	}
}
