// The host's part: plays Revit for the add-in. It creates the stand-in application with one open
// project document, loads the application class that TGADesktop.addin names and starts it, runs
// raised external events while idle, and answers the user's picks from the script.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;

namespace RevitHost
{
	/// <summary>Marks a method that runs one kind of script line; it gets the line's words after the keyword.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class ScriptLineAttribute : Attribute
	{
		public ScriptLineAttribute(string keyword) { Keyword = keyword; }

		public string Keyword { get; }
	}

	public partial class Host : IDisposable
	{
		public Application Application { get; }
		public UIApplication UiApp { get; }
		public UIControlledApplication UiControlledApp { get; }
		public Document Document => UiApp.ActiveUIDocument?.Document;
		public IExternalApplication AddIn { get; }
		public DesktopTool Tool { get; }
		public TextWriter Output { get; set; } = Console.Out;

		public Host(string addinManifest, string version = "2021")
		{
			Autodesk.Revit.UI.Selection.Selection.ClearPicks();
			UIDocument.ClearPlacements();
			Assembly.Load("RevitFramework"); // Revit's own placement, which Revit always has loaded
			Application = new Application(version);
			UiApp = new UIApplication(Application);
			UiApp.ActiveUIDocument = new UIDocument(Application.NewProjectDocument(UnitSystem.Metric));
			UiControlledApp = new UIControlledApplication(new ControlledApplication(Application));
			Application.DocumentChanged += OnDocumentChanged;

			XElement addIn = XDocument.Load(addinManifest).Root.Element("AddIn");
			string assemblyPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(addinManifest)), addIn.Element("Assembly").Value);
			AddIn = (IExternalApplication)Assembly.LoadFrom(assemblyPath).CreateInstance(addIn.Element("FullClassName").Value);
			if (AddIn.OnStartup(UiControlledApp) != Result.Succeeded)
				throw new InvalidOperationException("The add-in did not start.");
			Tool = new DesktopTool(Idle);
		}

		/// <summary>Revit's idle time: runs the raised external events; true when something ran.</summary>
		public bool Idle() => ExternalEvent.ExecutePending(UiApp) > 0;

		public void Dispose()
		{
			Tool.Dispose();
			AddIn.OnShutdown(UiControlledApp);
			Application.DocumentChanged -= OnDocumentChanged;
		}

		private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
		{
			Document doc = e.GetDocument();
			string inOtherDoc = doc == Document ? "" : " in " + doc.Title;
			foreach (ElementId id in e.GetAddedElementIds())
				Output.WriteLine("  created " + Describe(doc.GetElement(id)) + inOtherDoc);
			foreach (ElementId id in e.GetDeletedElementIds())
				Output.WriteLine("  deleted " + id + inOtherDoc);
		}

		public static string Describe(Element e) => e == null ? "-" : e.Id + " " + e.UniqueId + " " + e.GetType().Name + " \"" + e.Name + "\"";

		/// <summary>Runs the script: one command a line; a CALL line is followed by its ProNode up to the node's closing line.</summary>
		public void Run(TextReader script)
		{
			string line;
			while ((line = script.ReadLine()) != null)
			{
				int comment = line.IndexOf('#');
				string text = (line.StartsWith("[") ? line : comment >= 0 ? line.Substring(0, comment) : line).Trim();
				if (text.Length == 0)
					continue;
				Output.WriteLine("> " + text);
				string[] words = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				try
				{
					if (words[0] == "CALL")
						Call(words[1], ReadNode(script));
					else
						RunLine(words[0], words.Skip(1).ToArray());
				}
				catch (Exception ex)
				{
					Output.WriteLine("! " + ex.Message);
				}
				// Revit is idle between the lines: what a command left running (a placement) finishes.
				while (Idle()) { }
			}
		}

		private static string ReadNode(TextReader script)
		{
			var node = new List<string>();
			string line, name = null;
			while ((line = script.ReadLine()) != null)
			{
				string text = line.Trim();
				if (text.Length == 0 && name == null)
					continue;
				node.Add(line);
				if (name == null)
					name = text.Substring(1, text.IndexOf(']') - 1);
				else if (text == "[ENDE_" + name + "]")
					break;
			}
			return string.Join("\r\n", node);
		}

		public void RunLine(string keyword, string[] args)
		{
			MethodInfo method = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault(m => m.GetCustomAttribute<ScriptLineAttribute>()?.Keyword == keyword);
			if (method == null)
				throw new ArgumentException("unknown script line " + keyword);
			try
			{
				method.Invoke(this, new object[] { args });
			}
			catch (TargetInvocationException ex)
			{
				throw ex.InnerException;
			}
		}

		private void Reply(string text) => Output.WriteLine("< " + text);

		private void ReplyUInt(uint value) => Reply(value == DesktopTool.NO_REPLY ? "(no reply)" : value.ToString());

		[ScriptLine("BEGIN")]
		private void Begin(string[] args) => ReplyUInt(Tool.Begin());

		[ScriptLine("REVITVER")]
		private void RevitVer(string[] args) => ReplyUInt(Tool.RevitVersion());

		[ScriptLine("GETDOCNAME")]
		private void GetDocName(string[] args) => Reply(string.Join(" | ", Tool.DocName() ?? new[] { "(no reply)" }));

		[ScriptLine("CHECKWRAPPER")]
		private void CheckWrapper(string[] args) => ReplyUInt(Tool.CheckWrapper(args[0]));

		[ScriptLine("KNOWNENTITY")]
		private void KnownEntity(string[] args) => ReplyUInt(Tool.KnownEntity(string.Join(" ", args)));

		[ScriptLine("DELETE")]
		private void Delete(string[] args) => Reply(Tool.Delete(args[0]) ? "done" : "(no answer)");

		[ScriptLine("CODE")]
		private void Code(string[] args) => Reply(Tool.Send(uint.Parse(args[0])) ? (Tool.HasReply ? Tool.ReadUInt().ToString() : "done") : "(no answer)");

		private void Call(string token, string node)
		{
			string reply = Tool.Call(token, node);
			Reply(reply == null ? "(no reply)" : reply.TrimEnd().Replace("\r\n", "\n  "));
		}

		/// <summary>ROOM name number: a room in the active document.</summary>
		[ScriptLine("ROOM")]
		private void Room(string[] args)
		{
			using (var t = new Transaction(Document, "Room"))
			{
				t.Start();
				Document.AddElement(new Autodesk.Revit.DB.Architecture.Room(args[0], args[1]));
				t.Commit();
			}
		}

		/// <summary>PICK id-or-UniqueId: the user's next click on an element, of the active or a linked document.</summary>
		[ScriptLine("PICK")]
		private void Pick(string[] args)
		{
			int id;
			Func<Document, Element> find = d => int.TryParse(args[0], out id) ? d.GetElement(new ElementId(id)) : d.GetElement(args[0]);
			Element e = find(Document);
			if (e != null)
			{
				Autodesk.Revit.UI.Selection.Selection.QueuePick(new Reference(e));
				return;
			}
			foreach (RevitLinkInstance link in new FilteredElementCollector(Document).OfClass(typeof(RevitLinkInstance)))
			{
				e = find(link.GetLinkDocument());
				if (e != null)
				{
					Autodesk.Revit.UI.Selection.Selection.QueuePick(new Reference(link.Id, e.Id, null));
					return;
				}
			}
			throw new ArgumentException("no element " + args[0]);
		}

		/// <summary>PICKPOINT x y z (feet): the user's next click on a point.</summary>
		[ScriptLine("PICKPOINT")]
		private void PickPoint(string[] args)
		{
			double[] xyz = args.Select(a => double.Parse(a, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
			Autodesk.Revit.UI.Selection.Selection.QueuePick(new Reference(ElementId.InvalidElementId, null, new XYZ(xyz[0], xyz[1], xyz[2])));
		}
	}
}
