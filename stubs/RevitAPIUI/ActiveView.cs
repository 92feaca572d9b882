// Stand-in for Revit (the host): redrawing the view the user looks at (the stand-in shows no view).
namespace Autodesk.Revit.UI
{
	public partial class UIDocument
	{
		/// <summary>Revit redraws the active view, with the active DirectContext3D servers; the stand-in has none to draw.</summary>
		public void RefreshActiveView() { }
	}
}
