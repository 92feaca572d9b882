using Autodesk.Revit.UI;

namespace TGADesktop.ModelCreator
{
	/// <summary>
	/// What the model creator needs of the running add-in.
	/// </summary>
	public static class ModelCreatorApp
	{
		public static UIControlledApplication uiControlledApp;
	}
}
