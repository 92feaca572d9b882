/*
 * Drives the host's web commands against a loopback portal. Serve writes a JSON configuration and
 * placeholder drawings into a temp folder, tells the host to serve them on a free port, and
 * returns the node that names the portal. A PLACE line gives the point where the host's placement
 * puts the product, and Call sends the command node and returns the answer. The tests check the
 * placed instances with their connectors and parameters, that each command gets one answer, and
 * that drawings whose local path would leave the download folder are refused.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.Revit.ResourceHandling;
using RevitHost;
using Xunit;

namespace TGADesktop.Tests
{
	public class WebImportTests
	{
		/// <summary>
		/// Revit's internal length unit is the foot, so one millimetre is 1/304.8 feet.
		/// </summary>
		private const double MM = 1 / 304.8;

		/// <summary>The address of a free port on 127.0.0.1.</summary>
		private static string Url()
		{
			// Port 0 lets the system pick a free port. The listener is stopped at once so the
			// portal can bind to that port.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return "http://127.0.0.1:" + port;
		}

		/// <summary>The host serves the configuration (uuid "p"; PORTAL in it is the portal's address) and the files from a folder; the node names the portal.</summary>
		private static string Serve(Host host, string json, params string[] files)
		{
			// Every test writes into the same root folder and overwrites files of the same name.
			string root = Path.Combine(Path.GetTempPath(), "TGADesktop.WebImportTests"), url = Url();
			// The configuration always goes under autocad/fetch/p, matching the uuid "p" that Node
			// writes.
			foreach (string file in files.Concat(new[] { "autocad/fetch/p" }))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, file)));
				// Only the configuration has real content, with PORTAL replaced by the portal's
				// URL. The drawings hold placeholder text.
				File.WriteAllText(Path.Combine(root, file), file == "autocad/fetch/p" ? json.Replace("PORTAL", url) : "placeholder drawing");
			}
			host.Lines("PORTAL " + root + " " + url.Split(':')[2]);
			return Node(url);
		}

		/// <summary>
		/// Every colon of the URL is written as ® in the node.
		/// </summary>
		private static string Node(string url) => "[]\r\nuuid:p\r\ncadPortalUrl:" + url.Replace(":", "®") + "\r\n[ENDE_]";

		/// <summary>A duct connector at x mm along X, facing away from the origin.</summary>
		private static string Connector(int x, string xAxis, string yAxis) =>
			"{\"UrsprungXYZ\": \"" + x + ":0:0\", \"XAchseXYZ\": \"" + xAxis + "\", \"YAchseXYZ\": \"" + yAxis + "\", \"RohrKanal\": \"Kanal\"}";

		private static FamilyInstance[] Placed(Host host) => new FilteredElementCollector(host.Document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToArray();

		[Fact]
		public void Export_PlacesTheProductFromTheDownloadedDrawings_WithTheTextsConnectorsAndParametersOfTheJson()
		{
			// Downloads land under linWebCmd in the temp folder. This test's folder is deleted
			// first, so the File.Exists checks below prove a fresh download.
			string local = Path.Combine(Path.GetTempPath(), "linWebCmd", "WebImportTests");
			if (Directory.Exists(local))
				Directory.Delete(local, true);
			using (Host host = HostRun.Start())
			{
				string node = Serve(host, "{\"configuration\": {\"vendorName\": \"ACME\", \"artNr\": \"DK-200\", \"shortText\": \"Damper\\nDN200\", \"longText\": \"Fire damper\", " +
					"\"connectors\": [" + Connector(-200, "0:0:1", "0:1:0") + ", " + Connector(200, "0:1:0", "0:0:1") + "], \"sharedParams\": [{\"sharedParamName\": \"LIN_VP_WIDTH\", \"value\": \"200\", \"unit\": \"1004\"}], " +
					"\"drawings\": [{\"dwg\": \"PORTAL/dwg/WebImportTests/DK/Damper.dwg\"}, {\"dwg\": \"PORTAL/dwg/WebImportTests/DK/Motor.dwg\", \"position\": {\"x\": 0, \"y\": 0, \"z\": 300}}]}}",
					"dwg/WebImportTests/DK/Damper.dwg", "dwg/WebImportTests/DK/Motor.dwg");
				// The product is placed at (10,0,0) in feet.
				host.Lines("PLACE 10 0 0");
				// drawModel's answer, when Revit's placement has finished: the product is complete.
				Assert.Equal("Success", host.Call("linWebCmd_export", node).m_strName);

				// The part of the portal path after "dwg/" is kept under linWebCmd, so
				// dwg/WebImportTests/DK/Damper.dwg lands at WebImportTests/DK/Damper.dwg.
				Assert.True(File.Exists(Path.Combine(local, "DK", "Damper.dwg")) && File.Exists(Path.Combine(local, "DK", "Motor.dwg")));
				FamilyInstance damper = Placed(host)[0], motor = Placed(host)[1];
				// The line break in the short text becomes " - ", which gives "Damper - DN200" in
				// both the family id and the parameter.
				Assert.Equal(LinFamilyId.createId("ACME", "DK-200", "Damper - DN200", "", "Damper.dwg", "", "", null, false), damper.Symbol.FamilyName);
				Assert.True(new XYZ(10, 0, 0).IsAlmostEqualTo(damper.GetTotalTransform().Origin));
				// The motor's position z of 300 is read as millimetres and added to the placement
				// point.
				Assert.True(new XYZ(10, 0, 300 * MM).IsAlmostEqualTo(motor.GetTotalTransform().Origin));
				// The JSON puts the connectors at -200 and 200 mm, yet each is expected 1 mm
				// further out, at -201 and 201 mm from the origin.
				Assert.Equal(new[] { -201.0, 201.0 }, damper.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Select(c => System.Math.Round((c.Origin.X - 10) / MM, 6)).OrderBy(x => x));
				Assert.Equal("Damper - DN200", damper.LookupParameter("LIN_SHORT_DESCRIPTION").AsString());
				Assert.Equal("Fire damper", damper.LookupParameter("LIN_LONG_DESCRIPTION").AsString());
				// The value 200 with unit 1004 arrives as 200 mm, stored as 200/304.8 internal
				// feet.
				Assert.Equal(200 * MM, damper.get_Parameter(SharedParameterTests.GuidOf("LIN_VP_WIDTH")).AsDouble(), 9);
			}
		}

		[Fact]
		public void Export_AnswersOnce_AfterThePlacement()
		{
			using (Host host = HostRun.Start())
			{
				string node = Serve(host, "{\"configuration\": {\"vendorName\": \"ACME\", \"drawings\": [{\"dwg\": \"PORTAL/dwg/WebImportTests/Once/Box.dwg\"}]}}", "dwg/WebImportTests/Once/Box.dwg");
				host.Lines("PLACE 0 0 0");
				// The answer carries the placed instance's UniqueId in its elementId attribute.
				TGADesktop.telreTor.ProNode reply = host.Call("linWebCmd_export", node);
				Assert.Equal("Success", reply.m_strName);
				Assert.Equal(Placed(host).Single().UniqueId, reply.getAttrByName("elementId").m_values[0]);
				// The next command gets its own answer.
				Assert.Equal("[]\r\n[ENDE_]", host.Tool.Call("linWebCmd_collect", "[]\r\n[ENDE_]").TrimEnd());
			}
		}

		[Fact]
		public void Export_RefusesADrawingOutsideItsFolder_AndPlacesNothingWithoutThePortal()
		{
			using (Host host = HostRun.Start())
			{
				// The portal serves the drawing (the address without ".."), but the local path would leave linWebCmd.
				string node = Serve(host, "{\"configuration\": {\"vendorName\": \"ACME\", \"drawings\": [{\"dwg\": \"PORTAL/x/../../Outside.dwg\"}]}}", "Outside.dwg");
				host.Lines("PLACE 0 0 0");
				// The refused drawing gives an answer with an empty name.
				Assert.Equal("", host.Call("linWebCmd_export", node).m_strName);
				// A node that names a port where nothing is served also gets an answer with an
				// empty name.
				Assert.Equal("", host.Call("linWebCmd_export", Node(Url())).m_strName);
				// Idle is pumped until it reports no more work, so any late placement would
				// already have happened before the empty check.
				while (host.Idle()) { }
				Assert.Empty(Placed(host));
			}
		}

		[Fact]
		public void AnnotateAndCollect_AnswerTheirEmptyNode()
		{
			// Both commands answer with the empty node they were given.
			using (Host host = HostRun.Start())
				foreach (string token in new[] { "linWebCmd_annotate", "linWebCmd_collect" })
					Assert.Equal("[]\r\n[ENDE_]", host.Tool.Call(token, "[]\r\n[ENDE_]").TrimEnd());
		}
	}
}
