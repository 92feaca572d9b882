// The host's part for the element commands: a wall with a family instance (a radiator) hosted on
// it, and a linked document that holds one. The radiator family is made from the family template
// Radiator.rft beside the host.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace RevitHost
{
	public partial class Host
	{
		/// <summary>WALL x0 y0 x1 y1 (feet): a wall in the active document with a radiator hosted at its middle.</summary>
		[ScriptLine("WALL")]
		private void WallLine(string[] args)
		{
			double[] d = args.Select(a => double.Parse(a, CultureInfo.InvariantCulture)).ToArray();
			WallWithRadiator(Document, new XYZ(d[0], d[1], 0), new XYZ(d[2], d[3], 0));
		}

		/// <summary>LINK x y z (feet): a document linked in at that point, holding a wall from (0, 0) to (10, 0) with a radiator.</summary>
		[ScriptLine("LINK")]
		private void LinkLine(string[] args)
		{
			double[] d = args.Select(a => double.Parse(a, CultureInfo.InvariantCulture)).ToArray();
			var linked = new Document(Application, "Link");
			WallWithRadiator(linked, XYZ.Zero, new XYZ(10, 0, 0));
			using (var t = new Transaction(Document, "Link"))
			{
				t.Start();
				RevitLinkType type = Document.AddElement(new RevitLinkType(linked.Title + ".rvt"));
				Document.AddElement(new RevitLinkInstance(linked, type, Transform.CreateTranslation(new XYZ(d[0], d[1], d[2]))));
				t.Commit();
			}
		}

		private void WallWithRadiator(Document doc, XYZ start, XYZ end)
		{
			Document familyDoc = Application.NewFamilyDocument(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Radiator.rft"));
			Family family = familyDoc.LoadFamily(doc, null);
			familyDoc.Close(false);
			using (var t = new Transaction(doc, "Wall"))
			{
				t.Start();
				Wall wall = doc.AddElement(new Wall(Line.CreateBound(start, end)));
				var symbol = (FamilySymbol)doc.GetElement(family.GetFamilySymbolIds().First());
				symbol.Activate();
				doc.Create.NewFamilyInstance((start + end) / 2, symbol, wall, StructuralType.NonStructural);
				t.Commit();
			}
		}
	}
}
