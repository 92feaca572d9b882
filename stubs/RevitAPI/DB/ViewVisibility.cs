// Stand-in for Revit (the host): what a view shows: the categories hidden in it and the level it
// is associated with (its phase is its VIEW_PHASE parameter). The stand-in draws nothing.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	public partial class View
	{
		/// <summary>Categories that are not drawn, so a view cannot hide them.</summary>
		private static readonly ElementId[] s_notDrawn = { new ElementId(BuiltInCategory.OST_ProjectInformation), new ElementId(BuiltInCategory.OST_Materials) };
		private readonly HashSet<ElementId> hiddenCategories = new HashSet<ElementId>();

		/// <summary>The level of a plan view; null for other views.</summary>
		public Level GenLevel { get; set; }

		public bool CanCategoryBeHidden(ElementId categoryId) => System.Array.IndexOf(s_notDrawn, categoryId) < 0;

		public bool GetCategoryHidden(ElementId categoryId) => hiddenCategories.Contains(categoryId);

		public void SetCategoryHidden(ElementId categoryId, bool hide)
		{
			if (!CanCategoryBeHidden(categoryId))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The category cannot be hidden in this view.");
			bool wasHidden = GetCategoryHidden(categoryId);
			Document?.Changed(this, () => { if (wasHidden) hiddenCategories.Add(categoryId); else hiddenCategories.Remove(categoryId); });
			if (hide)
				hiddenCategories.Add(categoryId);
			else
				hiddenCategories.Remove(categoryId);
		}
	}
}
