// Stand-in for System.Windows.MessageBox of WPF (PresentationFramework), which Mono lacks.
// It writes each message where the person running the program sees it (standard output)
// and answers with the default result, as a user pressing Enter would.
using System;
using System.Collections.Generic;

namespace System.Windows
{
	public enum MessageBoxButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }

	public enum MessageBoxImage { None = 0, Hand = 16, Stop = 16, Error = 16, Question = 32, Exclamation = 48, Warning = 48, Asterisk = 64, Information = 64 }

	public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

	public sealed class MessageBox
	{
		/// <summary>Every message shown so far, so that a caller (a test) can see what the user saw.</summary>
		public static readonly List<string> Shown = new List<string>();

		public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK, MessageBoxImage.None);

		public static MessageBoxResult Show(string messageBoxText, string caption) => Show(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None);

		public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button) => Show(messageBoxText, caption, button, MessageBoxImage.None);

		public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
		{
			Show(messageBoxText, caption, MessageBoxButton.OK, icon);
			return defaultResult;
		}

		public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
		{
			lock (Shown)
				Shown.Add(messageBoxText);
			Console.WriteLine("[MessageBox" + (string.IsNullOrEmpty(caption) ? "" : " " + caption) + "] " + messageBoxText);
			switch (button)
			{
				case MessageBoxButton.OKCancel: return MessageBoxResult.OK;
				case MessageBoxButton.YesNo:
				case MessageBoxButton.YesNoCancel: return MessageBoxResult.Yes;
				default: return MessageBoxResult.OK;
			}
		}
	}
}
