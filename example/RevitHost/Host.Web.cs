// The host's part for the web import: the CAD portal is an outside server, so the run serves the
// portal's files itself, from a folder over HTTP on 127.0.0.1, for as long as the host runs.
using System.IO;
using System.Net;
using System.Threading;

namespace RevitHost
{
	public partial class Host
	{
		/// <summary>PORTAL folder port: serves the folder's files at http://127.0.0.1:port/ (a file that is not there: 404).</summary>
		[ScriptLine("PORTAL")]
		private void Portal(string[] args)
		{
			string root = Path.GetFullPath(args[0]);
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + args[1] + "/");
			listener.Start();
			new Thread(() =>
			{
				while (true)
				{
					HttpListenerContext context = listener.GetContext();
					string file = Path.Combine(root, context.Request.Url.AbsolutePath.TrimStart('/'));
					if (File.Exists(file))
						using (FileStream content = File.OpenRead(file))
							content.CopyTo(context.Response.OutputStream);
					else
						context.Response.StatusCode = 404;
					context.Response.Close();
				}
			}) { IsBackground = true }.Start();
		}
	}
}
