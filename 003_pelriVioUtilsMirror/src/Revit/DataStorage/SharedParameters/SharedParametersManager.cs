using Autodesk.Revit.UI;
using System.Collections.Generic;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
	/// <summary>
	/// The one place that holds the shared parameter state of the session: the application, the
	/// groups and the writing cache.
	/// </summary>
	public class SharedParametersManager
	{
		private static SharedParametersManager instance = null;

		internal UIApplication uiApp;
		internal Dictionary<string, GroupEntity> groupsByName = new Dictionary<string, GroupEntity>();
		internal WritingCache writingCache = new WritingCache();

		public static SharedParametersManager getInstance()
		{
			if( instance == null )
				instance = new SharedParametersManager();

			return instance;
		}

		public static SharedParametersManager getInstance( UIApplication uiApp )
		{
			SharedParametersManager manager = getInstance();
			manager.uiApp = uiApp;

			return manager;
		}

		public void enableCache()
		{
			writingCache.enable();
		}

		public void disableCache()
		{
			writingCache.disable();
		}
	}
}
