// Stand-in for Revit (the host): a document keeps its elements in memory. Every change is
// recorded in the open transaction (a change outside one throws, as Revit does), so that a
// rollback can undo it and the commit can report it through Application.DocumentChanged.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
	public partial class Document : IDisposable
	{
		/// <summary>Ids of new elements start here in every document, so documents share ids as Revit's do.</summary>
		private const int FIRST_ELEMENT_ID = 300000;

		private readonly Guid episode = Guid.NewGuid();
		private readonly SortedDictionary<int, Element> elements = new SortedDictionary<int, Element>();
		private int nextElementId = FIRST_ELEMENT_ID;
		internal Transaction openTransaction;
		internal readonly Stack<TransactionGroup> openGroups = new Stack<TransactionGroup>();
		private bool closed;

		public Document(Application application, string title, bool isFamilyDocument = false)
		{
			Application = application;
			Title = title;
			IsFamilyDocument = isFamilyDocument;
			application?.documents.Add(this);
			if (!isFamilyDocument)
			{
				ProjectInformation = Register(new ProjectInfo());
				Register(new Phase("New Construction"));
			}
		}

		public Application Application { get; }

		public string Title { get; set; }

		public string PathName { get; set; } = "";

		public bool IsFamilyDocument { get; }

		public bool IsLinked { get; internal set; }

		public bool IsModifiable => openTransaction != null;

		public bool IsReadOnly => IsLinked;

		public bool IsValidObject => !closed;

		public ProjectInfo ProjectInformation { get; }

		public PhaseArray Phases => new PhaseArray(elements.Values.OfType<Phase>());

		public Element GetElement(ElementId id)
		{
			Element e;
			return id != null && elements.TryGetValue(id.IntegerValue, out e) ? e : null;
		}

		public Element GetElement(string uniqueId) => elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);

		public Element GetElement(Reference reference) => reference == null ? null : GetElement(reference.ElementId);

		internal IEnumerable<Element> AllElements => elements.Values;

		/// <summary>Deletes the element and the elements that depend on it; gives every id deleted.</summary>
		public ICollection<ElementId> Delete(ElementId elementId)
		{
			Element e = GetElement(elementId);
			if (e == null)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The element does not exist in the document.");
			var deleted = new List<ElementId>();
			Remove(e, deleted);
			return deleted;
		}

		public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
		{
			var deleted = new List<ElementId>();
			foreach (ElementId id in elementIds.ToList())
			{
				Element e = GetElement(id);
				if (e != null)
					Remove(e, deleted);
			}
			return deleted;
		}

		partial void Removing(Element element);

		private void Remove(Element e, List<ElementId> deleted)
		{
			Removing(e);
			foreach (Element dependent in elements.Values.Where(d => d != e && d.DependsOn(e.Id)).ToList())
				Remove(dependent, deleted);
			Changed(null, () => elements[e.Id.IntegerValue] = e);
			elements.Remove(e.Id.IntegerValue);
			openTransaction.deleted.Add(e.Id);
			deleted.Add(e.Id);
		}

		public void Regenerate()
		{
			if (!IsModifiable)
				throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException("Regenerate needs an open transaction.");
		}

		public bool Close(bool saveModified = false)
		{
			closed = true;
			Application?.documents.Remove(this);
			return true;
		}

		public void Dispose() => Close(false);

		/// <summary>Adds a new element to the model, inside the open transaction.</summary>
		public T AddElement<T>(T element) where T : Element
		{
			Register(element);
			Changed(null, () => elements.Remove(element.Id.IntegerValue));
			openTransaction.added.Add(element.Id);
			return element;
		}

		/// <summary>Elements a new document already has (no transaction, as Revit makes them).</summary>
		private T Register<T>(T element) where T : Element
		{
			int id = nextElementId++;
			element.Document = this;
			element.Id = new ElementId(id);
			element.UniqueId = episode + "-" + id.ToString("x8");
			elements[id] = element;
			return element;
		}

		/// <summary>Records a change of the model so that a rollback undoes it.</summary>
		internal void Changed(Element element, Action undo)
		{
			if (element != null && element.Document != this)
				return;
			if (element != null && GetElement(element.Id) != element)
				return; // an element not (yet) in the model
			if (!IsModifiable)
				throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
			openTransaction.undo.Add(undo);
			if (element != null && !openTransaction.added.Contains(element.Id) && !openTransaction.modified.Contains(element.Id))
				openTransaction.modified.Add(element.Id);
		}
	}

	public class ProjectInfo : Element
	{
		public ProjectInfo() { Name = "Project Information"; }
	}

	public class Phase : Element
	{
		public Phase(string name) { Name = name; }
	}

	public class PhaseArray : IEnumerable<Phase>
	{
		private readonly List<Phase> phases;

		internal PhaseArray(IEnumerable<Phase> phases) { this.phases = phases.ToList(); }

		public int Size => phases.Count;

		public Phase get_Item(int index) => phases[index];

		public IEnumerator<Phase> GetEnumerator() => phases.GetEnumerator();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
