using System;
using System.Reflection;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
	internal class SharedParamDescriptionReflector
	{
		private static MethodInfo method = null;

		private static bool loaded = false;

		/// <summary>
		/// Resolves the method once per AppDomain; loaded is set even when nothing is found, so a
		/// later-loaded assembly is never picked up.
		/// </summary>
		private static bool ensureLoaded()
		{
			if (!loaded)
			{
				Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
				Assembly assembly = null;
				Type type = null;
				foreach (Assembly assembly2 in assemblies)
				{
					// Matches by name prefix only, taking the first loaded assembly that fits.
					if (assembly2.GetName().Name.StartsWith("pelriVioCommonCpp"))
					{
						assembly = assembly2;
						break;
					}
				}
				if (assembly != null)
				{
					Type[] exportedTypes = assembly.GetExportedTypes();
					foreach (Type type2 in exportedTypes)
					{
						if (type2.Name == "SharedParamDescriptionsWrapper")
						{
							type = type2;
							break;
						}
					}
				}
				if (type != null)
				{
					// getDescription is invoked as static with one string argument.
					method = type.GetMethod("getDescription");
				}
			}
			loaded = true;
			return method != null;
		}

		internal static string getDescription(string sParamName)
		{
			ensureLoaded();
			if (method != null)
			{
				return (string)method.Invoke(null, new object[1] { sParamName });
			}
			// Returns an empty string, not null, when the method could not be resolved.
			return "";
		}
	}
}
