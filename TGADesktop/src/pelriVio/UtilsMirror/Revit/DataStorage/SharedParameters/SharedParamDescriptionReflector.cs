/*
 * Finds a description lookup method by reflection and calls it for a parameter name. The method is
 * searched for once: first an already loaded assembly whose name starts with pelriVioCommonCpp,
 * then its exported SharedParamDescriptionsWrapper type, then that type's getDescription. When any
 * step finds nothing, descriptions come back as empty strings.
 */
using System;
using System.Reflection;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
	internal class SharedParamDescriptionReflector
	{
		private static MethodInfo method = null;

		private static bool loaded = false;

		private static bool ensureLoaded()
		{
			if (!loaded)
			{
				Assembly assembly = null;
				Type type = null;
				foreach (Assembly loadedAssembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					if (loadedAssembly.GetName().Name.StartsWith("pelriVioCommonCpp"))
					{
						assembly = loadedAssembly;
						break;
					}
				}
				if (assembly != null)
				{
					foreach (Type exportedType in assembly.GetExportedTypes())
					{
						if (exportedType.Name == "SharedParamDescriptionsWrapper")
						{
							type = exportedType;
							break;
						}
					}
				}
				if (type != null)
				{
					method = type.GetMethod("getDescription");
				}
			}
			// Set even when the search failed, so the assemblies are scanned only on the first
			// call and an assembly loaded later is not picked up.
			loaded = true;
			return method != null;
		}

		internal static string getDescription(string sParamName)
		{
			ensureLoaded();
			if (method != null)
			{
				// Invoked with a null target, so getDescription is called as a static method.
				return (string)method.Invoke(null, new object[] { sParamName });
			}
			return "";
		}
	}
}
