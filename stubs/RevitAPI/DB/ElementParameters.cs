// Stand-in for Revit (the host): more of an element's parameters, and the annotation elements
// (tags, texts) whose words name parameters.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public partial class Element
	{
		/// <summary>A shared definition finds the parameter by its GUID; a null definition throws, as in Revit.</summary>
		public Parameter get_Parameter(Definition definition)
		{
			if (definition == null)
				throw new Autodesk.Revit.Exceptions.ArgumentNullException("definition");
			if (definition is ExternalDefinition)
				return get_Parameter(((ExternalDefinition)definition).GUID);
			return parameters.FirstOrDefault(p => p.Definition == definition);
		}

		public IList<Parameter> GetOrderedParameters() => parameters.ToList();

		/// <summary>The model group the element belongs to; the stand-in has no model groups.</summary>
		public ElementId GroupId => ElementId.InvalidElementId;
	}

	/// <summary>A tag on an element; its type is a symbol of a tag family.</summary>
	public class IndependentTag : Element
	{
		public IndependentTag(FamilySymbol tagType, ElementId taggedElementId)
		{
			typeId = tagType.Id;
			TaggedLocalElementId = taggedElementId;
		}

		public ElementId TaggedLocalElementId { get; }
	}

	/// <summary>A text (or label) of a family; its text is a parameter of it.</summary>
	public class TextElement : Element, IFamilyFileElement
	{
		public TextElement(string text)
		{
			AddParameter(new InternalDefinition("Text", ParameterType.Text), StorageType.String, text);
		}

		string[] IFamilyFileElement.FamilyFileFields() => new[] { LookupParameter("Text").AsString() };

		internal static TextElement FromFamilyFile(Document familyDoc, string[] fields) => new TextElement(fields[0]);
	}
}
