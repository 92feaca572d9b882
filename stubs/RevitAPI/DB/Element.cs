// Stand-in for Revit (the host): elements, their parameters, categories and locations.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
	public partial class Element
	{
		private string name = "";
		internal readonly List<Parameter> parameters = new List<Parameter>();
		internal readonly Dictionary<Guid, Entity> entities = new Dictionary<Guid, Entity>();
		internal ElementId typeId = ElementId.InvalidElementId;
		private Location location;

		public Document Document { get; internal set; }

		public ElementId Id { get; internal set; } = ElementId.InvalidElementId;

		public string UniqueId { get; internal set; } = "";

		public Category Category { get; set; }

		public Location Location { get { return location; } set { location = value; if (value != null) value.owner = this; } }

		public bool IsValidObject => Document != null && Document.GetElement(Id) == this;

		public virtual string Name
		{
			get { return name; }
			set
			{
				string old = name;
				Document?.Changed(this, () => name = old);
				name = value;
			}
		}

		public ElementId GetTypeId() => typeId;

		public ParameterSet Parameters => new ParameterSet(parameters);

		public Parameter LookupParameter(string name) => parameters.FirstOrDefault(p => p.Definition.Name == name);

		public IList<Parameter> GetParameters(string name) => parameters.Where(p => p.Definition.Name == name).ToList();

		public Parameter get_Parameter(BuiltInParameter parameterId) => parameters.FirstOrDefault(p => (p.Definition as InternalDefinition)?.BuiltInParameter == parameterId && parameterId != BuiltInParameter.INVALID);

		public Parameter get_Parameter(Guid guid) => parameters.FirstOrDefault(p => p.IsShared && p.GUID == guid);

		/// <summary>Adds a parameter to the element (the model's own parameters; shared ones come through bindings).</summary>
		public Parameter AddParameter(Definition definition, StorageType storageType, object value = null, bool isReadOnly = false)
		{
			Parameter p = new Parameter(this, definition, storageType, isReadOnly);
			if (value != null)
				p.value = value;
			Document?.Changed(this, () => parameters.Remove(p));
			parameters.Add(p);
			return p;
		}

		public Entity GetEntity(Schema schema)
		{
			Entity e;
			return entities.TryGetValue(schema.GUID, out e) ? e.Copy() : new Entity();
		}

		public void SetEntity(Entity entity)
		{
			Guid guid = entity.Schema.GUID;
			Entity old;
			bool had = entities.TryGetValue(guid, out old);
			Document?.Changed(this, () => { if (had) entities[guid] = old; else entities.Remove(guid); });
			entities[guid] = entity.Copy();
		}

		public bool DeleteEntity(Schema schema)
		{
			Entity old;
			if (!entities.TryGetValue(schema.GUID, out old))
				return false;
			Document?.Changed(this, () => entities[schema.GUID] = old);
			return entities.Remove(schema.GUID);
		}

		public IList<Guid> GetEntitySchemaGuids() => entities.Keys.ToList();

		/// <summary>Elements that Revit deletes together with the one they depend on.</summary>
		internal virtual bool DependsOn(ElementId id) => typeId == id;
	}

	public class ElementType : Element
	{
	}

	public class Instance : Element
	{
		public Transform Transform { get; set; } = Transform.Identity;

		public Transform GetTransform() => new Transform(Transform);

		public virtual Transform GetTotalTransform() => GetTransform();
	}

	public partial class Location
	{
	}

	public class LocationPoint : Location
	{
		public LocationPoint(XYZ point, double rotation = 0) { Point = point; Rotation = rotation; }

		public XYZ Point { get; set; }

		public double Rotation { get; set; }
	}

	public class LocationCurve : Location
	{
		public LocationCurve(Curve curve) { Curve = curve; }

		public Curve Curve { get; set; }
	}

	public class Category
	{
		private static readonly Dictionary<BuiltInCategory, Category> s_categories = new Dictionary<BuiltInCategory, Category>();

		private Category(BuiltInCategory builtInCategory)
		{
			Id = new ElementId(builtInCategory);
			Name = builtInCategory.ToString().Substring(4);
		}

		public ElementId Id { get; }

		public string Name { get; }

		public static Category GetCategory(Document document, BuiltInCategory builtInCategory) => Of(builtInCategory);

		public static Category GetCategory(Document document, ElementId categoryId) => Of((BuiltInCategory)categoryId.IntegerValue);

		internal static Category Of(BuiltInCategory builtInCategory)
		{
			lock (s_categories)
			{
				Category c;
				if (!s_categories.TryGetValue(builtInCategory, out c))
					s_categories[builtInCategory] = c = new Category(builtInCategory);
				return c;
			}
		}
	}
}
