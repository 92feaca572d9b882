/*
 * Builds lookup keys by joining a group name, a parameter name and optionally a parameter type
 * with a fixed separator, and splits the parameter name back out of such a key. It also derives a
 * deterministic Guid from the MD5 hash of the three-part key, so the same group, name and type
 * always yield the same Guid.
 */
using Autodesk.Revit.DB;
using System;
using System.Security.Cryptography;
using System.Text;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
	internal class GuidGenerator
	{
		internal const String SEPARATOR_STRING = "h67adh238fhnr52hfbg23k7hiad";

		internal static String getKeyTwoPart( String groupName, String paramName )
		{
			return groupName + GuidGenerator.SEPARATOR_STRING + paramName;
		}

		// This key method contains the paramtype, because the name can be given to different paramtypes if the user wishes so!
		//
		internal static String getKeyThreePart( String groupName, String paramName, ParameterType paramType )
		{
			return groupName + GuidGenerator.SEPARATOR_STRING + paramName + GuidGenerator.SEPARATOR_STRING + paramType.ToString();
		}

		internal static String getParamNameFromTwoPartKey( String twoPartKey )
		{
			// A key without the separator yields one element and so returns ""; a three-part key
			// returns its middle part, the parameter name.
			String[] arr = twoPartKey.Split( new String[] { GuidGenerator.SEPARATOR_STRING }, StringSplitOptions.None );
			
			if( arr.Length < 2 )
				return "";
			
			return arr[ 1 ];
		}

		// generate the guid from the param-specification given
		//
		internal static Guid getGuid( string sGroupName, string sParamName, ParameterType paramType )
		{
			String sKey = sGroupName + GuidGenerator.SEPARATOR_STRING + sParamName + GuidGenerator.SEPARATOR_STRING + paramType.ToString();
			String sHash = "";

			using( MD5 md5 = MD5.Create() )
			{
				byte[] data = md5.ComputeHash( Encoding.UTF8.GetBytes( sKey ) );

				// Each of the 16 hash bytes becomes two lowercase hex digits, giving the 32-digit
				// form that the Guid string constructor accepts.
				for( int i = 0; i < 16; i++ )
					sHash += data[ i ].ToString( "x2" );
			}

			if( sHash.Length < 32 )
				return Guid.Empty;

			return new Guid( sHash );
		}
	}
}
