using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.General.PrimitiveUtils;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using System;

namespace pelriVio.UtilsMirror.Revit
{
	public static class Transformations
	{
		/**
		 * Eulerwinkel
		 */
		public class Rotation
		{
			/**
			 * Rotation in radians
			 */
			public double rotationOverXAxis, rotationOverYAxis, rotationOverZAxis;

			public override string ToString()
			{
				return String.Format("Rotation (in radians): {0}, {1}, {2}\r\n",
					rotationOverXAxis, rotationOverYAxis, rotationOverZAxis);
			}

			/**
			 * Rote Rotationen werden in #-Pi bis Pi normalisiert.
			 * Deswegen #-Pi -> Pi als eine kleine Zahl darstellen
			 */
			public void simplify()
			{
				var rotationX = Transform.CreateRotation(XYZ.BasisX, rotationOverXAxis);
				var rotationY = Transform.CreateRotation(XYZ.BasisY, rotationOverYAxis);
				var rotationZ = Transform.CreateRotation(XYZ.BasisZ, rotationOverZAxis);

				// Rebuilds the Z·Y·X matrix and decomposes it again, which brings each angle back
				// into -pi..pi.
				var rtRet = Transformations.getAbsoluteRotation(rotationZ * rotationY * rotationX);

				rotationOverXAxis = rtRet.rotationOverXAxis;
				rotationOverYAxis = rtRet.rotationOverYAxis;
				rotationOverZAxis = rtRet.rotationOverZAxis;

				// Alle Winkel, die fast Null sind, auf null setzen:
				if (Math.Abs(rotationOverXAxis) < 1e-06)
					rotationOverXAxis = 0;

				if (Math.Abs(rotationOverYAxis) < 1e-06)
					rotationOverYAxis = 0;

				if (Math.Abs(rotationOverZAxis) < 1e-06)
					rotationOverZAxis = 0;
			}
		}

		/*
		* Overloads for Rotation
		*/
		public static Rotation getAbsoluteRotation(Instance instance)
		{
			return getAbsoluteRotation(instance.GetTotalTransform());
		}

		public static void setAbsoluteRotation(this Instance instance, Rotation rotationNew, Document document)
		{
			// Undoes the current rotation about the origin in reverse order Z, Y, X, then applies
			// the new one in X, Y, Z; the position is moved out and back so rotations act about
			// the instance itself.
			using (var tx = TransactionManager.getTransaction(document, i18n.__TR("Rotieren"), true))
			{
				var rotationOldAbs = getAbsoluteRotation(instance);

				var posOldAbs = getAbsolutePosition(instance);

				instance.Location.Move(-posOldAbs);

				// Zero angles are skipped so no rotation is applied to the location.
				if (-rotationOldAbs.rotationOverZAxis != 0)
					instance.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisZ), -rotationOldAbs.rotationOverZAxis);

				if (-rotationOldAbs.rotationOverYAxis != 0)
					instance.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisY), -rotationOldAbs.rotationOverYAxis);

				if (-rotationOldAbs.rotationOverXAxis != 0)
					instance.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisX), -rotationOldAbs.rotationOverXAxis);

				if (rotationNew.rotationOverXAxis != 0)
					instance.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisX), rotationNew.rotationOverXAxis);

				if (rotationNew.rotationOverYAxis != 0)
					instance.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisY), rotationNew.rotationOverYAxis);

				if (rotationNew.rotationOverZAxis != 0)
					instance.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisZ), rotationNew.rotationOverZAxis);

				instance.Location.Move(posOldAbs);

				tx.commit(false);
			}
		}

		public static void rotate(Instance instance, Transform transform, Document document, bool bAroundItself = true)
		{
			using (var tx = TransactionManager.getTransaction(document, i18n.__TR("Rotieren"), true))
			{
				var rotation = getAbsoluteRotation(transform);
				rotate(instance, rotation, document, bAroundItself);

				tx.commit(false);
			}
		}

		public static void rotate(Instance instance, Transform transform, XYZ rotationPoint, Document document)
		{
			using (var tx = TransactionManager.getTransaction(document, i18n.__TR("Rotieren"), true))
			{
				var rotation = getAbsoluteRotation(transform);
				rotate(instance, rotation, rotationPoint, document);

				tx.commit(false);
			}
		}

		public static void rotate(Instance instance, Rotation rotation, Document document, bool bAroundItself = true)
		{
			using (var tx = TransactionManager.getTransaction(document, i18n.__TR("Rotieren"), true))
			{
				var rotationPoint = XYZ.Zero;
				if (bAroundItself)
					rotationPoint = getAbsolutePosition(instance);

				rotate(instance, rotation, rotationPoint, document);

				tx.commit(false);
			}
		}

		public static void rotate(Instance instance, Rotation rotation, XYZ rotationPoint, Document document)
		{
			using (var tx = TransactionManager.getTransaction(document, i18n.__TR("Rotieren"), true))
			{
				// Moves the rotation point to the origin so the world-axis rotations turn about
				// it, then moves back.
				instance.Location.Move(-rotationPoint);

				if (rotation.rotationOverXAxis != 0)
					instance.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisX), rotation.rotationOverXAxis);

				if (rotation.rotationOverYAxis != 0)
					instance.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisY), rotation.rotationOverYAxis);

				if (rotation.rotationOverZAxis != 0)
					instance.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisZ), rotation.rotationOverZAxis);

				instance.Location.Move(rotationPoint);

				tx.commit(false);
			}
		}
		/*
		* End of overloads for Rotation
		*/

		/*
		* Overloads for Translation
		*/
		public static XYZ getAbsolutePosition(this Transform transform)
		{
			return transform.Origin;
		}

		public static XYZ getAbsolutePosition(Instance instance)
		{
			return getAbsolutePosition(instance.GetTotalTransform());
		}

		public static void setAbsolutePosition(this Instance instance, XYZ positionNew, Document document)
		{
			using (var tx = TransactionManager.getTransaction(document, i18n.__TR("Positionieren"), true))
			{
				var posOldAbs = getAbsolutePosition(instance);

				instance.Location.Move(-posOldAbs);
				instance.Location.Move(positionNew);

				tx.commit(false);
			}
		}

		/*
		 * End of overloads for Translation
		 */



		//
		// returns a Transform-object that represent a rotation from srcVector to targetVector
		// the Axis of the Rotation is perpendicular to both vector
		//
		public static Transform fromVectorToVector(XYZ srcVector, XYZ targetVector)
		{
			// Adding to a zero vector yields new XYZ objects before normalizing.
			XYZ curDir = new XYZ() + srcVector;
			XYZ newDir = new XYZ() + targetVector;

			curDir = curDir.Normalize();
			newDir = newDir.Normalize();

			// Calculate Angle
			double angle = curDir.AngleTo(newDir);

			// Calculate Axis --> being either aligned with a world axis (= wont work) or a vector that is perpendicular to cur and new
			XYZ rotationAxis;
			// For parallel or opposite vectors the cross product is zero, so an arbitrary
			// perpendicular axis is used instead.
			bool isParallelOrOpposite = DoubleUtils.isAlmostEqual(angle, 2 * Math.PI) || DoubleUtils.isAlmostEqual(angle, Math.PI) || DoubleUtils.isAlmostEqual(angle, 0);
			if (isParallelOrOpposite)
				rotationAxis = LinMath.Geometry.getArbitraryPerpendicularVector(curDir);
			else
				rotationAxis = curDir.CrossProduct(newDir);

			// build transform matrix from rotaxis/angle
			Transform rotTrans = Transform.CreateRotation(rotationAxis, angle);

			// test if determined rotation fits as expected
			if (rotTrans.OfVector(curDir).IsAlmostEqualTo(newDir))
				return rotTrans;
			else
			{
				// The sign of the rotation about the axis may be wrong, so the complementary angle
				// is used; the second check is not acted on.
				angle = (2 * Math.PI) - angle;
				rotTrans = Transform.CreateRotation(rotationAxis, angle);
				rotTrans.OfVector(curDir).IsAlmostEqualTo(newDir);
				return rotTrans;
			}
		}

		static bool areVectorsParallel(XYZ v1, XYZ v2)
		{
			// True also for opposite directions, since the absolute dot product is compared to 1
			// with a 1e-6 tolerance.
			return Math.Abs(Math.Abs(v1.Normalize().DotProduct(v2.Normalize())) - 1) < 1e-6;
		}

		/*
		 * Do NOT use this function, unless it's just about moving the instance!
		 * Firstly, it does not move the instance itself, but instead its location-object. When the instance itself has some transforms applied as well
		 * it's not the thing you want to do. Another way this function has to be conceived is that it allows to move the instance around if behind
		 * the transform are persisted transformations that for some reason are unknown to you here in the function.
		 */
		public static void transform(Instance instance, Transform transform, Document doc)
		{
			using (var tx = TransactionManager.getTransaction(doc, i18n.__TR("Transformiere"), true))
			{
				// The translation is applied as a relative move after rotating about the instance
				// itself, not as an absolute position.
				var location = getAbsolutePosition(transform);
				var rotation = getAbsoluteRotation(transform);

				rotate(instance, rotation, doc);
				instance.Location.Move(location);

				tx.commit(false);
			}
		}

		/** -pi <= x <= pi */
		public static Rotation getAbsoluteRotation(this Transform transform)
		{
			var retVal = new Rotation();
			// Works on a copy so the caller's transform is not changed.
			var tNew = new Transform(transform);

			retVal.rotationOverZAxis = (!areVectorsParallel(tNew.BasisX, XYZ.BasisZ))
				? XYZ.BasisX.AngleOnPlaneTo(tNew.BasisX, XYZ.BasisZ)
				: XYZ.BasisY.AngleOnPlaneTo(tNew.BasisY, XYZ.BasisZ);

			tNew = Transform.CreateRotation(XYZ.BasisZ, -retVal.rotationOverZAxis) * tNew;
			retVal.rotationOverYAxis = XYZ.BasisX.AngleOnPlaneTo(tNew.BasisX, XYZ.BasisY);

			tNew = Transform.CreateRotation(XYZ.BasisY, -retVal.rotationOverYAxis) * tNew;
			retVal.rotationOverXAxis = (!areVectorsParallel(tNew.BasisY, XYZ.BasisX))
				? XYZ.BasisY.AngleOnPlaneTo(tNew.BasisY, XYZ.BasisX)
				: XYZ.BasisZ.AngleOnPlaneTo(tNew.BasisZ, XYZ.BasisX);

			tNew = Transform.CreateRotation(XYZ.BasisX, -retVal.rotationOverXAxis) * tNew;

			tNew.Origin = new XYZ(0, 0, 0);

			return retVal;
		}
	}
}
