// Stand-in for Revit (the host): the UI application, its documents and the add-in interface.
using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
	public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

	public interface IExternalApplication
	{
		Result OnStartup(UIControlledApplication application);

		Result OnShutdown(UIControlledApplication application);
	}

	public partial class UIControlledApplication
	{
		public UIControlledApplication(ControlledApplication controlledApplication) { ControlledApplication = controlledApplication; }

		public ControlledApplication ControlledApplication { get; }
	}

	public partial class UIApplication
	{
		public UIApplication(Application application) { Application = application; }

		public Application Application { get; }

		/// <summary>The document the user works in (the host opens it).</summary>
		public UIDocument ActiveUIDocument { get; set; }
	}

	public partial class UIDocument
	{
		public UIDocument(Document document)
		{
			Document = document;
			Selection = new Selection.Selection(this);
		}

		public Document Document { get; }

		public Selection.Selection Selection { get; }

		/// <summary>What the view last zoomed to (the stand-in shows no view).</summary>
		public ICollection<ElementId> ShownElementIds { get; private set; } = new List<ElementId>();

		public void ShowElements(Element element) => ShowElements(new List<ElementId> { element.Id });

		public void ShowElements(ElementId elementId) => ShowElements(new List<ElementId> { elementId });

		public void ShowElements(ICollection<ElementId> elementIds)
		{
			foreach (ElementId id in elementIds)
				if (Document.GetElement(id) == null)
					throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not in the document.");
			ShownElementIds = new List<ElementId>(elementIds);
		}
	}

	public interface IExternalEventHandler
	{
		void Execute(UIApplication app);

		string GetName();
	}

	public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

	/// <summary>An event an add-in raises from any thread; Revit runs its handler in API context when it is idle.</summary>
	public class ExternalEvent : IDisposable
	{
		private static readonly List<ExternalEvent> s_events = new List<ExternalEvent>();
		private readonly IExternalEventHandler handler;
		private bool pending;

		private ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

		public static ExternalEvent Create(IExternalEventHandler handler)
		{
			var e = new ExternalEvent(handler);
			lock (s_events)
				s_events.Add(e);
			return e;
		}

		public bool IsPending => pending;

		public ExternalEventRequest Raise()
		{
			lock (s_events)
			{
				if (!s_events.Contains(this))
					return ExternalEventRequest.Denied;
				if (pending)
					return ExternalEventRequest.Pending;
				pending = true;
				return ExternalEventRequest.Accepted;
			}
		}

		public void Dispose()
		{
			lock (s_events)
				s_events.Remove(this);
		}

		/// <summary>Revit's idle time (the host's loop calls it): runs each raised event once; gives how many ran.</summary>
		public static int ExecutePending(UIApplication app)
		{
			List<ExternalEvent> raised;
			lock (s_events)
			{
				raised = s_events.FindAll(e => e.pending);
				raised.ForEach(e => e.pending = false);
			}
			foreach (ExternalEvent e in raised)
				e.handler.Execute(app);
			return raised.Count;
		}
	}
}
