// Stand-in for Revit (the host): the kinds of model elements the add-in meets.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class SpatialElement : Element
	{
		protected SpatialElement(BuiltInCategory category, string name, string number)
		{
			Category = Category.Of(category);
			AddParameter(new InternalDefinition("Name", ParameterType.Text, BuiltInParameter.ROOM_NAME), StorageType.String, name);
			AddParameter(new InternalDefinition("Number", ParameterType.Text, BuiltInParameter.ROOM_NUMBER), StorageType.String, number);
			AddParameter(new InternalDefinition("Comments", ParameterType.Text, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS), StorageType.String, "");
		}

		public string Number => get_Parameter(BuiltInParameter.ROOM_NUMBER).AsString();

		/// <summary>As in Revit, the name of a room is its name and number.</summary>
		public override string Name
		{
			get { return get_Parameter(BuiltInParameter.ROOM_NAME).AsString() + " " + Number; }
			set { get_Parameter(BuiltInParameter.ROOM_NAME).Set(value); }
		}
	}

	public partial class Material : Element
	{
		public Material(string name) { Name = name; Category = Category.Of(BuiltInCategory.OST_Materials); }
	}

	public class HostObject : Element
	{
	}

	public partial class Wall : HostObject
	{
		public Wall(Curve location) { Location = new LocationCurve(location); Category = Category.Of(BuiltInCategory.OST_Walls); }
	}

	public partial class FamilyInstance : Instance
	{
		/// <summary>
		/// Settable here, while Revit's Host is read-only and fixed when the instance is placed.
		/// </summary>
		public Element Host { get; set; }

		internal override bool DependsOn(ElementId id) => base.DependsOn(id) || Host?.Id == id;
	}

	public class RevitLinkType : ElementType
	{
		public RevitLinkType(string name) { Name = name; }
	}

	/// <summary>An instance of a linked document, placed by its transform.</summary>
	public class RevitLinkInstance : Instance
	{
		private readonly Document linkDocument;

		public RevitLinkInstance(Document linkDocument, RevitLinkType type, Transform transform)
		{
			this.linkDocument = linkDocument;
			linkDocument.IsLinked = true;
			typeId = type.Id;
			Transform = transform;
			Category = Category.Of(BuiltInCategory.OST_RvtLinks);
			Name = type.Name;
		}

		public Document GetLinkDocument() => linkDocument;
	}
}

namespace Autodesk.Revit.DB.Architecture
{
	public class Room : SpatialElement
	{
		public Room(string name, string number) : base(BuiltInCategory.OST_Rooms, name, number) { }
	}
}

namespace Autodesk.Revit.DB.Mechanical
{
	public class Space : SpatialElement
	{
		public Space(string name, string number) : base(BuiltInCategory.OST_MEPSpaces, name, number) { }
	}
}
