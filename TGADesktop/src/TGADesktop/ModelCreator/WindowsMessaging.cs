using System;
using System.Runtime.InteropServices;

namespace TGADesktop.ModelCreator
{
	/// <summary>
	/// Posts a message to a window of the host (Windows only).
	/// </summary>
	internal static class WindowsMessaging
	{
		[DllImport("user32.dll")]
		private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		public static bool PostWindowsMessage(int hwnd, int msg, int wParam, int lParam)
		{
			return PostMessage(new IntPtr(hwnd), (uint)msg, new IntPtr(wParam), new IntPtr(lParam));
		}
	}
}
