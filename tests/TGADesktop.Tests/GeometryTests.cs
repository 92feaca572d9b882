/*
 * Exercises geometry helpers on in-memory Revit documents: the absolute position and rotation of
 * transforms and family instances, vector-to-vector rotations, polygons drawn as model lines,
 * bounding-box tests and unions, reference-plane copies, and view extensions for category
 * visibility, phase and level. Document changes go through InTransaction, which PipingTests also
 * uses, and PipingTests.Fitting with Frame supplies a one-connector fitting.
 */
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
		/// <summary>
		/// Compares points within 1e-6 and puts both points in the failure message.
		/// </summary>
		static void Near(XYZ expected, XYZ actual) => Assert.True(expected.IsAlmostEqualTo(actual, 1e-6), expected + " != " + actual);

		/// <summary>
		/// Runs change inside a started transaction and commits it; if change throws, Commit is
		/// skipped and the transaction is only disposed.
		/// </summary>
		internal static T InTransaction<T>(Document doc, Func<T> change)
		{
			using (var tx = new Transaction(doc, "change"))
			{
				tx.Start();
				T result = change();
				tx.Commit();
				return result;
			}
		}

		[Fact]
		public void Transformations_ReadAndSetAbsolutePositionAndRotation()
		{
			Transform t = Transform.CreateRotation(XYZ.BasisZ, Math.PI / 2);
			t.Origin = new XYZ(1, 2, 3);
			// The origin (1,2,3) is read as the absolute position, and the 90° turn about Z as the
			// rotation (0, 0, π/2).
			Near(new XYZ(1, 2, 3), t.getAbsolutePosition());
			Transformations.Rotation r = t.getAbsoluteRotation();
			Near(new XYZ(0, 0, Math.PI / 2), new XYZ(r.rotationOverXAxis, r.rotationOverYAxis, r.rotationOverZAxis));

			var doc = new Document(new Application("2021"), "T");
			// A fitting at the origin with one piping connector at (1,0,0) facing +X.
			FamilyInstance f = InTransaction(doc, () => PipingTests.Fitting(doc, XYZ.Zero, Domain.DomainPiping, PipingTests.Frame(1, 0, 0, XYZ.BasisX)));
			f.setAbsolutePosition(new XYZ(5, 0, 0), doc);
			// Setting a rotation twice shows that the second call replaces the first instead of
			// adding to it.
			f.setAbsoluteRotation(new Transformations.Rotation { rotationOverXAxis = 0.3, rotationOverZAxis = 0.5 }, doc);
			f.setAbsoluteRotation(r, doc);
			Near(new XYZ(5, 0, 0), Transformations.getAbsolutePosition(f));
			// With the fitting at (5,0,0) and turned 90° about Z, the connector's (1,0,0) offset
			// becomes (0,1,0), so it lands at (5,1,0) facing +Y.
			Near(new XYZ(5, 1, 0), f.MEPModel.ConnectorManager.Connectors.Single().Origin);
			Near(XYZ.BasisY, f.MEPModel.ConnectorManager.Connectors.Single().CoordinateSystem.BasisZ);

			Near(XYZ.BasisY, Transformations.fromVectorToVector(XYZ.BasisX, XYZ.BasisY).OfVector(XYZ.BasisX));
			// Opposite vectors, whose cross product is zero and gives no axis, still map Z onto
			// -Z.
			Near(-XYZ.BasisZ, Transformations.fromVectorToVector(XYZ.BasisZ, -XYZ.BasisZ).OfVector(XYZ.BasisZ));
		}

		[Fact]
		public void Transformations_ATurnOfMoreThan90DegreesAboutX_IsReadSoThatItRecomposes()
		{
			// A 2-rad turn about X, more than 90°, is read back as exactly (2, 0, 0).
			Transform t = Transform.CreateRotation(XYZ.BasisX, 2.0);
			Transformations.Rotation r = t.getAbsoluteRotation();
			Near(new XYZ(2.0, 0, 0), new XYZ(r.rotationOverXAxis, r.rotationOverYAxis, r.rotationOverZAxis));
			// Z · Y · X gives the transform back.
			Transform back = Transform.CreateRotation(XYZ.BasisZ, r.rotationOverZAxis) * Transform.CreateRotation(XYZ.BasisY, r.rotationOverYAxis) * Transform.CreateRotation(XYZ.BasisX, r.rotationOverXAxis);
			Near(t.BasisX, back.BasisX);
			Near(t.BasisY, back.BasisY);
			Near(t.BasisZ, back.BasisZ);
		}

		[Fact]
		public void PolygonCreator_DrawsPlanarPolygonsAsModelLinesOnASketchPlane()
		{
			var doc = new Document(new Application("2021"), "P");
			// A 2×2 square at z=1 whose last point repeats the first.
			var square = new List<XYZ> { new XYZ(0, 0, 1), new XYZ(2, 0, 1), new XYZ(2, 2, 1), new XYZ(0, 2, 1), new XYZ(0, 0, 1) };
			List<ElementId> ids = InTransaction(doc, () => PolygonCreator.DrawPlanarPolygon(doc, square));
			// The repeated first point closes the loop: four lines, no zero-length one.
			Assert.Equal(5, ids.Count);
			// The first id is the sketch plane, with normal +Z and origin at the first point; the
			// other four ids are lines on it.
			var plane = (SketchPlane)doc.GetElement(ids[0]);
			Near(XYZ.BasisZ, plane.GetPlane().Normal);
			Near(square[0], plane.GetPlane().Origin);
			Assert.All(ids.Skip(1).Select(doc.GetElement), e => Assert.Same(plane, ((ModelLine)e).SketchPlane));
			// Four sides of length 2 add up to 8.
			Assert.Equal(8, ids.Skip(1).Sum(id => ((ModelLine)doc.GetElement(id)).GeometryCurve.Length));

			var inner = new List<XYZ> { new XYZ(0.5, 0.5, 1), new XYZ(1, 0.5, 1), new XYZ(1, 1, 1) };
			// The open triangle still gives three lines, so its loop is closed; both polygons
			// share one sketch plane, hence the single 1.
			Assert.Equal(1 + 4 + 3, InTransaction(doc, () => PolygonCreator.DrawPlanarPolygons(doc, new List<List<XYZ>> { square, inner })).Count);
			// An empty list of polygons gives null, not an empty list.
			Assert.Null(PolygonCreator.DrawPlanarPolygons(doc, new List<List<XYZ>>()));
			// Points on one line span no plane.
			Assert.Empty(PolygonCreator.DrawPlanarPolygon(doc, new List<XYZ> { XYZ.Zero, XYZ.BasisX, 2 * XYZ.BasisX }));
		}

		[Fact]
		public void BoundingBoxXYZExtension_ContainsAndUnion()
		{
			var box = new BoundingBoxXYZ { Min = XYZ.Zero, Max = new XYZ(1, 1, 1) };
			Assert.True(box.Contains(new XYZ(0.5, 0.5, 0.5)));
			// A point on the max face counts as outside, and a tolerance of 0.01 takes it in.
			Assert.False(box.Contains(new XYZ(1, 0.5, 0.5)));
			Assert.True(box.ContainsWithTolerance(new XYZ(1, 0.5, 0.5), 0.01));
			// Null boxes are skipped; the union runs from (-1,0,0) to (1,3,1), and the 0.5 margin
			// widens each side to the asserted corners.
			BoundingBoxXYZ union = new[] { box, null, new BoundingBoxXYZ { Min = new XYZ(-1, 2, 0), Max = new XYZ(0, 3, 0.5) } }.GetBoundingBox(0.5);
			Near(new XYZ(-1.5, -0.5, -0.5), union.Min);
			Near(new XYZ(1.5, 3.5, 1.5), union.Max);
			// With no box at all the result is null.
			Assert.Null(new BoundingBoxXYZ[] { null }.GetBoundingBox());
		}

		[Fact]
		public void ReferencePlaneUtils_CopiesAPlaneWithAnOffsetInItsView()
		{
			// A family document (the third argument is true), where FamilyCreate can make
			// reference planes.
			var family = new Document(new Application("2021"), "F", true);
			ReferencePlane copy = null, moved = null;
			ReferencePlane plane = InTransaction(family, () =>
			{
				View view = family.AddElement(new View(ViewType.FloorPlan, "Ref. Level"));
				// A plane from (0,0,0) to (10,0,0) with cut vector +Z, so its normal lies along Y.
				return family.FamilyCreate.NewReferencePlane(XYZ.Zero, new XYZ(10, 0, 0), XYZ.BasisZ, view);
			});
			// A copy shifted by (0,5,0) moves both ends by that offset, while the normal and owner
			// view stay the same.
			InTransaction(family, () => copy = ReferencePlaneUtils.copyReferencePlane(family, plane, new XYZ(0, 5, 0)));
			// A copy placed through (10,-2,0); since the plane runs along X, only the Y of -2
			// changes its ends.
			InTransaction(family, () => moved = ReferencePlaneUtils.copyReferencePlaneToNewLocation(family, plane, new XYZ(10, -2, 0)));
			Near(new XYZ(0, 5, 0), copy.BubbleEnd);
			Near(new XYZ(10, 5, 0), copy.FreeEnd);
			Near(plane.Normal, copy.Normal);
			Assert.Equal(plane.OwnerViewId, copy.OwnerViewId);
			Near(new XYZ(0, -2, 0), moved.BubbleEnd);
			Near(new XYZ(10, -2, 0), moved.FreeEnd);
		}

		[Fact]
		public void ViewExtensions_CategoryVisibilityPhaseAndLevel()
		{
			var doc = new Document(new Application("2021"), "V");
			View plan = null, view3D = null;
			Level level = null;
			InTransaction(doc, () =>
			{
				// A level, a floor plan generated from it, and a 3D view with no level.
				level = doc.AddElement(new Level("EG", 0));
				plan = doc.AddElement(new View(ViewType.FloorPlan, "EG") { GenLevel = level });
				view3D = doc.AddElement(new View(ViewType.ThreeD, "3D"));
				// Gives the plan a VIEW_PHASE parameter holding the first phase; the 3D view gets
				// none.
				plan.AddParameter(new InternalDefinition("Phase", ParameterType.Invalid, BuiltInParameter.VIEW_PHASE), StorageType.ElementId, doc.Phases.get_Item(0).Id);
				// Hiding pipes reports success, and GetCategoryHidden then sees the category as
				// hidden.
				Assert.True(plan.ShowCategory(BuiltInCategory.OST_PipeCurves, false));
				Assert.True(plan.GetCategoryHidden(new ElementId(BuiltInCategory.OST_PipeCurves)));
				// The Category overload shows the pipes again.
				Assert.True(plan.ShowCategory(Category.GetCategory(doc, BuiltInCategory.OST_PipeCurves), true));
				// Materials cannot be switched in the view, so the call returns false.
				Assert.False(plan.ShowCategory(BuiltInCategory.OST_Materials, false));
				return plan;
			});
			Assert.False(plan.GetCategoryHidden(new ElementId(BuiltInCategory.OST_PipeCurves)));
			Assert.Same(doc.Phases.get_Item(0), plan.GetPhase());
			// A view with no phase parameter, or no view at all, gives null.
			Assert.Null(view3D.GetPhase());
			Assert.Null(((View)null).GetPhase());
			Assert.Equal(level.Id, plan.GetAssociatedLevelId());
			// A view without a generating level gives InvalidElementId.
			Assert.Equal(ElementId.InvalidElementId, view3D.GetAssociatedLevelId());
		}
	}
}
