// Stand-in for Revit (the host): parameters and their definitions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public enum StorageType { None, Integer, Double, String, ElementId }

	public partial class Parameter
	{
		internal object value;

		internal Parameter(Element element, Definition definition, StorageType storageType, bool isReadOnly)
		{
			Element = element;
			Definition = definition;
			StorageType = storageType;
			IsReadOnly = isReadOnly;
		}

		public Element Element { get; }

		public Definition Definition { get; }

		public StorageType StorageType { get; }

		public bool IsReadOnly { get; }

		public bool IsShared => Definition is ExternalDefinition || (Definition as InternalDefinition)?.sharedGuid != null;

		public Guid GUID
		{
			get
			{
				if (Definition is ExternalDefinition)
					return ((ExternalDefinition)Definition).GUID;
				Guid? guid = (Definition as InternalDefinition)?.sharedGuid;
				if (guid == null)
					throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter is not a shared parameter.");
				return guid.Value;
			}
		}

		public ElementId Id => (Definition as InternalDefinition)?.Id ?? ElementId.InvalidElementId;

		public bool HasValue => value != null;

		public bool Set(string value) => Store(StorageType.String, value);

		public bool Set(double value) => Store(StorageType.Double, value);

		public bool Set(int value) => Store(StorageType.Integer, value);

		public bool Set(ElementId value) => Store(StorageType.ElementId, value);

		/// <summary>Parses the text as the user would type it (here: a plain number for numbers).</summary>
		public bool SetValueString(string text)
		{
			// Numbers here must be plain invariant text with no unit symbol, and they are stored
			// unchanged. Revit instead reads the text in the project's display units and converts
			// it to internal units.
			switch (StorageType)
			{
				case StorageType.String: return Set(text);
				case StorageType.Integer:
					int i;
					return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) && Set(i);
				case StorageType.Double:
					double d;
					return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && Set(d);
				default: return false;
			}
		}

		private bool Store(StorageType type, object newValue)
		{
			if (IsReadOnly)
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter is read-only.");
			if (type != StorageType)
				return false;
			object old = value;
			Element.Document?.Changed(Element, () => value = old);
			value = newValue;
			return true;
		}

		public string AsString() => StorageType == StorageType.String ? value as string : null;

		public double AsDouble() => StorageType == StorageType.Double && value != null ? (double)value : 0;

		public int AsInteger() => StorageType == StorageType.Integer && value != null ? (int)value : 0;

		public ElementId AsElementId() => StorageType == StorageType.ElementId ? value as ElementId ?? ElementId.InvalidElementId : null;

		public string AsValueString()
		{
			// Numbers come back as plain invariant text in internal units. Revit instead formats
			// them in the project's display units with their symbol.
			switch (StorageType)
			{
				case StorageType.String: return AsString();
				case StorageType.Integer: return AsInteger().ToString(CultureInfo.InvariantCulture);
				case StorageType.Double: return AsDouble().ToString(CultureInfo.InvariantCulture);
				case StorageType.ElementId: return AsElementId()?.ToString();
				default: return null;
			}
		}
	}

	public class ParameterSet : IEnumerable<Parameter>
	{
		private readonly List<Parameter> parameters;

		internal ParameterSet(IEnumerable<Parameter> parameters) { this.parameters = parameters.ToList(); }

		public int Size => parameters.Count;

		public bool IsEmpty => parameters.Count == 0;

		public IEnumerator<Parameter> GetEnumerator() => parameters.GetEnumerator();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public abstract class Definition
	{
		protected Definition(string name, ParameterType parameterType, BuiltInParameterGroup parameterGroup)
		{
			Name = name;
			ParameterType = parameterType;
			ParameterGroup = parameterGroup;
		}

		public string Name { get; internal set; }

		public ParameterType ParameterType { get; }

		public virtual BuiltInParameterGroup ParameterGroup { get; internal set; }

		/// <summary>
		/// Every non-text parameter type gives UT_Number here. Revit gives the matching unit type,
		/// such as UT_Length for a length parameter.
		/// </summary>
		public UnitType UnitType => ParameterType == ParameterType.Text || ParameterType == ParameterType.MultilineText || ParameterType == ParameterType.URL ? UnitType.UT_Undefined : UnitType.UT_Number;
	}

	/// <summary>The definition of a parameter inside a document: built in, or bound from a shared or family parameter.</summary>
	public class InternalDefinition : Definition
	{
		internal Guid? sharedGuid;

		public InternalDefinition(string name, ParameterType parameterType, BuiltInParameter builtInParameter = BuiltInParameter.INVALID, BuiltInParameterGroup parameterGroup = BuiltInParameterGroup.INVALID)
			: base(name, parameterType, parameterGroup)
		{
			BuiltInParameter = builtInParameter;
			Id = builtInParameter == BuiltInParameter.INVALID ? ElementId.InvalidElementId : new ElementId(builtInParameter);
		}

		public BuiltInParameter BuiltInParameter { get; }

		public ElementId Id { get; internal set; }

		public bool Visible { get; internal set; } = true;
	}

	/// <summary>A definition of the shared parameter file.</summary>
	public class ExternalDefinition : Definition
	{
		public ExternalDefinition(string name, ParameterType parameterType, Guid guid, DefinitionGroup ownerGroup, string description = "", bool visible = true)
			: base(name, parameterType, BuiltInParameterGroup.INVALID)
		{
			GUID = guid;
			OwnerGroup = ownerGroup;
			Description = description;
			Visible = visible;
		}

		public Guid GUID { get; }

		public DefinitionGroup OwnerGroup { get; }

		public string Description { get; }

		public bool Visible { get; }
	}

	public class SharedParameterElement : Element
	{
		private readonly InternalDefinition definition;

		internal SharedParameterElement(InternalDefinition definition, Guid guid)
		{
			this.definition = definition;
			GuidValue = guid;
			Name = definition.Name;
		}

		public Guid GuidValue { get; }

		public InternalDefinition GetDefinition() => definition;

		public static SharedParameterElement Lookup(Document document, Guid guid) =>
			document.AllElements.OfType<SharedParameterElement>().FirstOrDefault(e => e.GuidValue == guid);
	}
}
