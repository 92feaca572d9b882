/*
 * Tests connector helpers, traversal rules for networks, accessory replacement, and block-name
 * registration. Frame builds connector transforms and Fitting builds family instances whose
 * connectors are placed relative to the instance. These set up pipes, ducts and fittings either in
 * an in-memory document or, for the replace tests, in a started host, where a PICK line chooses
 * the element and the drawModel command places a product. Net builds a fixed pipe run and a
 * separate duct run for each test. Walk runs RevitTraversion with an id-collecting rule followed
 * by the rules under test, so the collected ids show how far those rules let the walk go.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using pelriVio.UtilsMirror.Revit;
using pelriVio.UtilsMirror.Revit.DataStorage;
using pelriVio.UtilsMirror.Revit.Traversion;
using pelriVio.UtilsMirror.Revit.Traversion.TraversionRules;
using RevitHost;
using Xunit;

namespace TGADesktop.Tests
{
	public class PipingTests
	{
		/// <summary>A connector frame at (x, y, z) whose Z axis points along dir.</summary>
		internal static Transform Frame(double x, double y, double z, XYZ dir)
		{
			// Rotates Z onto dir and only then sets the origin, so the origin is not turned with
			// the axes.
			Transform t = Transformations.fromVectorToVector(XYZ.BasisZ, dir);
			t.Origin = new XYZ(x, y, z);
			return t;
		}

		internal static FamilyInstance Fitting(Document doc, XYZ at, Domain domain, params Transform[] connectors)
		{
			// Connector frames are relative to this transform, so a frame at (1,0,0) on a fitting
			// at (5,0,0) lands at (6,0,0).
			var f = new FamilyInstance { Transform = Transform.CreateTranslation(at), Location = new LocationPoint(at) };
			// A null document leaves the instance outside any document, as the probe below needs.
			doc?.AddElement(f);
			// Each new Connector adds itself to f, and connector ids follow creation order from 0.
			foreach (Transform c in connectors)
				new Connector(f, c, domain);
			return f;
		}

		/// <summary>
		/// Returns the connector with that id, or null when the element has none with that id.
		/// </summary>
		static Connector C(Element e, int id) => ConnectorUtils.getConnectorFromId(e, id);

		/// <summary>
		/// pipeA (0..10) - valve (10..12) - pipeB (12..20) - elbow (turns to +Y) - pipeC; and a duct
		/// run ductA - damper - ductB apart from it.
		/// </summary>
		class Net
		{
			/// <summary>
			/// Each Net makes its own document.
			/// </summary>
			public readonly Document Doc = new Document(new Application("2021"), "Net");
			public Element PipeA, Valve, PipeB, Elbow, PipeC, DuctA, Damper;

			public Net()
			{
				using (var t = new Transaction(Doc, "net"))
				{
					t.Start();
					ElementId type = Doc.AddElement(new PipeType("Standard")).Id, none = ElementId.InvalidElementId;
					PipeA = Doc.AddElement(new Pipe(Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), type, none));
					// The valve is centred at 11 with connectors at 10 and 12 facing out, and it
					// is joined to PipeA's end.
					Valve = Fitting(Doc, new XYZ(11, 0, 0), Domain.DomainPiping, Frame(-1, 0, 0, -XYZ.BasisX), Frame(1, 0, 0, XYZ.BasisX));
					C(PipeA, 1).ConnectTo(C(Valve, 0));
					PipeB = Pipe.Create(Doc, type, none, C(Valve, 1), new XYZ(20, 0, 0));
					// The elbow sits at 21 with its inlet at (20,0,0) facing -X and its outlet at
					// (21,1,0) facing +Y; PipeC runs from there to (21,10,0).
					Elbow = Fitting(Doc, new XYZ(21, 0, 0), Domain.DomainPiping, Frame(-1, 0, 0, -XYZ.BasisX), Frame(0, 1, 0, XYZ.BasisY));
					PipeC = Pipe.Create(Doc, type, none, C(Elbow, 1), new XYZ(21, 10, 0));
					C(PipeB, 1).ConnectTo(C(Elbow, 0));
					ElementId ductType = Doc.AddElement(new DuctType("Rect")).Id;
					// The duct run sits at height 10 and is not connected to the pipes.
					Damper = Fitting(Doc, new XYZ(0, 0, 10), Domain.DomainHvac, Frame(-1, 0, 0, -XYZ.BasisX), Frame(1, 0, 0, XYZ.BasisX));
					DuctA = Duct.Create(Doc, ductType, none, C(Damper, 0), new XYZ(-5, 0, 10));
					Duct.Create(Doc, ductType, none, C(Damper, 1), new XYZ(5, 0, 10));
					t.Commit();
				}
			}

			public List<ElementId> Walk(Element start, params RevitTraversion.ITraversionRule[] rules)
			{
				var traversion = new RevitTraversion();
				// The id rule is added first, and the ids it collects show how far the other rules
				// let the walk go.
				var ids = new TRGetElementIds();
				traversion.addRule(ids);
				foreach (var rule in rules)
					traversion.addRule(rule);
				traversion.traverse(start);
				return ids.getResultList();
			}
		}

		[Fact]
		public void ConnectorUtils_FindsOpposingConnectorsPairsAndConnectedOnes()
		{
			// The probe is not in any document, and its connectors are numbered 0 to 6 in this
			// order.
			FamilyInstance probe = Fitting(null, new XYZ(5, 5, 0), Domain.DomainPiping,
				Frame(0, 0, 0, -XYZ.BasisX), Frame(10, 0, 0, XYZ.BasisX),  // 0, 1: back to back on one line
				Frame(0, 5, 0, XYZ.BasisY), Frame(0, -5, 0, -XYZ.BasisY),  // 2, 3: back to back on another
				Frame(10, 3, 0, XYZ.BasisX), Frame(0, 0, 1, XYZ.BasisZ),   // 4: anti-parallel to 0 off its line; 5: alone
				Frame(20, 0, 0, -XYZ.BasisX));                              // 6: facing 1
			Connector[] c = probe.MEPModel.ConnectorManager.Connectors.ToArray();
			// Connectors 0 and 1 point away from each other on one line, so they are opposing.
			Assert.True(ConnectorUtils.areConnectorsOpposing(c[0], c[1]));
			Assert.False(ConnectorUtils.areConnectorsOpposing(c[1], c[6]));
			// Connectors 1 and 6 face each other, which is not opposing by default but is accepted
			// with the second argument false.
			Assert.True(ConnectorUtils.areConnectorsOpposing(c[1], c[6], true, false));
			Assert.False(ConnectorUtils.areConnectorsOpposing(c[0], c[4]));
			// Connector 4 is anti-parallel to 0 but off its line, and false as the first argument
			// accepts that.
			Assert.True(ConnectorUtils.areConnectorsOpposing(c[0], c[4], false));
			// Connectors 0 and 2 are perpendicular and do not count as opposing.
			Assert.False(ConnectorUtils.areConnectorsOpposing(c[0], c[2], false, false));
			// The whole set of seven does not form one opposing pair.
			Assert.False(ConnectorUtils.areConnectorsOpposing(probe.MEPModel.ConnectorManager.Connectors));

			ConnectorSet leftOvers;
			// Pairs are formed under the default rules, giving 0-1 and 2-3; 4, 6 and the lone 5
			// are left over.
			List<ConnectorSet> pairs = ConnectorUtils.getOpposingConnectors(probe.MEPModel.ConnectorManager.Connectors, out leftOvers);
			Assert.Equal(new[] { "0 1", "2 3" }, pairs.Select(p => string.Join(" ", p.Select(x => x.Id))));
			Assert.Equal(new[] { 4, 5, 6 }, leftOvers.Select(x => x.Id));

			List<ConnectorElement> single;
			// Elements 0 and 1 point away from each other along Z, while element 2 points along X.
			var elements = new[] { Frame(0, 0, 0, XYZ.BasisZ), Frame(0, 0, -2, -XYZ.BasisZ), Frame(1, 0, 0, XYZ.BasisX) }.Select(f => new ConnectorElement(f)).ToList();
			List<List<ConnectorElement>> elementPairs = ConnectorUtils.getOpposingConnectorElements(elements, out single);
			Assert.Equal(new[] { elements[0], elements[1] }, elementPairs.Single());
			Assert.Equal(elements[2], single.Single());

			var net = new Net();
			Assert.Same(C(net.PipeA, 1), ConnectorUtils.getConnectedPhysicalConnector(C(net.Valve, 0)));
			// PipeA's start is open, so there is no connected connector.
			Assert.Null(ConnectorUtils.getConnectedPhysicalConnector(C(net.PipeA, 0)));
			Assert.True(ConnectorUtils.areConnectorsOpposing(((FamilyInstance)net.Valve).MEPModel.ConnectorManager.Connectors));
			Assert.Null(C(net.Valve, 7));
			// An element with no connectors at all gives null rather than an empty set.
			Assert.Null(ConnectorUtils.getConnectors(net.Doc.ProjectInformation));
			// Only physical ones (end, curve) when asked.
			new Connector((FamilyInstance)net.Valve, Frame(0, 0, 0, XYZ.BasisZ), Domain.DomainPiping, ConnectorType.Logical);
			// The logical connector is counted unless only physical connectors are asked for.
			Assert.Equal(3, ConnectorUtils.getConnectors(net.Valve).Size);
			Assert.Equal(2, ConnectorUtils.getConnectors(net.Valve, true).Size);
		}

		[Fact]
		public void RevitTraversion_WalksTheNetworkAndStopsWhereEachRuleSays()
		{
			var net = new Net();
			Func<List<ElementId>, Element[]> elements = ids => ids.Select(net.Doc.GetElement).ToArray();
			// With no rule, the walk covers the whole pipe run but never reaches the separate duct
			// run.
			Assert.Equal(new[] { net.PipeA, net.Valve, net.PipeB, net.Elbow, net.PipeC }, elements(net.Walk(net.PipeA)));
			// Curves: the run goes on straight through the valve and stops at the elbow's turn.
			Assert.Equal(new[] { net.PipeA, net.Valve, net.PipeB }, elements(net.Walk(net.PipeA, new TRCancelOnCurves())));
			// Family instances stop the walk, unless they sit next to the start and that is allowed.
			Assert.Equal(new[] { net.PipeB }, elements(net.Walk(net.PipeB, new TRCancelOnFamilyInstances())));
			// With true, the neighbouring valve and elbow are passed, and all five elements are
			// reached.
			Assert.Equal(5, net.Walk(net.PipeB, new TRCancelOnFamilyInstances(true)).Count);
			// Direction 0 leaves the valve only through its connector 0, so the walk reaches PipeA
			// alone.
			Assert.Equal(new[] { net.Valve, net.PipeA }, elements(net.Walk(net.Valve, new TROnlyGoInOneDirection(0))));
			Assert.Equal(new[] { net.Valve, net.PipeB, net.Elbow, net.PipeC }, elements(net.Walk(net.Valve, new TROnlyGoInOneDirection(C(net.Valve, 1)))));

			// With true, the walk stops at the first family instance found, which is the valve.
			var first = new TRGetFirstElementOfType(typeof(FamilyInstance), true);
			Assert.Equal(new[] { net.PipeA, net.Valve }, elements(net.Walk(net.PipeA, first)));
			Assert.Same(net.Valve, first.getElement());
			var duct = new TRGetFirstElementOfType(typeof(Duct));
			var pipe = new TRGetFirstElementOfType(typeof(Pipe));
			// Starting from the damper, the walk reaches the damper and both ducts, three
			// elements, and the pipe rule finds nothing.
			Assert.Equal(3, net.Walk(net.Damper, duct, pipe).Count);
			// DuctA, on connector 0, is met first.
			Assert.Same(net.DuctA, duct.getElement());
			Assert.Null(pipe.getElement());

			// Outmost connectors (an internal rule, as PipingUtils uses it): the inner ones are the
			// open end and the one before the elbow, the outer one is the elbow's.
			Type outmost = typeof(RevitTraversion).Assembly.GetType("pelriVio.UtilsMirror.Revit.Traversion.TraversionRules.TRGetOutmostPhysicalConnectors");
			// The rule is internal, so it is created and read through reflection, once with false
			// and once with true.
			var inner = (RevitTraversion.ITraversionRule)Activator.CreateInstance(outmost, new object[] { false });
			var outer = (RevitTraversion.ITraversionRule)Activator.CreateInstance(outmost, new object[] { true });
			// TRCancelOnCurves stops the walk at the elbow, which decides which connectors count
			// as outmost.
			net.Walk(net.PipeA, new TRCancelOnCurves(), inner, outer);
			Func<RevitTraversion.ITraversionRule, Connector[]> found = r => ((ConnectorSet)outmost.GetMethod("getConnectors").Invoke(r, null)).ToArray();
			Assert.Equal(new[] { C(net.PipeA, 0), C(net.PipeB, 1) }, found(inner));
			Assert.Equal(new[] { C(net.Elbow, 0) }, found(outer));
		}

		/// <summary>A product from a drawing to replace the picked accessory: connectors (Rohr or Kanal) at -200 and +200 mm along X, facing out.</summary>
		static string Replacement(string kind) => DrawModelTests.Node("HstName:ACME", "Artikelnummer:" + kind, "FullDwgPath:" + DrawModelTests.TempFile(kind + ".dwg"), "replace:true",
			DrawModelTests.Connector(1, -200, "0:0:1", "0:1:0", kind), DrawModelTests.Connector(2, 200, "0:1:0", "0:0:1", kind));

		[Fact]
		public void Replace_AValveWhoseOutletSitsOnAnElbow_KeepsTheElbowAndThePipeAfterIt()
		{
			using (Host host = HostRun.Start())
			{
				Document doc = host.Document;
				Element valve, elbow, pipeC;
				using (var t = new Transaction(doc, "net"))
				{
					t.Start();
					ElementId type = doc.AddElement(new PipeType("Standard")).Id, none = ElementId.InvalidElementId;
					// The valve sits at 5 and is 1 ft long, with connectors at 4.5 and 5.5; a pipe
					// runs from its inlet back to the origin.
					valve = Fitting(doc, new XYZ(5, 0, 0), Domain.DomainPiping, Frame(-0.5, 0, 0, -XYZ.BasisX), Frame(0.5, 0, 0, XYZ.BasisX));
					Pipe.Create(doc, type, none, C(valve, 0), XYZ.Zero);
					// The elbow's inlet sits right on the valve's outlet, with no pipe between
					// them.
					elbow = Fitting(doc, new XYZ(5.5, 0, 0), Domain.DomainPiping, Frame(0, 0, 0, -XYZ.BasisX), Frame(0.5, 0.5, 0, XYZ.BasisY));
					C(valve, 1).ConnectTo(C(elbow, 0));
					pipeC = Pipe.Create(doc, type, none, C(elbow, 1), new XYZ(6, 10, 0));
					t.Commit();
				}
				// Picks the valve as the element to replace.
				host.Lines("PICK " + valve.Id);
				// The product from Replacement has pipe connectors 200 mm to either side of its
				// centre.
				Assert.Equal("Success", host.Call("drawModel", Replacement("Rohr")).m_strName);

				Assert.False(valve.IsValidObject);
				Assert.True(elbow.IsValidObject && pipeC.IsValidObject);
				// After replacement the valve is gone, the elbow and PipeC remain, and the elbow's
				// inlet is now joined to a pipe.
				Assert.IsType<Pipe>(C(elbow, 0).AllRefs.Single().Owner);
			}
		}

		[Fact]
		public void Replace_ARectangularDuctRunAt45Degrees_KeepsItsWidthAndHeight()
		{
			using (Host host = HostRun.Start())
			{
				Document doc = host.Document;
				// d runs at 45° in plan, and across is level and perpendicular to it.
				XYZ d = new XYZ(1, 1, 0).Normalize(), across = XYZ.BasisZ.CrossProduct(d);
				// A rectangular connector 2 ft wide and 1 ft high at a distance along the run, its X axis level across the run.
				Func<FamilyInstance, double, XYZ, Connector> rectangular = (owner, at, z) => new Connector(owner, new Transform(Transform.Identity)
					{ Origin = d * at, BasisX = across, BasisY = z.CrossProduct(across), BasisZ = z }, Domain.DomainHvac, ConnectorType.End, ConnectorProfileType.Rectangular) { Width = 2, Height = 1 };
				FamilyInstance damper;
				using (var t = new Transaction(doc, "run"))
				{
					t.Start();
					ElementId type = doc.AddElement(new DuctType("Rectangular")).Id;
					// The damper sits at the origin with no connectors yet; the rectangular ones
					// are added below.
					damper = Fitting(doc, XYZ.Zero, Domain.DomainHvac);
					// damper - duct - an end cap, on each side
					foreach (int side in new[] { -1, 1 })
						Duct.Create(doc, type, ElementId.InvalidElementId, rectangular(damper, side * 0.5, side * d), rectangular(Fitting(doc, XYZ.Zero, Domain.DomainHvac), side * 5, -side * d));
					t.Commit();
				}
				host.Lines("PICK " + damper.Id);
				Assert.Equal("Success", host.Call("drawModel", Replacement("Kanal")).m_strName);

				// After the replacement two ducts remain, each still 2 wide and 1 high.
				List<Duct> ducts = new FilteredElementCollector(doc).OfClass(typeof(Duct)).Cast<Duct>().ToList();
				Assert.Equal(2, ducts.Count);
				Assert.All(ducts, duct => Assert.Equal(new[] { 2.0, 1.0 },
					new[] { duct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM).AsDouble(), duct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM).AsDouble() }));
			}
		}

		[Theory]
		[InlineData(30, 0, 0)]  // a level run at 30° to the product's connector, its Y axis up as the product's
		[InlineData(0, 90, -90)]  // a run straight up, the connector turned about itself
		public void Replace_AnEndAccessory_FacesItsPipe(double degreesInPlan, double degreesUp, double degreesAboutItself)
		{
			using (Host host = HostRun.Start())
			{
				Document doc = host.Document;
				// The frame is built right to left: first a turn about the connector's own Z, then
				// a swap that maps Z to world X and Y to world Z, then a tilt about Y whose minus
				// sign raises +X toward +Z, then a turn in plan. For the case (0, 90, -90) the
				// connector's Z ends up pointing straight up.
				Transform frame = Transform.CreateRotation(XYZ.BasisZ, degreesInPlan * Math.PI / 180) * Transform.CreateRotation(XYZ.BasisY, -degreesUp * Math.PI / 180)
					* new Transform(Transform.Identity) { BasisX = XYZ.BasisY, BasisY = XYZ.BasisZ, BasisZ = XYZ.BasisX } * Transform.CreateRotation(XYZ.BasisZ, degreesAboutItself * Math.PI / 180);
				FamilyInstance cap;
				using (var t = new Transaction(doc, "run"))
				{
					t.Start();
					// One connector at the origin facing along the run, a pipe from it.
					cap = Fitting(doc, XYZ.Zero, Domain.DomainPiping, frame);
					// The pipe runs 10 ft out along the connector's Z.
					Pipe.Create(doc, doc.AddElement(new PipeType("Standard")).Id, ElementId.InvalidElementId, C(cap, 0), frame.BasisZ * 10);
					t.Commit();
				}
				host.Lines("PICK " + cap.Id);
				// The product's one connector faces +X, its Y axis up.
				Assert.Equal("Success", host.Call("drawModel", DrawModelTests.Node("HstName:ACME", "Artikelnummer:Cap", "FullDwgPath:" + DrawModelTests.TempFile("Cap.dwg"), "replace:true",
					DrawModelTests.Connector(1, 0, "0:1:0", "0:0:1", "Rohr"))).m_strName);

				// The only family instance left is the placed product, and its single connector
				// must sit at the origin facing along the original frame's Z.
				Connector placed = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single().MEPModel.ConnectorManager.Connectors.Cast<Connector>().Single();
				Assert.True(placed.CoordinateSystem.BasisZ.IsAlmostEqualTo(frame.BasisZ, 1e-6), placed.CoordinateSystem.BasisZ.ToString());
				Assert.True(placed.Origin.IsAlmostEqualTo(XYZ.Zero, 1e-6), placed.Origin.ToString());
			}
		}

		[Fact]
		public void RohrnetzUtils_RegistersFamiliesUnderTheirBlocknameMap()
		{
			var doc = new Document(new Application("2021"), "R");
			// Entries are stored as name;type followed by |||, and registering the same name again
			// replaces its type.
			RohrnetzUtils.registerFamilyWithTecInsName(doc, RohrnetzUtils.BlocknameMap.LINEAR_BLOCKNAMEMAP_HZ, "Ventil A", "ABSPERRVENTIL");
			// The separator inside the family name is removed, so "Ventil|||B" is stored as
			// VentilB.
			RohrnetzUtils.registerFamilyWithTecInsName(doc, RohrnetzUtils.BlocknameMap.LINEAR_BLOCKNAMEMAP_HZ, "Ventil|||B", "SCHIEBER");
			RohrnetzUtils.registerFamilyWithTecInsName(doc, RohrnetzUtils.BlocknameMap.LINEAR_BLOCKNAMEMAP_HZ, "Ventil A", "KUGELHAHN");
			// The Invalid map stores nothing.
			RohrnetzUtils.registerFamilyWithTecInsName(doc, RohrnetzUtils.BlocknameMap.Invalid, "Ventil C", "X");
			// A name made only of the separator stores nothing, so the TW map is never created.
			RohrnetzUtils.registerFamilyWithTecInsName(doc, RohrnetzUtils.BlocknameMap.LINEAR_BLOCKNAMEMAP_TW, "|||", "X");
			// The map is kept in document storage under the map's name.
			Assert.Equal("Ventil A;KUGELHAHN|||VentilB;SCHIEBER|||", ExtensibleStorageManager.getStringFromDocument(doc, "LINEAR_BLOCKNAMEMAP_HZ"));
			Assert.Null(ExtensibleStorageManager.getStringFromDocument(doc, "LINEAR_BLOCKNAMEMAP_TW"));
		}
	}
}
