using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit
{
	/// <summary>
	/// Answers Revit when a family being loaded is already in the document: whether the loaded
	/// version replaces it, and whether its parameter values overwrite those of the existing types.
	/// A shared family found in the document is taken from the loaded family as well.
	/// </summary>
	public class FamilyLoadOptions : IFamilyLoadOptions
	{
		private bool bOverwriteFamily;
		private bool bOverwriteParameterValues;

		public FamilyLoadOptions( bool bOverwriteFamily, bool bOverwriteParameterValues )
		{
			this.bOverwriteFamily = bOverwriteFamily;
			this.bOverwriteParameterValues = bOverwriteParameterValues;
		}

		public bool OnFamilyFound( bool familyInUse, out bool overwriteParameterValues )
		{
			overwriteParameterValues = bOverwriteParameterValues;
			return bOverwriteFamily;
		}

		public bool OnSharedFamilyFound( Family sharedFamily, bool familyInUse, out FamilySource source, out bool overwriteParameterValues )
		{
			source = FamilySource.Family;
			overwriteParameterValues = bOverwriteParameterValues;
			return bOverwriteFamily;
		}
	}
}
