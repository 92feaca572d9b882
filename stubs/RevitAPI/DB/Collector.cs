// Stand-in for Revit (the host): element collection and filters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public abstract class ElementFilter
	{
		public abstract bool PassesFilter(Element element);
	}

	public class ElementIsElementTypeFilter : ElementFilter
	{
		private readonly bool inverted;

		public ElementIsElementTypeFilter(bool inverted = false) { this.inverted = inverted; }

		public override bool PassesFilter(Element element) => (element is ElementType) != inverted;
	}

	public class ElementClassFilter : ElementFilter
	{
		private readonly Type type;

		public ElementClassFilter(Type type) { this.type = type; }

		public override bool PassesFilter(Element element) => type.IsInstanceOfType(element);
	}

	public class ElementCategoryFilter : ElementFilter
	{
		private readonly ElementId categoryId;

		public ElementCategoryFilter(BuiltInCategory category) { categoryId = new ElementId(category); }

		public ElementCategoryFilter(ElementId categoryId) { this.categoryId = categoryId; }

		public override bool PassesFilter(Element element) => element.Category != null && element.Category.Id == categoryId;
	}

	public class LogicalOrFilter : ElementFilter
	{
		private readonly ElementFilter[] filters;

		public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2) { filters = new[] { filter1, filter2 }; }

		public LogicalOrFilter(IList<ElementFilter> filters) { this.filters = filters.ToArray(); }

		public override bool PassesFilter(Element element) => filters.Any(f => f.PassesFilter(element));
	}

	public class LogicalAndFilter : ElementFilter
	{
		private readonly ElementFilter[] filters;

		public LogicalAndFilter(ElementFilter filter1, ElementFilter filter2) { filters = new[] { filter1, filter2 }; }

		public LogicalAndFilter(IList<ElementFilter> filters) { this.filters = filters.ToArray(); }

		public override bool PassesFilter(Element element) => filters.All(f => f.PassesFilter(element));
	}

	public class FilteredElementCollector : IEnumerable<Element>
	{
		private IEnumerable<Element> elements;

		/// <summary>
		/// A collector needs no filter in this stub: with none it yields every element, while Revit
		/// throws an InvalidOperationException when a collector without a filter is iterated or its
		/// elements or ids are read.
		/// </summary>
		public FilteredElementCollector(Document document) { elements = document.AllElements.ToList(); }

		public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
		{
			elements = elementIds.Select(document.GetElement).Where(e => e != null).ToList();
		}

		public FilteredElementCollector WherePasses(ElementFilter filter)
		{
			elements = elements.Where(filter.PassesFilter);
			return this;
		}

		public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));

		public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));

		public FilteredElementCollector OfCategoryId(ElementId categoryId) => WherePasses(new ElementCategoryFilter(categoryId));

		public FilteredElementCollector WhereElementIsElementType() => WherePasses(new ElementIsElementTypeFilter());

		public FilteredElementCollector WhereElementIsNotElementType() => WherePasses(new ElementIsElementTypeFilter(true));

		public FilteredElementCollector Excluding(ICollection<ElementId> idsToExclude)
		{
			elements = elements.Where(e => !idsToExclude.Contains(e.Id));
			return this;
		}

		public IList<Element> ToElements() => elements.ToList();

		public ICollection<ElementId> ToElementIds() => elements.Select(e => e.Id).ToList();

		public Element FirstElement() => elements.FirstOrDefault();

		/// <summary>
		/// When no element passes, this stub gives null, unlike Revit, which gives
		/// ElementId.InvalidElementId.
		/// </summary>
		public ElementId FirstElementId() => elements.FirstOrDefault()?.Id;

		public int GetElementCount() => elements.Count();

		public IEnumerator<Element> GetEnumerator() => elements.ToList().GetEnumerator();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
