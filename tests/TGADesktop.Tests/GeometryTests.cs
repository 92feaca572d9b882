using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.Revit;
using Xunit;

namespace TGADesktop.Tests
{
	public class GeometryTests
	{
		static void Near(XYZ expected, XYZ actual) => Assert.True(expected.IsAlmostEqualTo(actual, 1e-6), expected + " != " + actual);

		[Fact]
		public void Transformations_ReadAndSetAbsolutePositionAndRotation()
		{
			Transform t = Transform.CreateRotation(XYZ.BasisZ, Math.PI / 2);
			t.Origin = new XYZ(1, 2, 3);
			Near(new XYZ(1, 2, 3), t.getAbsolutePosition());
			Transformations.Rotation r = t.getAbsoluteRotation();
			Near(new XYZ(0, 0, Math.PI / 2), new XYZ(r.rotationOverXAxis, r.rotationOverYAxis, r.rotationOverZAxis));

			var doc = new Document(new Application("2021"), "T");
			FamilyInstance f;
			using (var tx = new Transaction(doc, "place"))
			{
				tx.Start();
				f = PipingTests.Fitting(doc, XYZ.Zero, Domain.DomainPiping, PipingTests.Frame(1, 0, 0, XYZ.BasisX));
				tx.Commit();
			}
			f.setAbsolutePosition(new XYZ(5, 0, 0), doc);
			f.setAbsoluteRotation(new Transformations.Rotation { rotationOverXAxis = 0.3, rotationOverZAxis = 0.5 }, doc);
			f.setAbsoluteRotation(r, doc);
			Near(new XYZ(5, 0, 0), Transformations.getAbsolutePosition(f));
			Near(new XYZ(5, 1, 0), f.MEPModel.ConnectorManager.Connectors.Single().Origin);
			Near(XYZ.BasisY, f.MEPModel.ConnectorManager.Connectors.Single().CoordinateSystem.BasisZ);

			Near(XYZ.BasisY, Transformations.fromVectorToVector(XYZ.BasisX, XYZ.BasisY).OfVector(XYZ.BasisX));
			Near(-XYZ.BasisZ, Transformations.fromVectorToVector(XYZ.BasisZ, -XYZ.BasisZ).OfVector(XYZ.BasisZ));
		}
	}
}
