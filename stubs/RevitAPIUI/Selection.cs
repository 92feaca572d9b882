// Stand-in for Revit (the host): the user's selection and picks. Picks come from what the host
// queued (the user's clicks); with none left, the user pressed Escape.
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
	public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face, LinkedElement }

	public class Selection
	{
		private static readonly Queue<Reference> s_picks = new Queue<Reference>();
		private readonly UIDocument uiDocument;
		private ICollection<ElementId> selected = new List<ElementId>();

		internal Selection(UIDocument uiDocument) { this.uiDocument = uiDocument; }

		/// <summary>The user's next click (the host queues it).</summary>
		public static void QueuePick(Reference reference)
		{
			lock (s_picks)
				s_picks.Enqueue(reference);
		}

		public static void ClearPicks()
		{
			lock (s_picks)
				s_picks.Clear();
		}

		public Reference PickObject(ObjectType objectType) => PickObject(objectType, "");

		public Reference PickObject(ObjectType objectType, string statusPrompt)
		{
			lock (s_picks)
			{
				if (s_picks.Count == 0)
					throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
				return s_picks.Dequeue();
			}
		}

		/// <summary>Takes every queued click; the user finishes the selection.</summary>
		public IList<Reference> PickObjects(ObjectType objectType, string statusPrompt)
		{
			var picked = new List<Reference>();
			lock (s_picks)
			{
				if (s_picks.Count == 0)
					throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
				while (s_picks.Count > 0)
					picked.Add(s_picks.Dequeue());
			}
			return picked;
		}

		public ICollection<ElementId> GetElementIds() => new List<ElementId>(selected);

		public void SetElementIds(ICollection<ElementId> elementIds) { selected = new List<ElementId>(elementIds); }
	}
}
