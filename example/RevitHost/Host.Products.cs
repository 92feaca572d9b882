// The host's part for placing and replacing products: where the user places a family instance, an
// accessory between two ducts (or pipes) for the user to replace, and a family document the user
// works in.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;

namespace RevitHost
{
	public partial class Host
	{
		/// <summary>PLACE x y z (feet): where the user places the next family instance.</summary>
		[ScriptLine("PLACE")]
		private void Place(string[] args) => UIDocument.QueuePlacement(Point(args, 0));

		/// <summary>
		/// ACCESSORY Duct|Pipe x y z (feet): a duct (or pipe) accessory at the point, its two connectors
		/// 1 ft apart along X, between two ducts (pipes) of 4 ft.
		/// </summary>
		[ScriptLine("ACCESSORY")]
		private void Accessory(string[] args)
		{
			bool duct = args[0] == "Duct";
			XYZ at = Point(args, 1);
			using (var t = new Transaction(Document, "Accessory"))
			{
				t.Start();
				ElementId type = Document.AddElement(duct ? (MEPCurveType)new DuctType("Standard") : new PipeType("Standard")).Id;
				var accessory = Document.AddElement(new FamilyInstance
				{
					Name = duct ? "Damper" : "Valve",
					Category = Category.GetCategory(Document, duct ? BuiltInCategory.OST_DuctAccessory : BuiltInCategory.OST_PipeAccessory),
					Transform = Transform.CreateTranslation(at),
					Location = new LocationPoint(at)
				});
				foreach (int side in new[] { -1, 1 })
				{
					Transform frame = Transform.CreateRotation(XYZ.BasisY, side * Math.PI / 2);
					frame.Origin = new XYZ(side * 0.5, 0, 0);
					var connector = new Connector(accessory, frame, duct ? Domain.DomainHvac : Domain.DomainPiping);
					XYZ end = at + new XYZ(side * 4.5, 0, 0);
					if (duct)
						Duct.Create(Document, type, ElementId.InvalidElementId, connector, end);
					else
						Pipe.Create(Document, type, ElementId.InvalidElementId, connector, end);
				}
				t.Commit();
			}
		}

		/// <summary>FAMILYDOC: the user opens a new family document (from Radiator.rft beside the host); it becomes the active document.</summary>
		[ScriptLine("FAMILYDOC")]
		private void FamilyDoc(string[] args) =>
			UiApp.ActiveUIDocument = new UIDocument(Application.NewFamilyDocument(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Radiator.rft")));

		private static XYZ Point(string[] args, int at)
		{
			double[] d = args.Skip(at).Select(a => double.Parse(a, CultureInfo.InvariantCulture)).ToArray();
			return new XYZ(d[0], d[1], d[2]);
		}
	}
}
