/*
 * Defers a call to telreTor.CmdHandler until the end of a using block. When activated, Dispose
 * puts a callback that returns the stored ProNode into the handler's static slot and then calls
 * handleCmd.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.ApplicationServices;
using TGADesktop.telreTor;
using Autodesk.Revit.DB.Plumbing;
using TGADesktop.ModelCreator;
using System.Windows.Interop;

namespace TGADesktop.ModelCreator
{
    class ScopeWorker_SignalCmdHandler : IDisposable
    {
        UIApplication uiApp;
        bool bActivate;
        ProNode returnProNode;
      
        public ScopeWorker_SignalCmdHandler(UIApplication uiApp, bool activate, ProNode returnProNode)
        {
            this.uiApp = uiApp;
            bActivate = activate;
            this.returnProNode = returnProNode;
        }

        /// <summary>
        /// With activate false nothing happens. Otherwise the static callback is replaced before
        /// handleCmd runs, overwriting any callback set earlier.
        /// </summary>
        public void Dispose()
        {
            if (bActivate)
            {
                telreTor.CmdHandler.s_tempWrapperCallback = () => { return returnProNode; };
                telreTor.CmdHandler.handleCmd(uiApp);
            }
        }
    }
}
