// Stand-in for WPF's file dialogs (PresentationFramework), which Mono lacks. The user picks the
// file queued in Answers; with none queued, the user cancels the dialog.
using System.Collections.Generic;

namespace Microsoft.Win32
{
	public abstract class CommonDialog
	{
		public bool? ShowDialog() => RunDialog();

		protected abstract bool? RunDialog();
	}

	public abstract class FileDialog : CommonDialog
	{
		/// <summary>The files the user picks in the next dialogs.</summary>
		public static readonly Queue<string> Answers = new Queue<string>();

		public string Title { get; set; } = "";

		public string InitialDirectory { get; set; } = "";

		public string Filter { get; set; } = "";

		public string FileName { get; set; } = "";

		protected override bool? RunDialog()
		{
			lock (Answers)
			{
				if (Answers.Count == 0)
					return false;
				FileName = Answers.Dequeue();
				return true;
			}
		}
	}

	public sealed class OpenFileDialog : FileDialog
	{
	}
}
