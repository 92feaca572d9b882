/*
 * Calls a placement routine in another loaded assembly purely by reflection, so this project needs
 * no compile-time reference to it. On first use, ensureLoaded finds the framework assembly by a
 * name prefix and takes its exported FamilySymbolPlacement type. It caches that type's
 * PlaceInstance method and two nested delegate types in static fields. PlaceInstance then converts
 * the caller's local callbacks into those foreign delegate types and invokes the static method.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TGADesktop.ModelCreator
{
    //
    // Zugriff auf die Elementgenerator Placement Routinen von RF
    class CreateSimilarInterface
    {
        // Delegatentypen
        static private Type CallWhenFinishedDelegate;
        /// <summary>
        /// ensureLoaded reports success only when both delegate types and the method were found.
        /// </summary>
        static private Type CallOnTemporaryFamilyInstanceDelegate;

        // mehodeninfo
        static private MethodInfo createSimilarMethod;

        // loaded flag
        static private bool loaded;

        //
        // prüfen, ob die notwendigen methoden existieren
        static private bool ensureLoaded()
        {
            // The search runs at most once per process. loaded is set afterwards whether or not
            // anything was found, so an assembly loaded later is never picked up, and later calls
            // only re-check the cached fields.
            if (!loaded)
            {
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                Assembly framework_assembly = null;
                Type placementType = null;

                foreach (Assembly assembly in assemblies)
                {
                    // The first assembly whose simple name starts with the prefix is taken; an
                    // exact name match is not required.
                    if (assembly.GetName().Name.StartsWith("RevitFramework"))
                    {
                        framework_assembly = assembly;
                        break;
                    }
                }

                if (framework_assembly != null)
                {
                    foreach (Type foundType in framework_assembly.ExportedTypes)
                    {
                        if (foundType.Name.Equals("FamilySymbolPlacement"))
                        {
                            placementType = foundType;
                            break;
                        }
                    }
                }

                if (placementType != null)
                {
                    // GetMethod by name alone finds a public method and throws
                    // AmbiguousMatchException if several overloads share that name.
                    createSimilarMethod = placementType.GetMethod("PlaceInstance");

                    CallWhenFinishedDelegate = placementType.GetNestedType("CallWhenFinished");
                    CallOnTemporaryFamilyInstanceDelegate = placementType.GetNestedType("CallOnTemporaryFamilyInstance");
                }
            }

            loaded = true;

            return ((createSimilarMethod != null) &&
                    (CallWhenFinishedDelegate != null) &&
                    (CallOnTemporaryFamilyInstanceDelegate != null));
        }

        // checken, ob es überhaupt die Method der CreateSimilar-Funktionen gibt
        static public bool Exists_PlaceInstance()
        {
            // Only the method is checked here, so this can return true while PlaceInstance still
            // returns false because a delegate type is missing.
            ensureLoaded();

            return (createSimilarMethod != null);
        }

        //
        // rufen wir die entsprechende Methode des RF auf.
        static public bool PlaceInstance(Autodesk.Revit.UI.UIApplication uiApp, Autodesk.Revit.DB.FamilySymbol familySymbol,
            bool onlyOneInsertion = false, CallOnTemporaryFamilyInstance callOnTemporaryFamilyInstance = null,
            CallWhenFinished callWhenFinished = null, double? offset = null)
        {
            // Returns false without calling anything when the method or either delegate type was
            // not found.
            if (!ensureLoaded())
                return false;

            //
            // Delegaten der passenden Typen basteln
            Delegate callBackCallWhenFinished = callWhenFinished == null ? null :
                Delegate.CreateDelegate(CallWhenFinishedDelegate, callWhenFinished.Target, callWhenFinished.Method);
            // CreateDelegate rebinds the same target and method to the foreign delegate type, so
            // the signatures must match; a null callback is passed on as null. The argument array
            // below must follow the foreign method's parameter order, which puts the
            // temporary-instance callback before the finished callback, unlike this method's own
            // order. The null target invokes the method as static, and its result is cast to bool.
            Delegate callBackCallOnTemporaryFamilyInstance = callOnTemporaryFamilyInstance == null ? null :
                Delegate.CreateDelegate(CallOnTemporaryFamilyInstanceDelegate, callOnTemporaryFamilyInstance.Target, callOnTemporaryFamilyInstance.Method);

            //
            // ...und ab die Post!
            return (bool)createSimilarMethod.Invoke(null,
                                                    new object[] { uiApp, familySymbol, onlyOneInsertion, 
                                                        callBackCallOnTemporaryFamilyInstance, 
                                                        callBackCallWhenFinished, 
                                                        offset });
        }


        //
        // Callback-Delegatentypen, die wir errechnen...
        public delegate void CallOnTemporaryFamilyInstance(Autodesk.Revit.DB.FamilyInstance fi);
        /// <summary>
        /// The framework passes the placed element ids when placement ends. Like the delegate
        /// above, this must keep a signature compatible with the nested type it is converted to.
        /// </summary>
        public delegate void CallWhenFinished(List<Autodesk.Revit.DB.ElementId> elementIds);

    }
}
