// Stand-in for Revit (the host): the connector elements of a family document, made on a planar face
// of the family's geometry, with their size and flow parameters, kept in the family file; and what a
// family instance takes from its family: a connector for each connector element, and the imported
// drawings as its geometry.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB.Plumbing
{
	public enum PipeSystemType { UndefinedSystemType, SupplyHydronic, ReturnHydronic, Sanitary, DomesticHotWater, DomesticColdWater, OtherPipe }
}

namespace Autodesk.Revit.DB.Mechanical
{
	public enum DuctSystemType { UndefinedSystemType, SupplyAir, ReturnAir, ExhaustAir, OtherAir }
}

namespace Autodesk.Revit.DB
{
	/// <summary>The stand-in keeps no system classification of a connector element.</summary>
	public partial class ConnectorElement : IFamilyFileElement, IFramed
	{
		private ConnectorElement(Transform coordinateSystem, Domain domain, ConnectorProfileType shape) : this(coordinateSystem)
		{
			Domain = domain;
			Shape = shape;
			Location = new LocationPoint(coordinateSystem.Origin);
			if (shape == ConnectorProfileType.Round)
				Add("Diameter", ParameterType.Length, BuiltInParameter.CONNECTOR_DIAMETER);
			else if (shape != ConnectorProfileType.Invalid)
			{
				Add("Height", ParameterType.Length, BuiltInParameter.RBS_CONNECTOR_HEIGHT);
				Add("Width", ParameterType.Length, BuiltInParameter.RBS_CONNECTOR_WIDTH);
			}
			if (domain == Domain.DomainHvac)
			{
				Add("Flow Direction", ParameterType.Integer, BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM).value = (int)FlowDirectionType.Bidirectional;
				Add("Air Terminal Calculation", ParameterType.Integer, BuiltInParameter.RBS_AD_CALCULATION_PARAM).value = 0;
			}
			else if (domain == Domain.DomainPiping)
				Add("Flow Direction", ParameterType.Integer, BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM).value = (int)FlowDirectionType.Bidirectional;
		}

		public Domain Domain { get; }

		public ConnectorProfileType Shape { get; } = ConnectorProfileType.Invalid;

		internal ConnectorElement LinkedConnector { get; private set; }

		Transform IFramed.Frame { get { return CoordinateSystem; } set { CoordinateSystem = value; } }

		private Parameter Add(string name, ParameterType type, BuiltInParameter id) => AddParameter(new InternalDefinition(name, type, id), FamilyManager.StorageTypeOf(type));

		public static ConnectorElement CreatePipeConnector(Document familyDocument, PipeSystemType pipeSystemType, Reference planarFace) =>
			Create(familyDocument, planarFace, Domain.DomainPiping, ConnectorProfileType.Round);

		public static ConnectorElement CreateDuctConnector(Document familyDocument, DuctSystemType ductSystemType, ConnectorProfileType profileShape, Reference planarFace) =>
			Create(familyDocument, planarFace, Domain.DomainHvac, profileShape);

		public static ConnectorElement CreateElectricalConnector(Document familyDocument, ElectricalSystemType electricalSystemType, Reference planarFace) =>
			Create(familyDocument, planarFace, Domain.DomainElectrical, ConnectorProfileType.Invalid);

		/// <summary>A connector at the face's origin, along the face's axes, pointing out of the face.</summary>
		private static ConnectorElement Create(Document familyDocument, Reference planarFace, Domain domain, ConnectorProfileType shape)
		{
			PlanarFace face = (planarFace as FaceReference)?.Face;
			if (!familyDocument.IsFamilyDocument || face == null)
				throw new Autodesk.Revit.Exceptions.ArgumentException("A connector element is made on a planar face in a family document.");
			var frame = new Transform(Transform.Identity) { Origin = face.Origin, BasisX = face.XVector, BasisY = face.YVector, BasisZ = face.FaceNormal };
			return familyDocument.AddElement(new ConnectorElement(frame, domain, shape));
		}

		/// <summary>Links the two connectors, so that the flow passes through the family between them.</summary>
		public void SetLinkedConnectorElement(ConnectorElement otherConnector)
		{
			ConnectorElement old = LinkedConnector;
			Document?.Changed(this, () => LinkedConnector = old);
			LinkedConnector = otherConnector;
		}

		/// <summary>Domain, shape, frame, and the parameters with a value (the link is not kept).</summary>
		string[] IFamilyFileElement.FamilyFileFields() => new[] { Domain.ToString(), Shape.ToString() }.Concat(FrameText.Write(CoordinateSystem))
			.Concat(parameters.Where(p => p.HasValue).Select(p => ((InternalDefinition)p.Definition).BuiltInParameter + "=" + FamilyFile.ValueText(p.value))).ToArray();

		internal static ConnectorElement FromFamilyFile(Document familyDoc, string[] fields)
		{
			var connector = new ConnectorElement(FrameText.Read(fields, 2), (Domain)Enum.Parse(typeof(Domain), fields[0]), (ConnectorProfileType)Enum.Parse(typeof(ConnectorProfileType), fields[1]));
			foreach (string[] value in fields.Skip(6).Select(f => f.Split(new[] { '=' }, 2)))
			{
				Parameter p = connector.get_Parameter((BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), value[0]));
				p.value = FamilyFile.ParseValue(p.StorageType, value[1]);
			}
			return connector;
		}
	}

	public partial class FamilyInstance
	{
		private List<GeometryObject> symbolGeometry = new List<GeometryObject>();

		/// <summary>A connector for each connector element of the family, with its flow direction; the family's drawings as geometry.</summary>
		partial void TakeFamilyContent(Document familyDoc)
		{
			MEPModel.ConnectorManager.connectors.Clear();
			foreach (ConnectorElement element in familyDoc.AllElements.OfType<ConnectorElement>())
			{
				Parameter flow = element.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM) ?? element.get_Parameter(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM);
				new Connector(this, element.CoordinateSystem, element.Domain, ConnectorType.End, element.Shape) { AssignedFlowDirection = (FlowDirectionType)(flow?.AsInteger() ?? 0) };
			}
			symbolGeometry = familyDoc.AllElements.OfType<ImportInstance>().SelectMany(i => i.Geometry()).ToList();
		}

		internal override IList<GeometryObject> Geometry()
		{
			if (symbolGeometry.Count == 0)
				return null;
			Transform t = GetTotalTransform();
			return symbolGeometry.OfType<Solid>().Select(s => (GeometryObject)new Solid(s.Faces.Select(f => new Face(f.corners.Select(t.OfPoint).ToArray())))).ToList();
		}
	}
}
