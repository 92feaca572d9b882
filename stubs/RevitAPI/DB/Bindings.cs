// Stand-in for Revit (the host): parameter bindings of a project document. A shared parameter
// bound to categories becomes a SharedParameterElement of the document, and the elements of those
// categories get the parameter; deleting that element takes the parameter off them again.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class CategorySet : IEnumerable<Category>
	{
		private readonly List<Category> categories = new List<Category>();

		public int Size => categories.Count;

		public bool Contains(Category category) => categories.Any(c => c.Id == category.Id);

		public bool Insert(Category category)
		{
			if (Contains(category))
				return false;
			categories.Add(category);
			return true;
		}

		public IEnumerator<Category> GetEnumerator() => categories.GetEnumerator();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public abstract class Binding
	{
	}

	public abstract class ElementBinding : Binding
	{
		protected ElementBinding(CategorySet categories) { Categories = categories; }

		public CategorySet Categories { get; set; }
	}

	/// <summary>Binds a parameter to the instances (not the types) of its categories.</summary>
	public class InstanceBinding : ElementBinding
	{
		public InstanceBinding(CategorySet categories) : base(categories) { }
	}

	/// <summary>The document's bindings, keyed by the definition of the bound parameter.</summary>
	public class BindingMap
	{
		private readonly Document document;
		private readonly Dictionary<InternalDefinition, Binding> bindings = new Dictionary<InternalDefinition, Binding>();

		internal BindingMap(Document document) { this.document = document; }

		public int Size => bindings.Count;

		public bool Contains(Definition key) => Find(key) != null;

		public Binding get_Item(Definition key)
		{
			InternalDefinition definition = Find(key);
			return definition == null ? null : bindings[definition];
		}

		public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup) => !Contains(key) && Bind(key, item, parameterGroup);

		public bool ReInsert(Definition key, Binding item, BuiltInParameterGroup parameterGroup) => Bind(key, item, parameterGroup);

		/// <summary>A shared definition is found by its GUID, another one as itself.</summary>
		private InternalDefinition Find(Definition key)
		{
			if (key == null)
				throw new Autodesk.Revit.Exceptions.ArgumentNullException("key");
			Guid? guid = (key as ExternalDefinition)?.GUID ?? (key as InternalDefinition)?.sharedGuid;
			return bindings.Keys.FirstOrDefault(d => d == key || guid != null && d.sharedGuid == guid);
		}

		private bool Bind(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
		{
			var external = key as ExternalDefinition;
			InternalDefinition definition = Find(key) ?? SharedParameterElement.Lookup(document, external?.GUID ?? Guid.Empty)?.GetDefinition();
			if (definition == null)
			{
				if (external == null)
					throw new Autodesk.Revit.Exceptions.ArgumentException("Only shared parameters are bound by the stand-in.");
				definition = new InternalDefinition(external.Name, external.ParameterType, BuiltInParameter.INVALID, parameterGroup) { sharedGuid = external.GUID };
				document.AddElement(new SharedParameterElement(definition, external.GUID));
			}
			Binding old;
			bool had = bindings.TryGetValue(definition, out old);
			document.Changed(null, () => { if (had) bindings[definition] = old; else bindings.Remove(definition); });
			bindings[definition] = item;
			CategorySet categories = (item as ElementBinding)?.Categories ?? new CategorySet();
			foreach (Element e in document.AllElements.Where(e => !(e is ElementType) && e.Category != null && categories.Contains(e.Category)).ToList())
				if (e.get_Parameter(external?.GUID ?? definition.sharedGuid.Value) == null)
					e.AddParameter(definition, FamilyManager.StorageTypeOf(definition.ParameterType));
			return true;
		}

		/// <summary>The shared parameter's element was deleted: its binding and its parameters go.</summary>
		internal void Unbind(SharedParameterElement sharedParameter)
		{
			InternalDefinition definition = sharedParameter.GetDefinition();
			Binding old;
			if (bindings.TryGetValue(definition, out old))
			{
				document.Changed(null, () => bindings[definition] = old);
				bindings.Remove(definition);
			}
			foreach (Element e in document.AllElements)
			{
				int index = e.parameters.FindIndex(p => p.Definition == definition);
				if (index < 0)
					continue;
				Parameter p = e.parameters[index];
				document.Changed(e, () => e.parameters.Insert(index, p));
				e.parameters.RemoveAt(index);
			}
		}
	}

	public partial class Document
	{
		private BindingMap parameterBindings;

		public BindingMap ParameterBindings => parameterBindings ?? (parameterBindings = new BindingMap(this));

		public Settings Settings => new Settings();

		partial void Removing(Element element)
		{
			var sharedParameter = element as SharedParameterElement;
			if (sharedParameter != null)
				ParameterBindings.Unbind(sharedParameter);
		}
	}

	public class Settings
	{
		public Categories Categories { get; } = new Categories();
	}

	public class Categories
	{
		public Category get_Item(BuiltInCategory categoryId) => Category.Of(categoryId);
	}

	public partial class Category
	{
		/// <summary>The stand-in's categories are all model categories, which take bound parameters.</summary>
		public bool AllowsBoundParameters => true;
	}
}

namespace Autodesk.Revit.Creation
{
	using Autodesk.Revit.DB;

	/// <summary>What the application creates (Application.Create).</summary>
	public partial class Application
	{
		public CategorySet NewCategorySet() => new CategorySet();

		public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);
	}
}

namespace Autodesk.Revit.ApplicationServices
{
	public partial class Application
	{
		public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();
	}
}
