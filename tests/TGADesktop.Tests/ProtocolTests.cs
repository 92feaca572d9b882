/*
 * Drives the tool's protocol calls on a fresh RevitHost test host in each test: handshake, entity
 * checks, deletion, wrapper calls by name, command batches and follow-ups. Model content is built
 * by host command lines such as ROOM and LINK. The tests then call host.Tool or host.Call and
 * check both the answer and the changed document. Messages the tool shows are collected in
 * System.Windows.MessageBox.Shown, which the tests read.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using RevitHost;
using TGADesktop.telreTor;
using Xunit;

namespace TGADesktop.Tests
{
	public class ProtocolTests
	{
		/// <summary>
		/// Lines passes a command line to the host, and the last room the collector returns is
		/// taken as the one just made.
		/// </summary>
		private static Element Room(Host host, string name, string number)
		{
			host.Lines("ROOM " + name + " " + number);
			return new FilteredElementCollector(host.Document).OfClass(typeof(Autodesk.Revit.DB.Architecture.Room)).Last();
		}

		/// <summary>
		/// Document behind the first link instance; First throws when no link exists, so call this
		/// only after a LINK line.
		/// </summary>
		private static Document Linked(Host host) => new FilteredElementCollector(host.Document).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>().First().GetLinkDocument();

		[Fact]
		public void HandshakeVersionDocumentProbeAndEntityCheck()
		{
			using (Host host = HostRun.Start())
			{
				// The handshake and version answers are fixed values of this host, and DocName
				// pairs the document title with the project information's UniqueId.
				Assert.Equal(4u, host.Tool.Begin());
				Assert.Equal(2021u, host.Tool.RevitVersion());
				Assert.Equal(new[] { host.Document.Title, host.Document.ProjectInformation.UniqueId }, host.Tool.DocName());
				Assert.Equal(1u, host.Tool.CheckWrapper("GTechGetEprops"));
				Assert.Equal(0u, host.Tool.CheckWrapper("NoSuchWrapper"));
				// An id that names no element and text that is not a number both give 0.
				Assert.Equal(0u, host.Tool.KnownEntity("42"));
				Assert.Equal(0u, host.Tool.KnownEntity("abc"));
			}
		}

		[Fact]
		public void KnownEntityIsAnElementOfTheActiveDocumentOnly()
		{
			using (Host host = HostRun.Start())
			{
				Element room = Room(host, "A", "1");
				host.Lines("LINK 100 0 0");
				// The link holds the room's id too, and its radiator's id only the link holds.
				Assert.NotNull(Linked(host).GetElement(room.Id));
				ElementId linkedOnly = new FilteredElementCollector(Linked(host)).OfClass(typeof(FamilyInstance)).First().Id;
				Assert.Null(host.Document.GetElement(linkedOnly));
				// KnownEntity answers 1 only for elements of the active document. The link-only id
				// gives 0 although the link holds it, the room gives 0 once deleted, and the link
				// instance itself counts.
				Assert.Equal(1u, host.Tool.KnownEntity(room.Id.ToString()));
				Assert.Equal(0u, host.Tool.KnownEntity(linkedOnly.ToString()));
				Assert.True(host.Tool.Delete(room.Id.ToString()));
				Assert.Equal(0u, host.Tool.KnownEntity(room.Id.ToString()));
				ElementId link = new FilteredElementCollector(host.Document).OfClass(typeof(RevitLinkInstance)).First().Id;
				Assert.Equal(1u, host.Tool.KnownEntity(link.ToString()));
				// With no active UI document there is no document to look in, so even the link
				// instance gives 0.
				host.UiApp.ActiveUIDocument = null;
				Assert.Equal(0u, host.Tool.KnownEntity(link.ToString()));
			}
		}

		[Fact]
		public void UnknownCodeShowsMessageLogsAndStillSignalsDone()
		{
			using (Host host = HostRun.Start())
			{
				// An unknown command code still returns true and sends no reply; the message is
				// shown and also written to the log file under the temp folder.
				Assert.True(host.Tool.Send(77));
				Assert.False(host.Tool.HasReply);
				string msg = "handleCmd(77) - Nicht implementierter Schnittstellenbefehl";
				Assert.Contains(msg, System.Windows.MessageBox.Shown);
				Assert.Contains(msg, File.ReadAllText(Path.GetTempPath() + @"pelriVio\log_revitConn.txt"));
			}
		}

		[Fact]
		public void DeleteByIdAndByUniqueIdAndUnknownIdGivesMessage()
		{
			using (Host host = HostRun.Start())
			{
				Element a = Room(host, "A", "1"), b = Room(host, "B", "2");
				// Delete takes either a numeric id or a UniqueId followed by |-separated extra
				// text, as with b.UniqueId + "|handle#x".
				Assert.True(host.Tool.Delete(a.Id.ToString()));
				Assert.True(host.Tool.Delete(b.UniqueId + "|handle#x"));
				Assert.Null(host.Document.GetElement(a.Id));
				Assert.Null(host.Document.GetElement(b.Id));
				Assert.Empty(System.Windows.MessageBox.Shown);

				// An id that names no element still returns true; the failure is reported only by
				// a message.
				Assert.True(host.Tool.Delete("999"));
				Assert.Contains("Löschen von Instanz 999 fehlgeschlagen - Element nicht gefunden", System.Windows.MessageBox.Shown);
			}
		}

		[Fact]
		public void CallRegisteredWrappersAndUnknownToken()
		{
			using (Host host = HostRun.Start())
			{
				// "[]\r\n[ENDE_]" is an unnamed node with no attributes, the argument for wrappers
				// that need none.
				ProNode settings = host.Call("GTechGetDesktopSettings", "[]\r\n[ENDE_]");
				Assert.Equal("0", settings.getStrAttrValue("MASSSTAB"));
				Assert.Equal("1", settings.getStrAttrValue("ZEICHNUNGSEINHEIT"));
				Assert.Equal("eOk", host.Call("GTechGetEprops", "[]\r\n[ENDE_]").getStrAttrValue("RetCode"));

				// An unregistered name gives null from Tool.Call plus a message, not an exception.
				Assert.Null(host.Tool.Call("NoSuchWrapper", "[]\r\n[ENDE_]"));
				Assert.Contains("CallWrapper( NoSuchWrapper ), kein Handler", System.Windows.MessageBox.Shown);
			}
		}

		[Fact]
		public void RoomLabelsWriteTheAttributesAndRefuseMissingOrUnknownIds()
		{
			using (Host host = HostRun.Start())
			{
				Element room = Room(host, "Office", "101");
				host.Lines("LINK 100 0 0");
				// The argument names the room by ElementId and lists the parameters to set in an
				// Attributes child. Name sets the room name, which Revit reads back with the
				// number appended, so "Lab" becomes "Lab 101".
				string node = "[]\r\nElementId:{0}\r\n[Attributes]\r\nComments:{1}\r\nName:Lab\r\n[ENDE_Attributes]\r\n[ENDE_]";
				Assert.Equal("OK", host.Call("GTechRoomLabel", string.Format(node, room.Id, "north")).getStrAttrValue("RetCode"));
				Assert.Equal("north", room.LookupParameter("Comments").AsString());
				Assert.Equal("Lab 101", room.Name);
				// The update wrapper is given the UniqueId instead of the numeric id and finds the
				// same room.
				Assert.Equal("OK", host.Call("GTechUpdateRoomLabel", string.Format(node, room.UniqueId, "south")).getStrAttrValue("RetCode"));
				Assert.Equal("south", room.LookupParameter("Comments").AsString());
				// The link holds the room's id too: its element's UniqueId names no room of the active document.
				Assert.Equal("Error", host.Call("GTechRoomLabel", string.Format(node, Linked(host).GetElement(room.Id).UniqueId, "x")).getStrAttrValue("RetCode"));
				// The refused call left the value of the last successful write in place.
				Assert.Equal("south", room.LookupParameter("Comments").AsString());

				// A call without an ElementId attribute answers Error, and so does one whose id
				// names no element.
				Assert.Equal("Error", host.Call("GTechRoomLabel", "[]\r\n[Attributes]\r\nComments:x\r\n[ENDE_Attributes]\r\n[ENDE_]").getStrAttrValue("RetCode"));
				Assert.Equal("Error", host.Call("GTechRoomLabel", string.Format(node, "777", "x")).getStrAttrValue("RetCode"));
				// A parameter the room does not have.
				Assert.Equal("Error", host.Call("GTechRoomLabel", string.Format(node.Replace("Comments", "NoSuchParameter"), room.Id, "x")).getStrAttrValue("RetCode"));
			}
		}

		[Fact]
		public void UpdateHandleMapMapsIdsToUniqueIdsAndRefusesOtherProjects()
		{
			using (Host host = HostRun.Start())
			{
				Element a = Room(host, "A", "1"), b = Room(host, "B", "2");
				string project = host.Document.ProjectInformation.UniqueId;
				// Each attribute holds a key and a value, and ids in the value are replaced by
				// UniqueIds. Drawing is checked against the project's UniqueId and, when it
				// matches, gains a further value "1".
				string node = "[DwgHdlMap]\r\nDrawing:m:" + project + "\r\n" +
					"H1:k1:" + a.Id + "\r\n" +
					"EH2D:k2:" + a.Id + "|x|" + b.Id + "|yi\r\n" +
					"EH3D:k3:" + a.Id + "#Foo|" + a.Id + "-" + b.Id + "-7\r\n" +
					"EH3D:k4:" + b.Id + "#Bar\r\n" +
					"EH2D:k5:" + a.Id + "|x|999|y\r\n" +
					"Other:k6:text\r\n" +
					"[ENDE_DwgHdlMap]";
				ProNode map = host.Call("UpdateHandleMap", node);
				Assert.Equal("DwgHdlMap", map.m_strName);
				Assert.Equal(new object[] { "m", project, "1" }, map.getAttrByName("Drawing").values.ToArray());
				Assert.Equal(new object[] { "k1", a.UniqueId }, map.getAttrByName("H1").values.ToArray());
				Assert.Equal(new object[] { "k2", a.UniqueId + "|x|" + b.UniqueId + "|yi" }, map.getAttrByName("EH2D").values.ToArray());
				ProNodeAttr eh3d = map.getAttrByName("EH3D");
				// In EH3D values the text after # is kept, and the dashes between ids become =.
				// The trailing 7 is passed through unchanged.
				Assert.Equal(new object[] { "k3", a.UniqueId + "#Foo|" + a.UniqueId + "=" + b.UniqueId + "=7" }, eh3d.values.ToArray());
				// findAttr with a starting attribute finds the next attribute of that name after
				// it.
				Assert.Equal(new object[] { "k4", b.UniqueId + "#Bar" }, map.findAttr("EH3D", eh3d).values.ToArray());
				// Values that map to nothing are left out; an attribute that no mapping is meant for is passed on as given.
				Assert.Single(map.m_attrs, x => x.Name == "EH2D");
				Assert.Equal(new object[] { "k6", "text" }, map.getAttrByName("Other").values.ToArray());

				// A Drawing that names another project turns the whole answer into a node named
				// Failure.
				Assert.Equal("Failure", host.Call("UpdateHandleMap", node.Replace(project, "another-project")).m_strName);
			}
		}

		[Fact]
		public void CommandBatchRunsCallsInOneGroupAndMarksAFailingCall()
		{
			using (Host host = HostRun.Start())
			{
				Element room = Room(host, "Office", "101");
				// A batch node holds one child per call, named after the wrapper, and each child
				// wraps that call's argument node.
				string batch = "[Batch]\r\n[GTechRoomLabel]\r\n[]\r\nElementId:" + room.Id + "\r\n[Attributes]\r\nComments:c1\r\n[ENDE_Attributes]\r\n[ENDE_]\r\n[ENDE_GTechRoomLabel]\r\n" +
					"[GTechGetEprops]\r\n[]\r\n[ENDE_]\r\n[ENDE_GTechGetEprops]\r\n[ENDE_Batch]";
				ProNode result = host.Call("ProcessCommandBatch", batch);
				Assert.Equal("Success", result.m_strName);
				// The answer holds one reply per call, in the order of the calls.
				Assert.Equal(new[] { "OK", "eOk" }, result.children.Select(c => c.getStrAttrValue("RetCode")));
				Assert.Equal("c1", room.LookupParameter("Comments").AsString());

				// UpdateHandleMap on a node without attributes throws.
				ProNode failed = host.Call("ProcessCommandBatch", batch.Replace("[GTechGetEprops]\r\n[]", "[UpdateHandleMap]\r\n[DwgHdlMap]").Replace("[ENDE_GTechGetEprops]", "[ENDE_UpdateHandleMap]"));
				Assert.Equal("Failure", failed.m_strName);
				// The first reply is the unnamed room label answer. The throwing call yields a
				// child named Failure and makes the whole batch Failure.
				Assert.Equal(new[] { "", "Failure" }, failed.children.Select(c => c.m_strName));
			}
		}

		[Fact]
		public void AFollowUpAnswersTheNextCallInPlaceOfItsWrapper()
		{
			using (Host host = HostRun.Start())
			{
				// The follow-up answers only the next call; the call after it runs GTechGetEprops
				// again.
				CmdHandler.registerAsyncFollowupFunction(() => new ProNode("FollowUp"));
				Assert.Equal("FollowUp", host.Call("GTechGetEprops", "[]\r\n[ENDE_]").m_strName);
				Assert.Equal("eOk", host.Call("GTechGetEprops", "[]\r\n[ENDE_]").getStrAttrValue("RetCode"));
			}
		}
	}
}
