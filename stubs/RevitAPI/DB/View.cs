// Stand-in for Revit (the host): views (the stand-in draws nothing).
namespace Autodesk.Revit.DB
{
	public enum ViewType { Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, Section, DrawingSheet }

	public partial class View : Element
	{
		public View(ViewType viewType, string name)
		{
			ViewType = viewType;
			Name = name;
			Category = Category.Of(BuiltInCategory.OST_Views);
		}

		public ViewType ViewType { get; }

		public bool IsTemplate { get; set; }
	}
}
