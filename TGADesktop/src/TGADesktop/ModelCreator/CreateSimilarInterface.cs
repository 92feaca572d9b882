/*
 * Reaches a placement routine in a loaded RevitFramework assembly through reflection and offers it
 * with local delegate types. ensureLoaded scans the app domain for the first assembly whose name
 * starts with RevitFramework and finds its exported FamilySymbolPlacement type. It caches that
 * type's PlaceInstance method and two nested delegate types in static fields. The search runs only
 * on the first call, whatever its result. PlaceInstance rebinds the caller's callbacks to the
 * reflected delegate types and invokes the method with the arguments in a fixed order.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TGADesktop.ModelCreator
{
	internal class CreateSimilarInterface
	{
		/// <summary>
		/// These signatures must match the nested delegate types of the same names, because
		/// Delegate.CreateDelegate rebinds each callback's target and method onto those types.
		/// </summary>
		public delegate void CallOnTemporaryFamilyInstance(FamilyInstance fi);
		public delegate void CallWhenFinished(List<ElementId> elementIds);

		private static Type CallWhenFinishedDelegate = null;
		private static Type CallOnTemporaryFamilyInstanceDelegate = null;
		private static MethodInfo createSimilarMethod = null;
		private static bool loaded = false;

		private static bool ensureLoaded()
		{
			if (!loaded)
			{
				Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
				Assembly framework_assembly = null;
				Type placementType = null;
				foreach (Assembly assembly in assemblies)
				{
					if (assembly.GetName().Name.StartsWith("RevitFramework"))
					{
						framework_assembly = assembly;
						break;
					}
				}
				if (framework_assembly != null)
				{
					foreach (Type exportedType in framework_assembly.ExportedTypes)
					{
						if (exportedType.Name == "FamilySymbolPlacement")
						{
							placementType = exportedType;
							break;
						}
					}
				}
				if (placementType != null)
				{
					createSimilarMethod = placementType.GetMethod("PlaceInstance");
					CallWhenFinishedDelegate = placementType.GetNestedType("CallWhenFinished");
					CallOnTemporaryFamilyInstanceDelegate = placementType.GetNestedType("CallOnTemporaryFamilyInstance");
				}
			}
			loaded = true;
			// True only when the method and both delegate types were all found.
			return createSimilarMethod != null && CallWhenFinishedDelegate != null && CallOnTemporaryFamilyInstanceDelegate != null;
		}

		public static bool Exists_PlaceInstance()
		{
			ensureLoaded();

			return createSimilarMethod != null;
		}

		/// <summary>
		/// Returns false when the reflected method is unavailable. A callback left null is passed
		/// on as null.
		/// </summary>
		public static bool PlaceInstance(UIApplication uiApp, FamilySymbol familySymbol, bool onlyOneInsertion = false, CallOnTemporaryFamilyInstance callOnTemporaryFamilyInstance = null, CallWhenFinished callWhenFinished = null, double? offset = null)
		{
			if (!ensureLoaded())
				return false;

			// CreateDelegate fails unless the reflected delegate type accepts the callback's
			// method signature.
			var whenFinishedDelegate = callWhenFinished == null ? null : Delegate.CreateDelegate(CallWhenFinishedDelegate, callWhenFinished.Target, callWhenFinished.Method);
			var familyInstanceDelegate = callOnTemporaryFamilyInstance == null ? null : Delegate.CreateDelegate(CallOnTemporaryFamilyInstanceDelegate, callOnTemporaryFamilyInstance.Target, callOnTemporaryFamilyInstance.Method);

			// The array order must match PlaceInstance's parameter list. The null target makes
			// this a static call, and the result is cast to bool.
			return (bool)createSimilarMethod.Invoke(null, new object[] {
						uiApp,
						familySymbol,
						onlyOneInsertion,
						familyInstanceDelegate,
						whenFinishedDelegate,
						offset
			});
		}
	}
}
