// Stand-in for Autodesk.Windows.ComponentManager (Revit's window framework, AdWindows.dll).
// The stand-in host has no window: the handle is zero.
using System;

namespace Autodesk.Windows
{
	public class ComponentManager
	{
		public static IntPtr ApplicationWindow { get; set; } = IntPtr.Zero;
	}
}
