/*
 * Drives the add-in's element commands through a started host: select, distance, show, zoom,
 * radiator coordinate system, handle map and delete. Each test scripts the host with lines such as
 * WALL, LINK or PICK, sends a command token with a bracketed node, and checks the reply's RetCode
 * or name. It also checks the document, selection and highlights the command leaves. Several tests
 * make an active-document element and a linked one share an id, to see which document a command
 * searches. A raw reply of "0" marks a command that found nothing or was cancelled, and the Call
 * extension turns it into null.
 */
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.DB.Structure;
using pelriVio.UtilsMirror.Revit;
using pelriVio.UtilsMirror.Revit.Views;
using RevitHost;
using TGADesktop.telreTor;
using Xunit;

namespace TGADesktop.Tests
{
	public class ElementCommandTests
	{
		/// <summary>
		/// Takes the first element of class T in the document; First throws when there is none, so
		/// a missing WALL or LINK line fails the test here.
		/// </summary>
		private static T First<T>(Document doc) => new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().First();

		/// <summary>
		/// The document behind the first link instance, which is the model placed by a LINK line.
		/// </summary>
		private static Document Linked(Host host) => First<RevitLinkInstance>(host.Document).GetLinkDocument();

		/// <summary>
		/// Builds a node with no attributes, so the argument travels as the node's name:
		/// Node("999") gives "[999]\r\n[ENDE_999]".
		/// </summary>
		private static string Node(string name) => "[" + name + "]\r\n[ENDE_" + name + "]";

		/// <summary>
		/// Call gives null for a "0" reply, so the ?. yields a null RetCode then instead of
		/// throwing.
		/// </summary>
		private static string RetCode(Host host, string token, string name) => host.Call(token, Node(name))?.getStrAttrValue("RetCode");

		/// <summary>
		/// Collects the active DirectContext3D servers that are the add-in's DrawingServer, which
		/// are the highlights currently drawn.
		/// </summary>
		private static DrawingServer[] Highlights()
		{
			var service = (MultiServerService)ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.DirectContext3DService);
			return service.GetActiveServerIds().Select(service.GetServer).OfType<DrawingServer>().ToArray();
		}

		[Fact]
		public void SelectAnswersThePickedElementOrTheOneInsideAPickedLinkAndNothingOnCancel()
		{
			using (Host host = HostRun.Start())
			{
				// The link sits 100 along X, and its document holds its own wall besides the one
				// this line draws.
				host.Lines("LINK 100 0 0\nWALL 0 0 10 0");
				Wall wall = First<Wall>(host.Document), linkedWall = First<Wall>(Linked(host));
				// Scripts the pick the select command receives: the active wall's id, which is
				// answered with its UniqueId.
				host.Lines("PICK " + wall.Id);
				Assert.Equal(wall.UniqueId, RetCode(host, "GTechSelectElement", ""));
				// The user clicks the link, then the wall inside it.
				host.Lines("PICK " + linkedWall.UniqueId + "\nPICK " + linkedWall.UniqueId);
				Assert.Equal(linkedWall.UniqueId, RetCode(host, "GTechSelectElement", ""));
				// No pick is left scripted, so the pick ends without an element and the tool's raw
				// reply is "0" rather than a node.
				Assert.Equal("0", host.Tool.Call("GTechSelectElement", Node("")));
			}
		}

		[Fact]
		public void DistanceOfTwoPickedPointsInMetresAndACancelledPickShowsTheMessage()
		{
			using (Host host = HostRun.Start())
			{
				// The Prompts attribute carries the two prompt texts, one for each point.
				string node = "[]\r\nPrompts:first:second\r\n[ENDE_]";
				// The points differ only in Z, by 6.5616797900262 feet, which is 2 m at 0.3048 m
				// per foot; the command answers in metres.
				host.Lines("PICKPOINT 1 1 0\nPICKPOINT 1 1 6.5616797900262");
				Assert.Equal(2.0, double.Parse(host.Call("GTechGetDistance", node).getStrAttrValue("RetCode")), 9);
				// Only one point is scripted, so the second pick fails, the reply is "0" and the
				// abort message lands in MessageBox.Shown, which HostRun.Start cleared.
				host.Lines("PICKPOINT 1 1 0");
				Assert.Equal("0", host.Tool.Call("GTechGetDistance", node));
				Assert.Equal(new[] { "The user aborted the pick operation." }, System.Windows.MessageBox.Shown);
			}
		}

		[Fact]
		public void ShowSelectsAnActiveElementAndDrawsALinkedOneWhereTheLinkPlacesIt()
		{
			using (Host host = HostRun.Start())
			{
				// Wall first, then link: this order gives the active wall and the wall inside the
				// link the same id.
				host.Lines("WALL 0 0 10 0\nLINK 100 0 0");
				Document linked = Linked(host);
				Element linkedWall = First<Wall>(linked), link = First<RevitLinkInstance>(host.Document), wall = First<Wall>(host.Document);
				// The active document holds the linked wall's id too (its own wall): the wall found in the link is drawn, with the link's transform.
				Assert.Equal(wall.Id, linkedWall.Id);
				// The link is selected first so the test can see whether showing an element
				// changes the selection.
				host.UiApp.ActiveUIDocument.Selection.SetElementIds(new[] { link.Id });
				// The UniqueId with the "|7#k" suffixes still finds the wall in the link; it is
				// drawn as one highlight, not selected.
				Assert.Equal("OK", RetCode(host, "GTechShowElements", linkedWall.UniqueId + "|7#k"));
				DrawingServer server = Highlights().Single();
				Assert.Same(host.Document, server.Document);
				// The drawn geometry is held in the private meshProvider_ field, which is read by
				// reflection.
				var geometry = (FacetGeometryElement)typeof(DrawingServer).GetField("meshProvider_", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
				Assert.Same(linkedWall, geometry.Element);
				XYZ[] vertices = geometry.Faces.SelectMany(f => f.Mesh.Vertices).ToArray();
				// The wall runs from 0 to 10 in X in the link, and the link's offset of 100 puts
				// the drawing at 100..110.
				Assert.Equal(100, vertices.Min(v => v.X), 9);
				Assert.Equal(110, vertices.Max(v => v.X), 9);
				// The box handed to Revit encloses the wall where it is drawn.
				Outline box = server.GetBoundingBox(null);
				Assert.Equal(vertices.Min(v => v.X), box.MinimumPoint.X, 9);
				Assert.Equal(vertices.Max(v => v.X), box.MaximumPoint.X, 9);
				// Drawn: the selection is left as it was.
				Assert.Equal(new[] { link.Id }, host.UiApp.ActiveUIDocument.Selection.GetElementIds());

				// The linked radiator has no geometry to draw: OK, the highlight before goes.
				Assert.Equal("OK", RetCode(host, "GTechShowElements", First<FamilyInstance>(linked).UniqueId));
				// There is nothing to draw, so the earlier highlight is removed and no new server
				// is registered.
				Assert.Empty(Highlights());
				Assert.Equal(new[] { link.Id }, host.UiApp.ActiveUIDocument.Selection.GetElementIds());
				// An active-document id with a "#x" suffix is selected rather than drawn, and it
				// replaces the link in the selection.
				Assert.Equal("OK", RetCode(host, "GTechShowElements", wall.Id + "#x"));
				Assert.Equal(new[] { wall.Id }, host.UiApp.ActiveUIDocument.Selection.GetElementIds());

				// The id 999 is unknown, so the raw reply is "0".
				Assert.Equal("0", host.Tool.Call("GTechShowElements", Node("999")));
			}
		}

		[Fact]
		public void ZoomShowsAnActiveElementAndAnswersOkWithoutZoomForALinkedOne()
		{
			using (Host host = HostRun.Start())
			{
				host.Lines("LINK 100 0 0");
				Element link = First<RevitLinkInstance>(host.Document);
				// An active element, here the link itself given with a "|x" suffix, is shown, so
				// ShownElementIds holds just its id.
				Assert.Equal("OK", RetCode(host, "GTechZoomElements", link.UniqueId + "|x"));
				Assert.Equal(new[] { link.Id }, host.UiApp.ActiveUIDocument.ShownElementIds);
				// An element found only in the link answers OK but leaves ShownElementIds as the
				// previous zoom set it.
				Assert.Equal("OK", RetCode(host, "GTechZoomElements", First<Wall>(Linked(host)).UniqueId));
				Assert.Equal(new[] { link.Id }, host.UiApp.ActiveUIDocument.ShownElementIds);
				Assert.Equal("0", host.Tool.Call("GTechZoomElements", Node("999")));
			}
		}

		[Fact]
		public void RadiatorCoordSysForAWallHostedFamilyInstanceOnly()
		{
			using (Host host = HostRun.Start())
			{
				host.Lines("WALL 0 0 10 0");
				// The WALL line also places one family instance hosted by that wall, and the test
				// uses it as the radiator.
				FamilyInstance radiator = First<FamilyInstance>(host.Document);
				ProNode reply = host.Call("GTechRadiatorCoordSys", Node(radiator.Id.ToString()));
				// A hosted instance gets an unnamed node instead of "Failure", and COORD_SYS reads
				// as an empty string.
				Assert.Equal("", reply.m_strName);
				Assert.Equal("", reply.getStrAttrValue("COORD_SYS"));
				// A wall is not a family instance, so the answer is Failure.
				Assert.Equal("Failure", host.Call("GTechRadiatorCoordSys", Node(First<Wall>(host.Document).Id.ToString())).m_strName);
				using (var t = new Transaction(host.Document, "unhosted"))
				{
					t.Start();
					// A new instance of the same symbol placed at the origin with no host.
					radiator = host.Document.Create.NewFamilyInstance(XYZ.Zero, radiator.Symbol, StructuralType.NonStructural);
					t.Commit();
				}
				// It is addressed by UniqueId this time instead of by id; without a host it fails.
				Assert.Equal("Failure", host.Call("GTechRadiatorCoordSys", Node(radiator.UniqueId)).m_strName);
			}
		}

		[Fact]
		public void HandleMapFindsAnIdOnlyALinkHoldsAndDeleteOnlyTheActiveDocumentsElements()
		{
			using (Host host = HostRun.Start())
			{
				host.Lines("LINK 100 0 0");
				Document linked = Linked(host);
				Element linkedWall = First<Wall>(linked), linkType = First<RevitLinkType>(host.Document), linkedFamily = First<Family>(linked);
				// 300002 is the link's type in the active document and the radiator family in the link.
				Assert.Equal(linkType.Id, linkedFamily.Id);
				// Each handle line is name:key:id, and the reply keeps the key but replaces the id
				// with the UniqueId of the element found.
				string node = "[DwgHdlMap]\r\nDrawing:m:" + host.Document.ProjectInformation.UniqueId + "\r\nH1:k1:" + linkedWall.Id + "\r\nH2:k2:" + linkType.Id + "\r\n[ENDE_DwgHdlMap]";
				ProNode map = host.Call("UpdateHandleMap", node);
				// The wall's id exists only in the link, so the link is searched and its wall's
				// UniqueId comes back.
				Assert.Equal(new object[] { "k1", linkedWall.UniqueId }, map.getAttrByName("H1").values.ToArray());
				// The shared id resolves in the active document first, so the link type is chosen
				// over the linked family.
				Assert.Equal(new object[] { "k2", linkType.UniqueId }, map.getAttrByName("H2").values.ToArray());

				// Elements of the link are not looked for: nothing is deleted, though the active document holds the family's id.
				Assert.True(host.Tool.Delete(linkedWall.Id.ToString()));
				Assert.True(host.Tool.Delete(linkedFamily.UniqueId));
				Assert.Equal(new[] { linkedWall.Id.ToString(), linkedFamily.UniqueId }.Select(id => "Löschen von Instanz " + id + " fehlgeschlagen - Element nicht gefunden"), System.Windows.MessageBox.Shown);
				Assert.NotNull(linked.GetElement(linkedWall.Id));
				Assert.NotNull(host.Document.GetElement(linkType.Id));
				// The link type is found in the active document and deleted, while the linked
				// family with the same id stays.
				Assert.True(host.Tool.Delete(linkType.Id.ToString()));
				Assert.Null(host.Document.GetElement(linkType.Id));
				Assert.NotNull(linked.GetElement(linkType.Id));
			}
		}
	}
}
