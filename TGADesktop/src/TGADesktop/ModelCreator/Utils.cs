using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace TGADesktop.ModelCreator
{
	/// <summary>
	/// Conversions and checks of the model creator.
	/// </summary>
	internal static class Utils
	{
		/// <summary>
		/// Millimetres (product data) to feet (Revit's internal unit).
		/// </summary>
		public static double MMtoFT(double dMM)
		{
			return dMM / 304.8;
		}

		/// <summary>
		/// True when both connectors are given and their normals point in opposite directions along
		/// the one line through both origins.
		/// </summary>
		public static bool areNormalsOpposite(XYZ normal1, XYZ origin1, XYZ normal2, XYZ origin2)
		{
			if (normal1 == null || origin1 == null || normal2 == null || origin2 == null)
				return false;

			if (!normal1.Normalize().IsAlmostEqualTo(normal2.Normalize().Negate()))
				return false;

			XYZ between = origin2 - origin1;
			return between.IsZeroLength() || between.Normalize().CrossProduct(normal1.Normalize()).IsZeroLength();
		}

		/// <summary>
		/// The air terminal's flow follows the parameter of that name: its value is written into
		/// the instance's air flow.
		/// </summary>
		public static void associateAirFlowParam(UIApplication uiApp, FamilyInstance familyInstance, string sParamName)
		{
			Parameter source = familyInstance.LookupParameter(sParamName);
			Parameter flow = familyInstance.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_PARAM);
			if (source == null || flow == null || flow.IsReadOnly || source.StorageType != StorageType.Double)
				return;

			flow.Set(source.AsDouble());
		}
	}
}
