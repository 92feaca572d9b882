/*
 * Adapts a delegate to the host's external-event interface. Execute forwards the application to
 * m_Action, which must be set before the event is raised.
 */
using System;
using Autodesk.Revit.UI;

namespace TGADesktop.telreTor
{
    public class ExternalEventHandler : IExternalEventHandler
    {
        public Action<UIApplication> m_Action;
        public virtual void Execute(UIApplication uiApp)
        {
            m_Action(uiApp);
        }
        public virtual string GetName()
        {
            return "pelriVio task execution";
        }
    }
}
