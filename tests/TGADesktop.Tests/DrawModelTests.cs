/*
 * Tests run the add-in's drawModel and GatherMaterial calls against a fresh host for each test.
 * Helpers write placeholder drawing and family files to a temp folder and build the bracketed
 * product text that the calls take. Before each call, host lines such as PLACE, PICK, ACCESSORY
 * and FAMILYDOC set up the clicks, picks and existing elements the call meets. The assertions then
 * read the placed instances back through the reply's elementId attributes. They check position,
 * connectors, stored data, family reuse, or the refusal message and the "Failure" reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.Revit.DataStorage;
using pelriVio.UtilsMirror.Revit.ResourceHandling;
using RevitHost;
using TGADesktop.telreTor;
using Xunit;

namespace TGADesktop.Tests
{
	public class DrawModelTests
	{
		/// <summary>
		/// Feet per millimetre: Revit lengths are in feet and a foot is 304.8 mm, so 200 * MM is
		/// 200 mm, about 0.656 ft.
		/// </summary>
		private const double MM = 1 / 304.8;

		/// <summary>The drawings and family files the products name ("//" makes a path valid for the add-in).</summary>
		internal static string TempFile(string name, string text = "placeholder drawing")
		{
			// The name may hold a subfolder, such as Path.Combine("2021", "Valve.rfa"), which
			// CreateDirectory makes. The file is rewritten on each call, so tests that use the
			// same name share one path.
			string path = Path.Combine(Path.GetTempPath(), "TGADesktop.DrawModelTests", name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return Path.GetDirectoryName(path) + "//" + Path.GetFileName(path);
		}

		/// <summary>
		/// Lines are joined with CRLF, and nested blocks such as metadata or a connector are passed
		/// as a single string that carries its own CRLFs.
		/// </summary>
		internal static string Node(params string[] lines) => "[Product]\r\n" + string.Join("\r\n", lines) + "\r\n[ENDE_Product]";

		/// <summary>
		/// The origin is x mm along X. The axes are "x:y:z" text, nr becomes Switch-Punkt-Nr, and
		/// kind fills RohrKanal (the heating test passes "Rohr").
		/// </summary>
		internal static string Connector(int nr, int x, string xAxis, string yAxis, string kind = "Kanal") =>
			"[Anschluss]\r\nRohrKanal:" + kind + "\r\nForm:Rund\r\nNenndurchmesser:200\r\nUrsprungXYZ:" + x + ":0:0\r\nXAchseXYZ:" + xAxis +
			"\r\nYAchseXYZ:" + yAxis + "\r\nSwitch-Punkt-Nr:" + nr + "\r\n[ENDE_Anschluss]";

		/// <summary>A damper from two drawings, its connectors at -200 and +200 mm along X facing out.</summary>
		private static string[] Damper(params string[] more) => new[] { "HstName:ACME", "Artikelnummer:DK-200", "Kurztext:Damper DN200",
			"RevitFamilyCategory:DuctAccessory", "FullDwgPath:" + TempFile("Damper.dwg"), "FullDwgPathEinfach:" + TempFile("Damper_simple.dwg"),
			Connector(1, -200, "0:0:1", "0:1:0"), Connector(2, 200, "0:1:0", "0:0:1") }.Concat(more).ToArray();

		/// <summary>
		/// Every element of class T in the host's document, found through a class filter.
		/// </summary>
		private static List<T> All<T>(Host host) => new FilteredElementCollector(host.Document).OfClass(typeof(T)).Cast<T>().ToList();

		/// <summary>
		/// Reads the first value of each "elementId" attribute as a string id and looks up the
		/// element; the cast throws if that element is not a FamilyInstance.
		/// </summary>
		private static List<FamilyInstance> Placed(Host host, ProNode reply) =>
			reply.m_attrs.Where(a => a.m_strName == "elementId").Select(a => (FamilyInstance)host.Document.GetElement((string)a.m_values[0])).ToList();

		/// <summary>
		/// Rounding to 9 decimals keeps floating noise from breaking the equality of the sorted
		/// arrays.
		/// </summary>
		private static double[] Sorted(params double[] xs) => xs.Select(x => Math.Round(x, 9)).OrderBy(x => x).ToArray();

		/// <summary>
		/// Tolerance is 1e-6 ft, and the failure message prints both points.
		/// </summary>
		private static void AssertAt(XYZ expected, XYZ actual) => Assert.True(expected.IsAlmostEqualTo(actual, 1e-6), expected + " != " + actual);

		[Fact]
		public void PlacesAProductMadeFromDrawings_ThroughRevitsPlacement_AndReusesItsFamily()
		{
			using (Host host = HostRun.Start())
			{
				var lines = new List<ModelLine>();
				// Subscribed before the call, because the lines are added while drawModel runs.
				host.Application.DocumentChanged += (s, e) => lines.AddRange(e.GetAddedElementIds().Select(e.GetDocument().GetElement).OfType<ModelLine>());
				host.Lines("PLACE 10 0 0");
				// The metadata sets LIN_VP_WIDTH to 200 and the extended data sets Series to DK;
				// both are checked after placement.
				ProNode reply = host.Call("drawModel", Node(Damper("[Metadata]\r\n[Attributes]\r\n" + MetadataTests.Param("LIN_VP_WIDTH", "200", "1004") +
					"[ENDE_Attributes]\r\n[ENDE_Metadata]", "[ExtendedData]\r\n[Item]\r\nKey:Series\r\nValue:DK\r\n[ENDE_Item]\r\n[ENDE_ExtendedData]")));

				Assert.Equal("Success", reply.m_strName);
				FamilyInstance damper = Placed(host, reply).Single();
				// The family name is the id built from manufacturer, article number, short text
				// and the two drawing file names, without their folders.
				Assert.Equal(LinFamilyId.createId("ACME", "DK-200", "Damper DN200", "", "Damper.dwg", "", "Damper_simple.dwg", null, false), damper.Symbol.FamilyName);
				AssertAt(new XYZ(10, 0, 0), damper.GetTotalTransform().Origin);
				// The connectors sit on the outer face of the 1 mm disk each is made on.
				Connector[] connectors = damper.MEPModel.ConnectorManager.Connectors.OrderBy(c => c.Origin.X).ToArray();
				// 10 ft minus 201 mm is 10 - 0.65945, about 9.34055 ft.
				AssertAt(new XYZ(10 - 201 * MM, 0, 0), connectors[0].Origin);
				// The first connector, on the -X side, faces outward along -X.
				AssertAt(-XYZ.BasisX, connectors[0].CoordinateSystem.BasisZ);
				AssertAt(new XYZ(10 + 201 * MM, 0, 0), connectors[1].Origin);
				// A connector given as "Kanal" comes out in the HVAC domain.
				Assert.Equal(Domain.DomainHvac, connectors[1].Domain);
				// Each connector is joined to the drawing's box (a 1 ft cube around the origin) by a line.
				Assert.Equal(Sorted(-0.5, 0.5), Sorted(lines.Select(l => l.GeometryCurve.GetEndPoint(0).X).ToArray()));
				// These X values are not shifted by the 10 ft placement, so the lines are in the
				// drawing's own coordinates. They end at ±200 mm, the connector origins before the
				// 1 mm disk.
				Assert.Equal(Sorted(-200 * MM, 200 * MM), Sorted(lines.Select(l => l.GeometryCurve.GetEndPoint(1).X).ToArray()));

				// The instance keeps the product text under ProductData, while Series is stored on
				// the family type.
				Assert.Contains("Artikelnummer:DK-200", ExtensibleStorageManager.getStringFromElement(host.Document, damper.Id, "ProductData"));
				Assert.Equal("DK", ExtensibleStorageManager.getStringFromElement(host.Document, damper.Symbol.Id, "Series"));
				// The metadata width of 200 arrives as 200 mm in feet, compared to 9 digits.
				Assert.Equal(200 * MM, damper.get_Parameter(SharedParameterTests.GuidOf("LIN_VP_WIDTH")).AsDouble(), 9);
				Assert.Equal("ACME", damper.get_Parameter(SharedParameterTests.GuidOf("LIN_MANUFACTURER")).AsString());

				// The same product without its metadata blocks gives the same family id, so the
				// existing type is used again and no second Family is loaded.
				host.Lines("PLACE 20 0 0");
				FamilyInstance again = Placed(host, host.Call("drawModel", Node(Damper()))).Single();
				Assert.Same(damper.Symbol, again.Symbol);
				Assert.Single(All<Family>(host));
			}
		}

		[Fact]
		public void PlacesASingleConnectorDamper_InLowDetailOnly()
		{
			using (Host host = HostRun.Start())
			{
				host.Lines("PLACE 10 0 0");
				ProNode reply = host.Call("drawModel", Node("HstName:ACME", "Artikelnummer:KL-1", "Kurztext:Damper blade", "RevitFamilyCategory:DuctAccessoryKlappe",
					"geometryLowDetailOnly:true", "FullDwgPath:" + TempFile("Damper.dwg"), "FullDwgPathEinfach:" + TempFile("Damper_simple.dwg"), Connector(1, 0, "1:0:0", "0:1:0")));

				// No message box means placement went through without a warning for the single
				// connector.
				Assert.Empty(System.Windows.MessageBox.Shown);
				// The connector's normal (X axis × Y axis) is turned to -Z.
				AssertAt(-XYZ.BasisZ, Placed(host, reply).Single().MEPModel.ConnectorManager.Connectors.Single().CoordinateSystem.BasisZ);
			}
		}

		[Fact]
		public void PlacesAHeatingProduct_WhoseTwoConnectorsAreNotNumbered1And2()
		{
			using (Host host = HostRun.Start())
			{
				host.Lines("PLACE 0 5 0");
				ProNode reply = host.Call("drawModel", Node("HstName:ACME", "Artikelnummer:HV-1", "Kurztext:Valve", "TecInsNameHz:H_14", "FullDwgPath:" + TempFile("Damper.dwg"),
					Connector(3, -200, "0:0:1", "0:1:0", "Rohr"), Connector(4, 200, "0:1:0", "0:0:1", "Rohr")));

				// The "?." lets a null reply fail this assertion instead of throwing a
				// NullReferenceException.
				Assert.Equal("Success", reply?.m_strName);
				// Both connectors are kept, although they are numbered 3 and 4.
				Assert.Equal(2, Placed(host, reply).Single().MEPModel.ConnectorManager.Connectors.Size);
			}
		}

		[Fact]
		public void PlacesAReadyFamily_TheVersionSubfolderFirst_AndFailsWithoutTheFile()
		{
			using (Host host = HostRun.Start())
			{
				string valve = TempFile("Valve.rfa", "REVIT FAMILY (stand-in)\nCATEGORY\tOST_MechanicalEquipment\nTYPE\tDN50\n");
				// The subfolder copy differs only in category, so the PipeAccessory category
				// checked below shows that the "2021" file was loaded in place of the top-level
				// one.
				TempFile(Path.Combine("2021", "Valve.rfa"), "REVIT FAMILY (stand-in)\nCATEGORY\tOST_PipeAccessory\nTYPE\tDN50\n");
				host.Lines("PLACE 1 2 3");
				ProNode reply = host.Call("drawModel", Node("HstName:ACME", "FullRfaPath:" + valve, "RfaName:Valve", "RfaType:DN50", "RfaFindFamilyForRunningInstance:true"));

				FamilyInstance placed = Placed(host, reply).Single();
				Assert.Equal("DN50", placed.Symbol.Name);
				Assert.Equal(new ElementId(BuiltInCategory.OST_PipeAccessory), placed.Category.Id);
				AssertAt(new XYZ(1, 2, 3), placed.GetTotalTransform().Origin);

				// A missing file ends the call with "Failure"; since it is the only message shown,
				// the successful call before it showed none.
				Assert.Equal("Failure", host.Call("drawModel", Node("FullRfaPath:" + valve.Replace("Valve", "Missing"), "RfaType:DN50")).m_strName);
				Assert.Equal("Family Symbol could not be loaded.", System.Windows.MessageBox.Shown.Single());
			}
		}

		[Fact]
		public void MultipleInsertions_EachWithItsAttachedPartAtItsTranslation()
		{
			using (Host host = HostRun.Start())
			{
				// Two PLACE lines serve the two insertions that multipleInsertions allows.
				host.Lines("PLACE 0 10 0\nPLACE 5 10 0");
				ProNode reply = host.Call("drawModel", Node("HstName:ACME", "Artikelnummer:FL-1", "Kurztext:Flange", "FullDwgPathEinfach:" + TempFile("Flange.dwg"),
					"multipleInsertions:true", "[DtAnbauteilData]\r\nArtikelnummer:FL-1-B\r\nKurztext:Bolts\r\nFullDwgPathEinfach:" + TempFile("Bolts.dwg") +
					"\r\nAttachTranslation:0:0:300\r\n[ENDE_DtAnbauteilData]"));

				List<FamilyInstance> flanges = Placed(host, reply);
				Assert.Equal(2, flanges.Count);
				// The bolts are every family instance that is not a flange, so the attached parts
				// come from the DtAnbauteilData block.
				List<FamilyInstance> bolts = All<FamilyInstance>(host).Except(flanges).ToList();
				Assert.Equal(2, bolts.Count);
				Assert.All(bolts, b => Assert.Equal("FL-1-B", b.LookupParameter("LIN_ARTICLE_NUMBER").AsString()));
				// Pairs flanges and bolts by index: each bolt sits 300 mm above its flange,
				// following AttachTranslation 0:0:300.
				for (int i = 0; i < 2; i++)
					AssertAt(flanges[i].GetTotalTransform().Origin + new XYZ(0, 0, 300 * MM), bolts[i].GetTotalTransform().Origin);
			}
		}

		[Fact]
		public void WithoutRevitsPlacementType_TheUserPlacesThroughThePrompt()
		{
			// As if RevitFramework were not loaded: the add-in has looked for it and found no placement type.
			Type createSimilar = Type.GetType("TGADesktop.ModelCreator.CreateSimilarInterface, TGADesktop");
			FieldInfo[] fields = { createSimilar.GetField("loaded", BindingFlags.Static | BindingFlags.NonPublic), createSimilar.GetField("createSimilarMethod", BindingFlags.Static | BindingFlags.NonPublic) };
			object[] saved = fields.Select(f => f.GetValue(null)).ToArray();
			// Setting loaded to true with a null method makes the lookup count as done and empty.
			// The finally block puts back the saved static values for other tests.
			fields[0].SetValue(null, true);
			fields[1].SetValue(null, null);
			try
			{
				using (Host host = HostRun.Start())
				{
					host.Lines("PLACE 7 0 0");
					FamilyInstance placed = Placed(host, host.Call("drawModel", Node("HstName:ACME", "FullDwgPath:" + TempFile("Damper.dwg")))).Single();
					// Placement through the prompt still lands at the PLACE point.
					AssertAt(new XYZ(7, 0, 0), placed.GetTotalTransform().Origin);
				}
			}
			finally
			{
				fields[0].SetValue(null, saved[0]);
				fields[1].SetValue(null, saved[1]);
			}
		}

		[Fact]
		public void Replace_TheNewFamilyTakesThePickedAccessorysPlace_OtherElementsAreRefused()
		{
			using (Host host = HostRun.Start())
			{
				host.Lines("ACCESSORY Duct 0 20 0");
				FamilyInstance old = All<FamilyInstance>(host).Single();
				host.Lines("PICK " + old.Id);
				// The picked accessory at 0,20,0 is the one replaced.
				FamilyInstance damper = Placed(host, host.Call("drawModel", Node(Damper("replace:true")))).Single();

				// The replaced accessory is deleted from the document.
				Assert.False(old.IsValidObject);
				AssertAt(new XYZ(0, 20, 0), damper.GetTotalTransform().Origin);
				foreach (Connector c in damper.MEPModel.ConnectorManager.Connectors)
				{
					// Each new connector is joined to exactly one duct connector, at the same
					// point.
					Connector duct = c.AllRefs.Single();
					Assert.IsType<Autodesk.Revit.DB.Mechanical.Duct>(duct.Owner);
					AssertAt(c.Origin, duct.Origin);
				}

				// A duct is not an accessory, so picking it refuses the replacement.
				host.Lines("PICK " + All<Autodesk.Revit.DB.Mechanical.Duct>(host).First().Id);
				Assert.Equal("Failure", host.Call("drawModel", Node(Damper("replace:true"))).m_strName);
				Assert.Equal("Selected element is invalid.", System.Windows.MessageBox.Shown.Last());

				// A family without opposing connectors cannot take an accessory's place.
				host.Lines("ACCESSORY Pipe 0 30 0\nPICK " + All<FamilyInstance>(host).Last().Id);
				// This product has no connectors at all, so it has none that oppose each other.
				Assert.Equal("Failure", host.Call("drawModel", Node("HstName:ACME", "FullDwgPath:" + TempFile("Damper.dwg"), "replace:true")).m_strName);
				Assert.StartsWith("Ersetzen nicht möglich", System.Windows.MessageBox.Shown.Last());
			}
		}

		[Fact]
		public void FamilyDocumentsAndCorruptDataAreRefused()
		{
			using (Host host = HostRun.Start())
			{
				// A path with neither a drive nor a UNC prefix is refused as corrupt data before
				// any placement.
				Assert.Equal("Failure", host.Call("drawModel", Node("HstName:ACME", "FullDwgPath:/no/drive/or/unc.dwg")).m_strName);
				Assert.Equal("Corrupt data: 'fullDwgPath' is not a valid URI.", System.Windows.MessageBox.Shown.Last());

				// In a family document the call fails even with a placement queued, and no
				// instance is made.
				host.Lines("FAMILYDOC\nPLACE 0 0 0");
				Assert.Equal("Failure", host.Call("drawModel", Node(Damper())).m_strName);
				Assert.Equal("Components cannot be placed inside a family document.", System.Windows.MessageBox.Shown.Last());
				Assert.Empty(new FilteredElementCollector(host.Document).OfClass(typeof(FamilyInstance)));
			}
		}

		[Fact]
		public void GatherMaterial_AProductForEachPickedProductAndAccessory()
		{
			using (Host host = HostRun.Start())
			{
				host.Lines("PLACE 0 0 0");
				FamilyInstance damper = Placed(host, host.Call("drawModel", Node(Damper(
					"[Accessories]\r\n[Accessory]\r\nArtikelnummer:DK-MOT\r\nKurztext:Motor\r\n[ENDE_Accessory]\r\n[ENDE_Accessories]")))).Single();
				host.Lines("ACCESSORY Pipe 0 30 0");
				// Two picks: the damper and the pipe accessory added just before.
				host.Lines("PICK " + damper.Id + "\nPICK " + All<FamilyInstance>(host).Last().Id);
				ProNode reply = host.Call("GatherMaterial", "[]\r\n[ENDE_]");

				// Both picks are counted, but the children come only from the damper: its own
				// product and the DK-MOT accessory from its Accessories block.
				Assert.Equal("2", reply.getAttrByName("NbrOfSelectedItems").m_values[0]);
				Assert.Equal(new[] { "DK-200", "DK-MOT" }, reply.m_children.Select(p => (string)p.getAttrByName("Artikelnummer").m_values[0]));
				// Menge is "1" for the product and empty for the listed accessory.
				Assert.Equal(new[] { "1", "" }, reply.m_children.Select(p => (string)p.getAttrByName("Menge").m_values[0]));
			}
		}
	}
}
