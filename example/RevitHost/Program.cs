using System;
using System.IO;

namespace RevitHost
{
	public static class Program
	{
		/// <summary>RevitHost [script] [manifest]: runs the script (standard input without one) against the add-in the manifest names.</summary>
		public static int Main(string[] args)
		{
			string manifest = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TGADesktop.addin");
			using (var host = new Host(manifest))
			using (TextReader script = args.Length > 0 ? File.OpenText(args[0]) : Console.In)
				host.Run(script);
			return 0;
		}
	}
}
