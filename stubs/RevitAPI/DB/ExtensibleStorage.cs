// Stand-in for Revit (the host): extensible storage. Schemas live for the session; entities are
// stored on elements as copies, as Revit does (a changed entity must be set again).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
	public enum AccessLevel { Public, Vendor, Application }

	public class Schema
	{
		private static readonly Dictionary<Guid, Schema> s_schemas = new Dictionary<Guid, Schema>();
		internal readonly List<Field> fields = new List<Field>();

		internal Schema(Guid guid) { GUID = guid; }

		public Guid GUID { get; }

		public string SchemaName { get; internal set; }

		public string VendorId { get; internal set; }

		public AccessLevel ReadAccessLevel { get; internal set; }

		public AccessLevel WriteAccessLevel { get; internal set; }

		public static Schema Lookup(Guid guid)
		{
			lock (s_schemas)
			{
				Schema s;
				return s_schemas.TryGetValue(guid, out s) ? s : null;
			}
		}

		internal static void Register(Schema schema)
		{
			lock (s_schemas)
			{
				if (s_schemas.ContainsKey(schema.GUID))
					throw new Autodesk.Revit.Exceptions.InvalidOperationException("A schema with this GUID already exists.");
				s_schemas[schema.GUID] = schema;
			}
		}

		/// <summary>Erases the schema and the entities of it on the elements of every open document.</summary>
		public static void EraseSchemaAndAllEntities(Schema schema, bool overrideWriteAccessWithUserPermission)
		{
			foreach (Document doc in Autodesk.Revit.ApplicationServices.Application.AllOpenDocuments())
				foreach (Element e in doc.AllElements)
					if (e.entities.ContainsKey(schema.GUID))
						e.DeleteEntity(schema);
			lock (s_schemas)
				s_schemas.Remove(schema.GUID);
		}

		public IList<Field> ListFields() => fields.ToList();

		public Field GetField(string fieldName) => fields.FirstOrDefault(f => f.FieldName == fieldName);
	}

	public class Field
	{
		internal Field(Schema schema, string fieldName, Type keyType, Type valueType)
		{
			Schema = schema;
			FieldName = fieldName;
			KeyType = keyType;
			ValueType = valueType;
		}

		public Schema Schema { get; }

		public string FieldName { get; }

		public Type KeyType { get; }

		public Type ValueType { get; }

		public string Documentation { get; internal set; }

		public UnitType UnitType { get; internal set; } = UnitType.UT_Undefined;
	}

	public class FieldBuilder
	{
		private readonly Field field;

		internal FieldBuilder(Field field) { this.field = field; }

		public FieldBuilder SetDocumentation(string documentation)
		{
			field.Documentation = documentation;
			return this;
		}

		public FieldBuilder SetUnitType(UnitType unitType)
		{
			field.UnitType = unitType;
			return this;
		}
	}

	public class SchemaBuilder
	{
		private readonly Schema schema;

		public SchemaBuilder(Guid guid) { schema = new Schema(guid); }

		public SchemaBuilder SetReadAccessLevel(AccessLevel level) { schema.ReadAccessLevel = level; return this; }

		public SchemaBuilder SetWriteAccessLevel(AccessLevel level) { schema.WriteAccessLevel = level; return this; }

		public SchemaBuilder SetVendorId(string vendorId) { schema.VendorId = vendorId; return this; }

		public SchemaBuilder SetSchemaName(string schemaName) { schema.SchemaName = schemaName; return this; }

		public FieldBuilder AddSimpleField(string fieldName, Type fieldType) => Add(new Field(schema, fieldName, null, fieldType));

		public FieldBuilder AddArrayField(string fieldName, Type fieldType) => Add(new Field(schema, fieldName, null, fieldType));

		public FieldBuilder AddMapField(string fieldName, Type keyType, Type valueType) => Add(new Field(schema, fieldName, keyType, valueType));

		private FieldBuilder Add(Field field)
		{
			if (schema.GetField(field.FieldName) != null)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The schema already has a field " + field.FieldName);
			schema.fields.Add(field);
			return new FieldBuilder(field);
		}

		public Schema Finish()
		{
			Schema.Register(schema);
			return schema;
		}
	}

	public class Entity
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		/// <summary>An invalid entity, as Revit gives for an element without one.</summary>
		public Entity() { }

		public Entity(Schema schema) { Schema = schema; }

		public Entity(Guid schemaGuid) : this(Schema.Lookup(schemaGuid)) { }

		public Schema Schema { get; }

		public Guid SchemaGUID => Schema?.GUID ?? Guid.Empty;

		public bool IsValid() => Schema != null;

		public FieldType Get<FieldType>(Field field) => Get<FieldType>(field.FieldName);

		public FieldType Get<FieldType>(Field field, DisplayUnitType unitType) => Get<FieldType>(field.FieldName);

		public FieldType Get<FieldType>(string fieldName, DisplayUnitType unitType) => Get<FieldType>(fieldName);

		public FieldType Get<FieldType>(string fieldName)
		{
			Field field = FieldOf(fieldName);
			object v;
			if (values.TryGetValue(field.FieldName, out v))
				return (FieldType)CopyValue(v);
			if (field.KeyType != null)
				return (FieldType)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ValueType));
			return default(FieldType);
		}

		public void Set<FieldType>(Field field, FieldType value) => Set(field.FieldName, value);

		public void Set<FieldType>(Field field, FieldType value, DisplayUnitType unitType) => Set(field.FieldName, value);

		public void Set<FieldType>(string fieldName, FieldType value, DisplayUnitType unitType) => Set(fieldName, value);

		public void Set<FieldType>(string fieldName, FieldType value)
		{
			Field field = FieldOf(fieldName);
			if (field.ValueType == typeof(double) && field.UnitType == UnitType.UT_Undefined)
				throw new Autodesk.Revit.Exceptions.ArgumentException("A double field needs a unit type.");
			values[field.FieldName] = CopyValue(value);
		}

		private Field FieldOf(string fieldName)
		{
			Field field = Schema?.GetField(fieldName);
			if (field == null)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The schema has no field " + fieldName);
			return field;
		}

		internal Entity Copy()
		{
			Entity copy = new Entity(Schema);
			foreach (var kv in values)
				copy.values[kv.Key] = CopyValue(kv.Value);
			return copy;
		}

		/// <summary>Maps and arrays are copied, so that a change is seen only after SetEntity.</summary>
		private static object CopyValue(object value)
		{
			if (value is IDictionary && value.GetType().IsGenericType)
				return Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(value.GetType().GetGenericArguments()), value);
			if (value is IList && value.GetType().IsGenericType)
				return Activator.CreateInstance(typeof(List<>).MakeGenericType(value.GetType().GetGenericArguments()), value);
			return value;
		}
	}

	/// <summary>An element that only carries entities.</summary>
	public class DataStorage : Element
	{
		public static DataStorage Create(Document document) => document.AddElement(new DataStorage());
	}

	public class ExtensibleStorageFilter : ElementFilter
	{
		private readonly Guid schemaGuid;

		public ExtensibleStorageFilter(Guid schemaGuid) { this.schemaGuid = schemaGuid; }

		public override bool PassesFilter(Element element) => element.entities.ContainsKey(schemaGuid);
	}
}
