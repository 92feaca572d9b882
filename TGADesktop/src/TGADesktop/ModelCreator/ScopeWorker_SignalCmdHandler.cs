/*
 * On Dispose with activate set, puts a callback that returns the stored ProNode into
 * CmdHandler.s_tempWrapperCallback, then calls CmdHandler.handleCmd, so a using block triggers the
 * handler when it ends.
 */
using Autodesk.Revit.UI;
using System;
using TGADesktop.telreTor;

namespace TGADesktop.ModelCreator
{
	internal class ScopeWorker_SignalCmdHandler : IDisposable
	{
		private UIApplication uiApp = null;
		private bool bActivate = false;
		private ProNode returnProNode = null;

		public ScopeWorker_SignalCmdHandler(UIApplication uiApp, bool activate, ProNode returnProNode)
		{
			this.uiApp = uiApp;
			this.bActivate = activate;
			this.returnProNode = returnProNode;
		}

		public void Dispose()
		{
			if (bActivate)
			{
				CmdHandler.s_tempWrapperCallback = () =>
				{
					return returnProNode;
				};

				CmdHandler.handleCmd(uiApp);
			}
		}
	}
}
