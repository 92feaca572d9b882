using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TGADesktop.telreTor;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
	/// <summary>
	/// The one place that holds the shared parameter state of the session: the application, the
	/// groups, the writing cache and the settings. It hands out the writing transactions.
	/// </summary>
	public class SharedParametersManager
	{
		private static SharedParametersManager instance = null;

		/// <summary>
		/// The parameter group under which the liNear parameters show in Revit, and the one of its
		/// building services parameters.
		/// </summary>
		public static BuiltInParameterGroup builtInParamGroup = BuiltInParameterGroup.PG_DATA;
		public static BuiltInParameterGroup builtInParamGroupMechall = BuiltInParameterGroup.PG_MECHANICAL;
		/// <summary>
		/// The type of the text parameters.
		/// </summary>
		public static ParameterType linText = ParameterType.Text;
		public static bool bDebugOutput = false;

		/// <summary>
		/// The settings file that ships in the Support folder: lines "key=value", ";" starts a comment.
		/// </summary>
		private const string SETTINGS_FILE = "SharedParameters.ini";
		private static Dictionary<string, string> settings = null;

		internal UIApplication uiApp;
		internal Dictionary<string, GroupEntity> groupsByName = new Dictionary<string, GroupEntity>();
		internal Dictionary<int, GroupEntity> groupsById = new Dictionary<int, GroupEntity>();
		internal WritingCache writingCache = new WritingCache();
		/// <summary>
		/// The GUIDs of the definitions that the shared parameter file holds, as the last
		/// syncSharedParameterFile found them; the writing transactions add the ones they append.
		/// </summary>
		internal Dictionary<Guid, bool> guid2Bool = new Dictionary<Guid, bool>();
		internal DateTime latestChangeSharedParamsFile;
		private Dictionary<Document, TagsCache> tagsCaches = new Dictionary<Document, TagsCache>();

		/// <summary>
		/// The first call registers the standard groups, which the parameters of ParamNameMapper
		/// name.
		/// </summary>
		public static SharedParametersManager getInstance()
		{
			if( instance == null )
			{
				instance = new SharedParametersManager();
				SharedParamDefs.initParameterGroups();
			}

			return instance;
		}

		public static SharedParametersManager getInstance( UIApplication uiApp )
		{
			SharedParametersManager manager = getInstance();
			manager.uiApp = uiApp;

			return manager;
		}

		/// <summary>
		/// Also drops the tag caches, so that the tag families are read again.
		/// </summary>
		public void enableCache()
		{
			writingCache.enable();
			tagsCaches.Clear();
		}

		public void disableCache()
		{
			writingCache.disable();
		}

		#region settings

		/// <summary>
		/// The add-in's module where it is installed (also when the host runs a shadow copy of
		/// it); its Support folder is beside it ("..\Support").
		/// </summary>
		public static string getRevitMainPath()
		{
			return new Uri( typeof( SharedParametersManager ).Assembly.CodeBase ).LocalPath;
		}

		private static string getSetting( string sKey )
		{
			if( settings == null )
			{
				settings = new Dictionary<string, string>();
				string sPath = Path.Combine( getRevitMainPath(), "..", "Support", SETTINGS_FILE );
				foreach( string sLine in File.Exists( sPath ) ? File.ReadAllLines( sPath ) : new string[ 0 ] )
				{
					int iEqual = sLine.IndexOf( '=' );
					if( iEqual > 0 && !sLine.StartsWith( ";" ) )
						settings[ sLine.Substring( 0, iEqual ).Trim() ] = sLine.Substring( iEqual + 1 ).Trim();
				}
			}

			string sValue;
			settings.TryGetValue( sKey, out sValue );
			return sValue ?? "";
		}

		/// <summary>
		/// Whether the liNear parameters go to a shared parameter file of their own
		/// (getSharedParamsDefFilePath) instead of the one Revit has set.
		/// </summary>
		public static bool getSetting_WriteLinearParamsToSeparateFile()
		{
			return getSetting( "WriteLinearParamsToSeparateFile" ) == "1";
		}

		/// <summary>
		/// The shared parameter file of the liNear parameters, also the one made when Revit has
		/// none: the settings name it relative to the Support folder (or with a full path).
		/// </summary>
		public static string getSharedParamsDefFilePath()
		{
			return Path.GetFullPath( Path.Combine( getRevitMainPath(), "..", "Support", getSetting( "SharedParamsDefFile" ) ) );
		}

		public static bool isActiveSharedParamsFileLinearFile()
		{
			string sActive = getInstance().uiApp.Application.SharedParametersFilename;
			return !String.IsNullOrEmpty( sActive ) && Path.GetFullPath( sActive ) == getSharedParamsDefFilePath();
		}

		#endregion settings

		/// <summary>
		/// Brings the shared parameter file in line with the parameters to be written, as the
		/// user's import into it would: each of their groups gets the id of its GROUP line (a new
		/// line when the file has none), a PARAM line of theirs that differs from theirs is dropped
		/// so that it is written anew, and guid2Bool then holds the GUIDs that the file defines.
		/// </summary>
		internal void syncSharedParameterFile( IEnumerable<ParamToBeWritten> paramsToBeWritten )
		{
			string sPath = uiApp.Application.SharedParametersFilename;
			List<string> lines = File.ReadAllLines( sPath ).ToList();

			Dictionary<string, int> groupIds = new Dictionary<string, int>();
			foreach( string[] fields in lines.Select( l => l.Split( '\t' ) ).Where( f => f[ 0 ] == "GROUP" && f.Length > 2 ) )
				groupIds[ fields[ 2 ] ] = int.Parse( fields[ 1 ] );

			foreach( ParamToBeWritten ptbw in paramsToBeWritten )
			{
				GroupEntity g = GroupEntity.getByName( ptbw.groupName );
				if( g == null )
					continue;

				int id;
				if( !groupIds.TryGetValue( g.sGroupName, out id ) )
				{
					id = groupIds.Count == 0 ? 1 : groupIds.Values.Max() + 1;
					groupIds.Add( g.sGroupName, id );
					lines.Insert( lines.FindLastIndex( l => l.StartsWith( "GROUP\t" ) || l.StartsWith( "*GROUP" ) ) + 1, g.getAsSharedParameterFileLine( id ) );
				}
				g.id = id;
				groupsById[ id ] = g;

				string sLine = ptbw.getAsSharedParameterFileLine();
				lines.RemoveAll( l => getGuidOfParamLine( l ) == ptbw.guid && l != sLine );
			}

			guid2Bool.Clear();
			foreach( string sLine in lines )
				if( getGuidOfParamLine( sLine ) != Guid.Empty )
					guid2Bool[ getGuidOfParamLine( sLine ) ] = true;

			File.WriteAllLines( sPath, lines, Encoding.Unicode );
			latestChangeSharedParamsFile = new FileInfo( sPath ).LastWriteTime;
		}

		private static Guid getGuidOfParamLine( string sLine )
		{
			string[] fields = sLine.Split( '\t' );
			Guid guid;
			return fields[ 0 ] == "PARAM" && fields.Length > 1 && Guid.TryParse( fields[ 1 ], out guid ) ? guid : Guid.Empty;
		}

		/// <summary>
		/// The tag families of the document with the parameter names their texts use, read once
		/// while the cache is enabled.
		/// </summary>
		internal TagsCache getTagsCache( Document doc )
		{
			TagsCache tagsCache;
			if( !tagsCaches.TryGetValue( doc, out tagsCache ) )
				tagsCaches[ doc ] = tagsCache = new TagsCache( doc );

			return tagsCache;
		}

		#region writing

		public WritingParamTransaction writeParameters( FamilyInstance familyInstance )
		{
			return new WritingParamTransaction( uiApp, familyInstance );
		}

		public WritingParamTransaction writeParameters( Document familyDocument )
		{
			return new WritingParamTransaction( uiApp, familyDocument );
		}

		/// <summary>
		/// Writes the parameters of the ProNode's children to the element of the active document.
		/// </summary>
		public bool writeParamsViaProNode( ProNode sharedParamsProNode, ElementId elementId )
		{
			return new WritingTransaction_ToElement( uiApp ).toElementViaProNode( sharedParamsProNode, elementId ).submit();
		}

		/// <param name="onlyThoseParameterNames">null for all of them</param>
		public bool writeParamsViaProNode( ProNode sharedParamsProNode, FamilyInstance familyInstance, bool dontWriteLinParams, List<string> onlyThoseParameterNames )
		{
			return new WritingTransaction_ToElement( uiApp ).toElementViaProNode( sharedParamsProNode, familyInstance, dontWriteLinParams, onlyThoseParameterNames ).submit();
		}

		/// <summary>
		/// Adds the parameters of the ProNode's children to the family document as family
		/// parameters (the family document has an open transaction).
		/// </summary>
		public bool writeInternalDefinitionsViaProNode( ProNode sharedParamsProNode, Document familyDocument )
		{
			return new WritingTransaction_InternalDefs( uiApp, familyDocument ).viaProNode( sharedParamsProNode ).submit();
		}

		#endregion writing
	}
}
