// Stand-in for Revit (the host): a reference to what the user picked.
namespace Autodesk.Revit.DB
{
	public class Reference
	{
		public Reference(Element element) : this(element.Id, ElementId.InvalidElementId, null) { }

		/// <summary>A pick (the host queues it): the element, the element inside a linked document, the point.</summary>
		public Reference(ElementId elementId, ElementId linkedElementId, XYZ globalPoint)
		{
			ElementId = elementId;
			LinkedElementId = linkedElementId ?? ElementId.InvalidElementId;
			GlobalPoint = globalPoint;
		}

		public ElementId ElementId { get; }

		public ElementId LinkedElementId { get; }

		public XYZ GlobalPoint { get; }
	}
}
