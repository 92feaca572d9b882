using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.Revit;
using pelriVio.UtilsMirror.Revit.Views;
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
				pelriVio.UtilsMirror.Revit.CommandWrappers.WriteMetaDataToElem.execute,
				DTDrawModelRevit.drawModel, DTDrawModelRevit.linWebCmd_export, DTDrawModelRevit.linWebCmd_annotate, DTDrawModelRevit.linWebCmd_collect })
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
			MultiServerService service = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.DirectContext3DService) as MultiServerService;
			// The element shown before is no longer highlighted.
			foreach (Guid serverId in service.GetRegisteredServerIds().Where(id => service.GetServer(id) is DrawingServer).ToList())
				service.RemoveServer(serverId);

			// Elements of the active document are shown by selecting them (CmdHandler.GTechShowElements),
			// those of a linked document are drawn in the view, placed by the link's transform.
			if (element.Document.Equals(uiDoc.Document))
				return false;
			FacetGeometryElement geometry = new FacetGeometryElement(element, transform);
			if (geometry.Faces.Count == 0)
				return false;

			DrawingServer server = new DrawingServer(uiDoc, geometry);
			service.AddServer(server);
			IList<Guid> activeServerIds = service.GetActiveServerIds();
			activeServerIds.Add(server.GetServerId());
			service.SetActiveServers(activeServerIds);
			uiDoc.RefreshActiveView();
			return true;
		}
	}
}
