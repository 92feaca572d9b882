/*
 * Opens a named 16 MiB shared buffer and four named auto-reset events, and turns signals from
 * another process into command runs in the host's API context. open() maps the buffer, hands its
 * raw pointer to CmdHandler, creates the events, wraps runCommand in an external event, and
 * registers thread-pool waits on the start and web-command events. When either event fires,
 * commandAvailable flags a pending command and raises the external event. The host then calls
 * runCommand, which keeps deferring while a document is needed but none is active, then runs
 * CmdHandler.handleCmd and clears open transactions. close() unregisters the waits before closing
 * the handles they watch.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using Point = Autodesk.Revit.DB.Point;

namespace TGADesktop.telreTor
{
    /// <summary>
    /// Has the same shape as WaitOrTimerCallback, so commandAvailable can be wrapped for the
    /// thread-pool waits.
    /// </summary>
    delegate void AcadStartEventHandlerDelegate(object stateInfo, bool timedOut);

    /// <summary>
    /// The connection to the desktop tool: the named shared buffer and the named events. When the
    /// tool signals AcadStartEvent (or linWebCmdStart), the command in the buffer is run in the
    /// host's API context through an external event; handleCmd then signals AcadDoneEvent.
    /// </summary>
    public static class ConnectionController
    {
        public const string MAP_NAME = "TGADesktopParBuff";
        /// <summary>
        /// 16 * 1024 * 1024 = 16,777,216 bytes.
        /// </summary>
        public const long MAP_SIZE = 16 * 1024 * 1024;

        private static MemoryMappedFile s_map;
        private static MemoryMappedViewAccessor s_view;
        private static ExternalEvent s_extEvent;
        private static RegisteredWaitHandle s_startWait;
        private static RegisteredWaitHandle s_webCmdWait;

        /// <summary>
        /// Must run in API context (OnStartup), where the external event can be created.
        /// </summary>
        public static unsafe void open()
        {
            // If the other process created the mapping first under this name, the existing one is
            // opened instead.
            s_map = MemoryMappedFile.CreateOrOpen(MAP_NAME, MAP_SIZE);
            s_view = s_map.CreateViewAccessor();
            byte* pView = null;
            // AcquirePointer adds a reference that keeps the view alive, so the pointer stays
            // valid until ReleasePointer in close().
            s_view.SafeMemoryMappedViewHandle.AcquirePointer(ref pView);
            CmdHandler.pMapView = new UIntPtr(pView);

            // Named events are shared across processes by name; with AutoReset, each Set releases
            // one waiter and the event resets itself.
            CmdHandler.AcadStartEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "AcadStartEvent");
            CmdHandler.AcadDoneEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "AcadDoneEvent");
            CmdHandler.AcaBreakEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "AcaBreakEvent");
            CmdHandler.linWebCmdStart = new EventWaitHandle(false, EventResetMode.AutoReset, "linWebCmdStart");

            ExternalEventHandler handler = new ExternalEventHandler();
            handler.m_Action = runCommand;
            s_extEvent = ExternalEvent.Create(handler);

            AcadStartEventHandlerDelegate onStart = commandAvailable;
            // executeOnlyOnce is false, so the callback runs on every signal, not just the first.
            // With Timeout.Infinite, timedOut is always false. Both waits share the same callback.
            s_startWait = ThreadPool.RegisterWaitForSingleObject(CmdHandler.AcadStartEvent, new WaitOrTimerCallback(onStart), null, Timeout.Infinite, false);
            s_webCmdWait = ThreadPool.RegisterWaitForSingleObject(CmdHandler.linWebCmdStart, new WaitOrTimerCallback(onStart), null, Timeout.Infinite, false);
        }

        public static unsafe void close()
        {
            // Waits until the waits are gone, so that a later connection under the same names
            // gets every signal.
            foreach (RegisteredWaitHandle wait in new[] { s_startWait, s_webCmdWait })
            {
                using (ManualResetEvent unregistered = new ManualResetEvent(false))
                {
                    // The overload that takes a WaitHandle signals it only after any callback
                    // still running has finished. Waiting on it ensures commandAvailable cannot
                    // touch s_extEvent after it is disposed below.
                    if (wait != null && wait.Unregister(unregistered))
                    {
                        unregistered.WaitOne();
                    }
                }
            }
            s_extEvent?.Dispose();
            CmdHandler.AcadStartEvent?.Close();
            CmdHandler.AcadDoneEvent?.Close();
            CmdHandler.AcaBreakEvent?.Close();
            CmdHandler.linWebCmdStart?.Close();
            CmdHandler.pMapView = UIntPtr.Zero;
            // Balances AcquirePointer from open(). It must run before the view is disposed.
            s_view?.SafeMemoryMappedViewHandle.ReleasePointer();
            s_view?.Dispose();
            s_map?.Dispose();
            // Nulling the fields makes the null-conditional calls above skip these objects on a
            // repeated close().
            s_startWait = s_webCmdWait = null;
            s_extEvent = null;
            s_view = null;
            s_map = null;
        }

        /// <summary>
        /// Runs on a thread-pool thread, outside the API context. It only sets the flag and raises
        /// the event. While one raise is still pending, another raise does not queue a second
        /// Execute.
        /// </summary>
        private static void commandAvailable(object stateInfo, bool timedOut)
        {
            CmdHandler.m_bCmdAvailable = true;
            s_extEvent.Raise();
        }

        /// <summary>
        /// A command that needs a document waits, raised again, until a document is active.
        /// </summary>
        private static void runCommand(UIApplication uiApp)
        {
            // Re-raising hands control back to the host so a document can become active.
            // m_bCmdAvailable stays true, so the command is still pending on the next try.
            if (CmdHandler.currentCommandNeedsDocumentContext() && uiApp.ActiveUIDocument == null)
            {
                s_extEvent.Raise();
                return;
            }
            // Cleared before handling, so a signal that arrives while handleCmd runs sets it
            // again.
            CmdHandler.m_bCmdAvailable = false;
            try
            {
                CmdHandler.handleCmd(uiApp);
            }
            finally
            {
                // Runs even when handleCmd throws, so no transaction stays open after a failed
                // command. The exception still propagates to the host.
                TransactionManager.cleanAllOpenTransactions();
            }
        }
    }

    /// <summary>
    /// Each member has a short label in its Description attribute: compass abbreviations for the
    /// eight directions, plus "?", "H" and "-".
    /// </summary>
    [Obsolete("This struct is obsolete and only for compatibility with older BuildingTools versions")]
    public enum hrtype
    {
        [System.ComponentModel.Description("?")]
        hrUndef,
        [System.ComponentModel.Description("N")]
        hrNord,
        [System.ComponentModel.Description("NE")]
        hrNordost,
        [System.ComponentModel.Description("E")]
        hrOst,
        [System.ComponentModel.Description("SE")]
        hrSuedost,
        [System.ComponentModel.Description("S")]
        hrSued,
        [System.ComponentModel.Description("SW")]
        hrSuedwest,
        [System.ComponentModel.Description("W")]
        hrWest,
        [System.ComponentModel.Description("NW")]
        hrNordwest,
        [System.ComponentModel.Description("H")]
        hrHor,
        [System.ComponentModel.Description("-")]
        hrChild
    };
}
