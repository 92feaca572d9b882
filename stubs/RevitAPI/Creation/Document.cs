// Stand-in for Revit (the host): what a document creates (Document.Create, Document.FamilyCreate).
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
	public partial class ItemFactoryBase
	{
		internal readonly Autodesk.Revit.DB.Document document;

		internal ItemFactoryBase(Autodesk.Revit.DB.Document document) { this.document = document; }

		public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType) => NewFamilyInstance(location, symbol, (Element)null, structuralType);

		/// <summary>
		/// The structuralType argument is not read in this stub, while Revit uses it to make the
		/// instance a structural element, such as a beam, column or brace, or a plain one.
		/// </summary>
		public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, StructuralType structuralType)
		{
			if (!symbol.IsActive)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The symbol is not active.");
			if (symbol.Document != document)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The symbol is not in this document.");
			var instance = new FamilyInstance { Symbol = symbol, Host = host, Category = symbol.Category, Name = symbol.Name };
			instance.typeId = symbol.Id;
			instance.Transform = Transform.CreateTranslation(location);
			instance.Location = new LocationPoint(location);
			document.AddElement(instance);
			Autodesk.Revit.DB.Document familyDoc = document.EditFamilyDefinition(symbol.Family);
			instance.TakeFamilyParameters(familyDoc.FamilyManager, familyDoc);
			familyDoc.Close(false);
			return instance;
		}
	}

	public partial class Document : ItemFactoryBase
	{
		internal Document(Autodesk.Revit.DB.Document document) : base(document) { }
	}

	public partial class FamilyItemFactory : ItemFactoryBase
	{
		internal FamilyItemFactory(Autodesk.Revit.DB.Document document) : base(document) { }
	}
}

namespace Autodesk.Revit.DB
{
	public partial class Document
	{
		public Autodesk.Revit.Creation.Document Create => IsFamilyDocument ? null : new Autodesk.Revit.Creation.Document(this);

		public Autodesk.Revit.Creation.FamilyItemFactory FamilyCreate => IsFamilyDocument ? new Autodesk.Revit.Creation.FamilyItemFactory(this) : null;

		/// <summary>The loaded family's document (also inside a transaction, unlike EditFamily).</summary>
		internal Document EditFamilyDefinition(Family family) => FamilyFile.Read(Application, family.definition, family.Name);
	}
}
