/*
 * Represents a named parameter group with an id and a kind. create registers each new group by
 * name in the SharedParametersManager map, getByName reads it back from that map, and
 * getAsSharedParameterFileLine renders the group as a tab-separated GROUP line.
 */
using System;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
	public class GroupEntity
	{
		public enum EGroupType { eInvalid, eLinear, eCustom, eCustomFixedGuid };

		public int id;
		public String sGroupName;
		public EGroupType groupType;
		
		public static GroupEntity create( String sGroupName, EGroupType groupType )
		{
			GroupEntity g = new GroupEntity( sGroupName, groupType );
			
			SharedParametersManager.getInstance().groupsByName.Add( sGroupName, g );
			
			return g;
		}

		public GroupEntity( String sGroupName, EGroupType groupType )
		{
			this.sGroupName = sGroupName;
			id = 0;

			this.groupType = groupType;
		}
		
		/// <summary>
		/// Two distinct instances count as equal when their id, name and kind all match.
		/// </summary>
		public bool equals( GroupEntity groupEntity )
		{
			if( groupEntity == null )
				return false;

			if( this == groupEntity )
				return true;

			if( groupEntity == null )
				return false;

			if( id != groupEntity.id )
				return false;

			if( sGroupName != groupEntity.sGroupName )
				return false;

			if( groupType != groupEntity.groupType )
				return false;

			return true;
		}

		public static GroupEntity getByName( String sName )
		{
			GroupEntity g = null;

			SharedParametersManager.getInstance().groupsByName.TryGetValue( sName, out g );

			return g;
		}

		/// <summary>
		/// Writes the id argument, not the id field; e.g. id 3 and name Walls give GROUP, 3 and
		/// Walls joined by tabs.
		/// </summary>
		public String getAsSharedParameterFileLine( int id )
		{
			return String.Format( "GROUP\t{0}\t{1}", id, sGroupName );
		}
	}
}
