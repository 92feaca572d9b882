// Stand-in for Revit (the host): the active view, 3D views and their family types, and view filters
// with their graphic overrides. The stand-in draws nothing: a filter keeps its categories and rules
// and a view keeps its filters and overrides, but nothing is shown with them.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public enum ViewFamily { Invalid, FloorPlan, ThreeDimensional }

	public partial class Document
	{
		/// <summary>The view the user works in (the host opens it; Revit's is read-only).</summary>
		public View ActiveView { get; set; }
	}

	public class ViewFamilyType : ElementType
	{
		/// <summary>A view type of the project (Revit's projects come with them; the host makes them).</summary>
		public ViewFamilyType(ViewFamily viewFamily, string name)
		{
			ViewFamily = viewFamily;
			Name = name;
		}

		public ViewFamily ViewFamily { get; }
	}

	public class View3D : View
	{
		private View3D(string name) : base(ViewType.ThreeD, name) { }

		public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
		{
			if ((document.GetElement(viewFamilyTypeId) as ViewFamilyType)?.ViewFamily != ViewFamily.ThreeDimensional)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The view family type is not a 3D view type.");
			var view = new View3D("3D View " + (document.AllElements.OfType<View3D>().Count() + 1)) { typeId = viewFamilyTypeId };
			return document.AddElement(view);
		}
	}

	public partial class View
	{
		private readonly List<ElementId> filters = new List<ElementId>();
		private readonly Dictionary<ElementId, OverrideGraphicSettings> filterOverrides = new Dictionary<ElementId, OverrideGraphicSettings>();

		public void AddFilter(ElementId filterElementId)
		{
			if (!(Document.GetElement(filterElementId) is FilterElement) || filters.Contains(filterElementId))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The filter does not exist or is already applied to the view.");
			Document.Changed(this, () => filters.Remove(filterElementId));
			filters.Add(filterElementId);
		}

		public ICollection<ElementId> GetFilters() => filters.ToList();

		public OverrideGraphicSettings GetFilterOverrides(ElementId filterElementId)
		{
			OverrideGraphicSettings settings;
			return filterOverrides.TryGetValue(filterElementId, out settings) ? settings : new OverrideGraphicSettings();
		}

		public void SetFilterOverrides(ElementId filterElementId, OverrideGraphicSettings overrideGraphicSettings)
		{
			if (!filters.Contains(filterElementId))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The filter is not applied to the view.");
			OverrideGraphicSettings old;
			bool had = filterOverrides.TryGetValue(filterElementId, out old);
			Document.Changed(this, () => { if (had) filterOverrides[filterElementId] = old; else filterOverrides.Remove(filterElementId); });
			filterOverrides[filterElementId] = overrideGraphicSettings;
		}
	}

	/// <summary>
	/// Only two projection colours are kept here. Revit's OverrideGraphicSettings also carries line
	/// weights, patterns, halftone and transparency.
	/// </summary>
	public class OverrideGraphicSettings
	{
		public Color ProjectionLineColor { get; private set; }

		public Color ProjectionFillColor { get; private set; }

		public OverrideGraphicSettings SetProjectionLineColor(Color color)
		{
			ProjectionLineColor = color;
			return this;
		}

		public OverrideGraphicSettings SetProjectionFillColor(Color color)
		{
			ProjectionFillColor = color;
			return this;
		}
	}

	public class FilterElement : Element
	{
	}

	public class ParameterFilterElement : FilterElement
	{
		internal List<ElementId> categories;
		internal List<FilterRule> rules;

		public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories, IList<FilterRule> rules)
		{
			if (document.AllElements.OfType<FilterElement>().Any(f => f.Name == name))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The filter name is already in use.");
			return document.AddElement(new ParameterFilterElement { Name = name, categories = categories.ToList(), rules = rules.ToList() });
		}
	}

	/// <summary>
	/// Here a plain holder of parameter, value and case flag. In Revit, FilterRule is an abstract
	/// base, and the factory returns a string rule that can test elements.
	/// </summary>
	public class FilterRule
	{
		internal ElementId parameter;
		internal string value;
		internal bool caseSensitive;
	}

	public static class ParameterFilterRuleFactory
	{
		public static FilterRule CreateEqualsRule(ElementId parameter, string value, bool caseSensitive) => new FilterRule { parameter = parameter, value = value, caseSensitive = caseSensitive };
	}
}
