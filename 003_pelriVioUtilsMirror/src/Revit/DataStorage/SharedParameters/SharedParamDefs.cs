using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
	/// <summary>
	/// Names of the standard field groups and the known field list.
	/// </summary>
	public class SharedParamDefs
	{
		public class ParamGroups
		{
			/// <summary>
			/// The empty name marks the absence of a group and is never registered in
			/// initParameterGroups.
			/// </summary>
			public static string INVALID				= "";
			/// <summary>
			/// This group receives every parameter taken from the model, through
			/// ParamToBeWritten.groupName.
			/// </summary>
			public static string THIRD_PARTY			= "liNear_ThirdParty";
			public static string LINEAR_COMMON			= "liNear_Common";
			public static string LINEAR_PRODUCT_DATA	= "liNear_ProductData";
			public static string LINEAR_HEIZUNG			= "liNear_Heating";
			public static string LINEAR_KAELTE          = "liNear_Cooling";
			public static string LINEAR_TRINKWASSER		= "liNear_Potable";
			public static string LINEAR_ABWASSER		= "liNear_Waste";
			public static string LINEAR_GAS			 	= "liNear_Gas";
			public static string LINEAR_LUFTKANAL		= "liNear_Ventilation";
			public static string LINEAR_BUILDING		= "liNear_Building";
			public static string LINEAR_VOID_PLANNING	= "liNear_VoidPlanning";
		}

		/// <summary>
		/// Registers every group except INVALID; all product groups are eLinear, and only the
		/// third-party group is eCustom. Call this before any field refers to a group by name.
		/// </summary>
		public static void initParameterGroups()
		{
			GroupEntity.create (ParamGroups.LINEAR_COMMON			 , GroupEntity.EGroupType.eLinear);            
			GroupEntity.create (ParamGroups.LINEAR_PRODUCT_DATA		 , GroupEntity.EGroupType.eLinear);            
			GroupEntity.create (ParamGroups.LINEAR_HEIZUNG			 , GroupEntity.EGroupType.eLinear);            
			GroupEntity.create (ParamGroups.LINEAR_KAELTE			 , GroupEntity.EGroupType.eLinear);            
			GroupEntity.create (ParamGroups.LINEAR_TRINKWASSER		 , GroupEntity.EGroupType.eLinear);            
			GroupEntity.create (ParamGroups.LINEAR_ABWASSER			 , GroupEntity.EGroupType.eLinear);            
			GroupEntity.create (ParamGroups.LINEAR_GAS				 , GroupEntity.EGroupType.eLinear);            
			GroupEntity.create (ParamGroups.LINEAR_LUFTKANAL		 , GroupEntity.EGroupType.eLinear);            
			GroupEntity.create (ParamGroups.LINEAR_BUILDING			 , GroupEntity.EGroupType.eLinear);            
			GroupEntity.create (ParamGroups.LINEAR_VOID_PLANNING	 , GroupEntity.EGroupType.eLinear);            
			GroupEntity.create (ParamGroups.THIRD_PARTY				 , GroupEntity.EGroupType.eCustom);            
		}

		/// <summary>
		/// Order matters wherever values are used by position, so append new entries at the end.
		/// </summary>
		public enum EParams
		{
			LIN_ARTICLE_NUMBER,
			LIN_DIMENSIONS_DESCRIPTION,
			LIN_SHORT_DESCRIPTION,
			LIN_LONG_DESCRIPTION,
			LIN_MANUFACTURER,
			LIN_ROOM_NAME,
			LIN_ROOM_NUMBER,
			LIN_APARTMENT_NAME,
			LIN_APARTMENT_NUMBER,
			LIN_MANUFACTURER_URL,
			LIN_EAN_GTIN,
			LIN_STLB,
			LIN_PRODUCT_URL,
			
		};
	}
}
