using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Windows;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
	/// <summary>
	/// Per-session cache of shared parameter definitions; while disabled (cacheData null) every
	/// getter re-reads from the model or the shared parameter file and nothing is stored.
	/// </summary>
	internal class WritingCache
	{
		internal class WritingCacheData
		{
			/// <summary>
			/// did we check whether the sharedparams-file contents and the internal document shared params are already in sync?
			/// </summary>
			internal bool sharedParamsFileSyncedInitially = false;

			/// <summary>
			/// did we already read in the groups from the shared params file to the internal list of groups
			/// </summary>
			internal bool groupsReadIn = false;

			// NOTE: Consider: If INternalDefinitions have been written to a document and then username or installation id changes, we may end up with identical Guids.
			//
			// key: param guid
			// value: internaldef
			// 
			internal Dictionary<Guid, InternalDefinition> mpGuid2InternalDefinition;

			// key: param guid
			// value: externaldef
			// 
			internal Dictionary<Guid, ExternalDefinition> mpGuid2ExternalDefinition;

			// key: constructed name (group name + param name)
			// value: externaldef
			// 
			internal Dictionary<String, ExternalDefinition> mpName2ExternalDefinition;

			// key: param guid
			// value: true/false
			// 
			internal Dictionary<Guid, bool> mpParamNamesAlreadyWrittenToSharedParamsFile = new Dictionary<Guid, bool>();

			// key: id and unique id of a tagged element
			// value: ids of the families of the tags on it
			// 
			internal Dictionary<String, List<ElementId>> mpTaggedElement2TagFamilyIds;
		}

		private WritingCacheData cacheData = null;

		/// <summary>
		/// Replaces any earlier cache data, so all maps and flags start empty and unset again.
		/// </summary>
		internal void enable()
		{
			cacheData = new WritingCacheData();
		}

		/// <summary>
		/// After this, isGroupsToBeReadIn and isSharedParametersFileToBeSynced always return true
		/// and the setters do nothing.
		/// </summary>
		internal void disable()
		{
			cacheData = null;
		}

		private bool isCacheEnabled()
		{
			return cacheData != null;
		}

		// did we already read in the groups from the shared params file to the internal list of groups
		//
		internal bool isGroupsToBeReadIn()
		{
			// Without a cache nothing is remembered, so the groups must always be read again.
			if( cacheData == null )
				return true;

			return !cacheData.groupsReadIn;
		}

		// should the shared param file contents be in sync with the Internaldefinitions AND should this thus be checked / performed?
		//
		internal bool isSharedParametersFileToBeSynced( IEnumerable<ParamToBeWritten> paramsToBeWritten )
		{
			// Without a cache nothing records a previous sync, so a sync is always requested.
			if( cacheData == null )
				return true;

			// Triggering this step once is necessary, in order to re-write the file contents (because of changes in Revit 2017 modifying the Specification values to be written) - and once should be enough
			//
			if( !cacheData.sharedParamsFileSyncedInitially )
				return true;

			// We could have added some missing entries in the meantime (if new params are to be written) - the others are already in the file
			//
			foreach( ParamToBeWritten ptbw in paramsToBeWritten )
			{
				// NOTE: Consider: If INternalDefinitions have been written to a document and then username or installation id changes, we may end up with identical Guids.
				//
				if( !cacheData.mpParamNamesAlreadyWrittenToSharedParamsFile.ContainsKey( ptbw.guid ) )
					return true;
			}

			// Only reached once an initial sync was recorded and every guid in the list is already
			// marked as written; an empty list also ends here.
			return false;
		}

		internal void setGroupsReadIn()
		{
			if( cacheData == null )
				return;

			cacheData.groupsReadIn = true;
		}

		/// <summary>
		/// Marks every guid in the list as written, so a later isSharedParametersFileToBeSynced
		/// with the same guids returns false.
		/// </summary>
		internal void setSharedParametersFileSyncedInitially( IEnumerable<ParamToBeWritten> paramsToBeWritten )
		{
			if( cacheData == null )
				return;

			cacheData.sharedParamsFileSyncedInitially = true;

			// Only mark these, that have been written
			//
			foreach( ParamToBeWritten ptbw in paramsToBeWritten )
			{
				// NOTE: Consider: If INternalDefinitions have been written to a document and then username or installation id changes, we may end up with identical Guids.
				//
				cacheData.mpParamNamesAlreadyWrittenToSharedParamsFile[ ptbw.guid ] = true;
			}
		}

		// key: guid
		// value: internaldef
		//
		internal Dictionary<Guid, InternalDefinition> getMapGuid2InternalDefinitions( UIApplication uiApp )
		{
			// The cached map is returned as the same instance, so callers that change it also
			// change the cache.
			if( isCacheEnabled() && cacheData.mpGuid2InternalDefinition != null )
				return cacheData.mpGuid2InternalDefinition;

			Dictionary<Guid, InternalDefinition> mpGuid2InternalDefinition = new Dictionary<Guid, InternalDefinition>();

			// Reads only the active document; uiApp.ActiveUIDocument must be non-null.
			FilteredElementCollector col = new FilteredElementCollector( uiApp.ActiveUIDocument.Document );
			col.OfClass( typeof( SharedParameterElement ) );

			foreach( Element el in col )
			{
				SharedParameterElement spe = el as SharedParameterElement;

				Guid guid = spe.GuidValue;

				// this can happen if different internal definitions have the same name...
				//
				if( mpGuid2InternalDefinition.ContainsKey( guid ) )
				{
					// Only looks up the earlier entry; the assignment below still overwrites it,
					// so the last definition with a given guid wins.
					InternalDefinition existingInternalDef = mpGuid2InternalDefinition[ guid ];
				}

				mpGuid2InternalDefinition[ guid ] = spe.GetDefinition();
			}

			// The map is stored only when the cache is enabled, so later calls skip the collector.
			if( isCacheEnabled() )
				cacheData.mpGuid2InternalDefinition = mpGuid2InternalDefinition;

			return mpGuid2InternalDefinition;
		}

		// key: groupname + SEPARATOR_STRING + paramname
		// value: externaldef
		//
		internal Dictionary<String, ExternalDefinition> getMapString2ExternalDefinitions( UIApplication uiApp )
		{
			// Also returns a map filled by an earlier getMapGuid2ExternalDefinitions call, because
			// gatherExternalDefinitions fills both maps together.
			if( isCacheEnabled() && cacheData.mpName2ExternalDefinition != null )
				return cacheData.mpName2ExternalDefinition;
			
			Dictionary<String, ExternalDefinition> mpString2ExternalDefinitions;

			if( isCacheEnabled() )
			{
				// Fills both the name map and the guid map in one pass over the file.
				gatherExternalDefinitions( uiApp );

				mpString2ExternalDefinitions = cacheData.mpName2ExternalDefinition;
			}
			else
			{
				mpString2ExternalDefinitions = new Dictionary<String, ExternalDefinition>();

				DefinitionFile dfile = uiApp.Application.OpenSharedParameterFile();
				// With no shared parameter file an empty map is returned; when the cache is
				// enabled that empty map is cached too.
				if( dfile != null )
				{
					foreach( DefinitionGroup dgroup in dfile.Groups )
					{
						foreach( ExternalDefinition extDef in dgroup.Definitions )
						{
							String sKey = GuidGenerator.getKeyTwoPart( dgroup.Name, extDef.Name );

							// The key is case-sensitive; for duplicates the first entry is kept
							// and a message box is shown for each one.
							if( mpString2ExternalDefinitions.ContainsKey( sKey ) )
							{
								MessageBox.Show( i18n.__TR( "Fehler in der Shared-Parameter-Datei. Es existieren zwei Einträge mit identischer Kombination aus Gruppe und Name." ) );
							}
							else
								mpString2ExternalDefinitions.Add( sKey, extDef );
						}
					}
				}
			}
			
			return mpString2ExternalDefinitions;
		}

		// key: guid
		// value: externaldef
		//
		internal Dictionary<Guid, ExternalDefinition> getMapGuid2ExternalDefinitions( UIApplication uiApp )
		{
			// Shares its data with getMapString2ExternalDefinitions through
			// gatherExternalDefinitions, so whichever is called first reads the file for both.
			if( isCacheEnabled() && cacheData.mpGuid2ExternalDefinition != null )
				return cacheData.mpGuid2ExternalDefinition;
			
			Dictionary<Guid, ExternalDefinition> mpGuid2ExternalDefinitions;

			if( isCacheEnabled() )
			{
				gatherExternalDefinitions( uiApp );

				mpGuid2ExternalDefinitions = cacheData.mpGuid2ExternalDefinition;
			}
			else
			{
				mpGuid2ExternalDefinitions = new Dictionary<Guid, ExternalDefinition>();

				DefinitionFile dfile = uiApp.Application.OpenSharedParameterFile();
				if( dfile != null )
				{
					foreach( DefinitionGroup dgroup in dfile.Groups )
					{
						foreach( ExternalDefinition extDef in dgroup.Definitions )
						{
							// When a guid repeats, the first definition is kept; the message text
							// shown speaks of group and name even though the guid is what repeats.
							if( mpGuid2ExternalDefinitions.ContainsKey( extDef.GUID ) )
							{
								MessageBox.Show( i18n.__TR( "Fehler in der Shared-Parameter-Datei. Es existieren zwei Einträge mit identischer Kombination aus Gruppe und Name." ) );
							}
							else
								mpGuid2ExternalDefinitions.Add( extDef.GUID, extDef );
						}
					}
				}
			}
			
			return mpGuid2ExternalDefinitions;
		}

		/// <summary>
		/// The families of the tags on the element of the active document; null when no tag is on
		/// it.
		/// </summary>
		internal IEnumerable<ElementId> getTagsFamilyIds( String idOrUniqueId )
		{
			Dictionary<String, List<ElementId>> mpTaggedElement2TagFamilyIds = isCacheEnabled() ? cacheData.mpTaggedElement2TagFamilyIds : null;
			if( mpTaggedElement2TagFamilyIds == null )
			{
				mpTaggedElement2TagFamilyIds = new Dictionary<String, List<ElementId>>();
				Document doc = SharedParametersManager.getInstance().uiApp.ActiveUIDocument.Document;
				foreach( IndependentTag tag in new FilteredElementCollector( doc ).OfClass( typeof( IndependentTag ) ) )
				{
					Element tagged = doc.GetElement( tag.TaggedLocalElementId );
					FamilySymbol tagType = doc.GetElement( tag.GetTypeId() ) as FamilySymbol;
					if( tagged == null || tagType == null )
						continue;
					List<ElementId> ids;
					if( !mpTaggedElement2TagFamilyIds.TryGetValue( tagged.UniqueId, out ids ) )
						mpTaggedElement2TagFamilyIds[ tagged.UniqueId ] = mpTaggedElement2TagFamilyIds[ tagged.Id.ToString() ] = ids = new List<ElementId>();
					if( !ids.Contains( tagType.Family.Id ) )
						ids.Add( tagType.Family.Id );
				}
				if( isCacheEnabled() )
					cacheData.mpTaggedElement2TagFamilyIds = mpTaggedElement2TagFamilyIds;
			}

			List<ElementId> tagFamilyIds;
			mpTaggedElement2TagFamilyIds.TryGetValue( idOrUniqueId, out tagFamilyIds );
			return tagFamilyIds;
		}

		/// <summary>
		/// Requires the cache to be enabled, since it writes into cacheData; both callers check
		/// this first.
		/// </summary>
		private void gatherExternalDefinitions( UIApplication uiApp )
		{
			// Both maps are rebuilt from scratch, so entries from an earlier read are dropped.
			cacheData.mpGuid2ExternalDefinition = new Dictionary<Guid, ExternalDefinition>();
			cacheData.mpName2ExternalDefinition = new Dictionary<string, ExternalDefinition>();

			DefinitionFile dfile = uiApp.Application.OpenSharedParameterFile();
			if( dfile != null )
			{
				foreach( DefinitionGroup dgroup in dfile.Groups )
				{
					foreach( ExternalDefinition extDef in dgroup.Definitions )
					{
						String sKey = GuidGenerator.getKeyTwoPart( dgroup.Name, extDef.Name );

						// The name check and the guid check are independent, so one entry may be
						// added to one map and not the other.
						if( cacheData.mpName2ExternalDefinition.ContainsKey( sKey ) )
						{
							MessageBox.Show( i18n.__TR( "Fehler in der Shared-Parameter-Datei. Es existieren zwei Einträge mit identischer Kombination aus Gruppe und Name." ) );
						}
						else
							cacheData.mpName2ExternalDefinition.Add( sKey, extDef );

						if( cacheData.mpGuid2ExternalDefinition.ContainsKey( extDef.GUID ) )
						{
							MessageBox.Show( i18n.__TR( "Fehler in der Shared-Parameter-Datei. Es existieren zwei Einträge mit identischer Kombination aus Gruppe und Name." ) );
						}
						else
							cacheData.mpGuid2ExternalDefinition.Add( extDef.GUID, extDef );
					}
				}
			}
		}
	}
}
