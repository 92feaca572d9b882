using System;
using System.IO;
using RevitHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TGADesktop.Tests
{
	/// <summary>Starts the add-in as the start program does: the stand-in Revit with one project, OnStartup, the desktop tool.</summary>
	public static class HostRun
	{
		public static Host Start()
		{
			System.Windows.MessageBox.Shown.Clear();
			return new Host(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TGADesktop.addin")) { Output = TextWriter.Null };
		}

		/// <summary>Runs script lines (host lines such as ROOM or PICK) in the host.</summary>
		public static void Lines(this Host host, string script) => host.Run(new StringReader(script));

		public static TGADesktop.telreTor.ProNode Call(this Host host, string token, string node)
		{
			string reply = host.Tool.Call(token, node);
			if (reply == null || reply == "0")
				return null;
			var result = new TGADesktop.telreTor.ProNode("");
			Assert.True(result.readFromString(reply));
			return result;
		}
	}
}
