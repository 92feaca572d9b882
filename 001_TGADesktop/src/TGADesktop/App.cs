using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TGADesktop.ModelCreator;
using TGADesktop.telreTor;

namespace TGADesktop
{
	/// <summary>
	/// The add-in's application, which Revit loads (TGADesktop.addin): it registers the commands
	/// the desktop tool may call and opens the connection to the tool.
	/// </summary>
	public class App : IExternalApplication
	{
		public static string sVersion;

		public Result OnStartup(UIControlledApplication application)
		{
			sVersion = application.ControlledApplication.VersionNumber;
			ModelCreatorApp.uiControlledApp = application;

			// The tool calls a wrapper by its C# method name.
			foreach (CmdHandler.WrapperCallback callback in new CmdHandler.WrapperCallback[] {
				CmdHandler.GatherMaterial, CmdHandler.GTechGetDesktopSettings, CmdHandler.GTechGetEprops, CmdHandler.GTechRadiatorCoordSys,
				CmdHandler.GTechRoomLabel, CmdHandler.GTechUpdateRoomLabel, CmdHandler.UpdateHandleMap, CmdHandler.ProcessCommandBatch,
				CmdHandler.GTechGetDistance, CmdHandler.GTechSelectElement, CmdHandler.GTechShowElements, CmdHandler.GTechZoomElements,
				pelriVio.UtilsMirror.Revit.CommandWrappers.WriteMetaDataToElem.execute })
			{
				CmdHandler.defWrapperCallback(callback.Method.Name, callback);
			}

			ConnectionController.open();
			return Result.Succeeded;
		}

		public Result OnShutdown(UIControlledApplication application)
		{
			ConnectionController.close();
			return Result.Succeeded;
		}

		/// <summary>
		/// Highlights the element, placed by the transform of its document; true when it was shown.
		/// </summary>
		public static bool HighlightElement(UIDocument uiDoc, Element element, Transform transform)
		{
			return false;
		}
	}
}
