// Stand-in for Revit (the host): MEP connectors and their managers, the MEP model of a family
// instance, pipes and ducts (MEP curves) with their types, and connector elements of families.
// Connectors of a family instance are kept in the instance's own coordinates, so they follow it
// when it moves or turns; the two end connectors of a pipe or duct sit at the ends of its curve.
// A rectangular duct holds its width and height, taken from the connector it starts at.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
	public enum ConnectorType { Invalid = 0, End = 1, Curve = 2, Physical = 3, Logical = 4, Reference = 8 }

	public enum Domain { DomainUndefined, DomainHvac, DomainElectrical, DomainPiping, DomainCableTrayConduit }

	public enum ConnectorProfileType { Invalid = -1, Round, Rectangular, Oval }

	public enum FlowDirectionType { Bidirectional, In, Out }

	public class Connector
	{
		private readonly Transform local;
		private readonly int curveEnd = -1;
		private readonly List<Connector> refs = new List<Connector>();

		/// <summary>
		/// A connector of a family instance, in the instance's coordinates (Revit takes them from the
		/// family's connector elements; the stand-in is given them).
		/// </summary>
		public Connector(FamilyInstance owner, Transform coordinateSystem, Domain domain, ConnectorType connectorType = ConnectorType.End, ConnectorProfileType shape = ConnectorProfileType.Round)
			: this(owner.MEPModel.ConnectorManager, domain, connectorType, shape)
		{
			local = coordinateSystem;
		}

		internal Connector(MEPCurve owner, int end, Domain domain, ConnectorProfileType shape) : this(owner.ConnectorManager, domain, ConnectorType.End, shape)
		{
			curveEnd = end;
		}

		private Connector(ConnectorManager manager, Domain domain, ConnectorType connectorType, ConnectorProfileType shape)
		{
			ConnectorManager = manager;
			Id = manager.connectors.Count;
			Domain = domain;
			ConnectorType = connectorType;
			Shape = shape;
			manager.connectors.Add(this);
		}

		public int Id { get; }

		public ConnectorManager ConnectorManager { get; }

		public Element Owner => ConnectorManager.Owner;

		public Domain Domain { get; }

		public ConnectorType ConnectorType { get; }

		public ConnectorProfileType Shape { get; }

		public FlowDirectionType AssignedFlowDirection { get; set; }

		/// <summary>The size of a rectangular connector of a family instance (feet; the stand-in is given it).</summary>
		public double Width { get; set; }

		public double Height { get; set; }

		public Transform CoordinateSystem
		{
			get
			{
				if (curveEnd < 0)
					return ((Instance)Owner).GetTotalTransform() * local;
				var curve = (Line)((LocationCurve)Owner.Location).Curve;
				XYZ z = curveEnd == 0 ? -curve.Direction : curve.Direction;
				XYZ x = Math.Abs(z.Z) > 1 - 1e-9 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(z).Normalize();
				return new Transform(Transform.Identity) { Origin = curve.GetEndPoint(curveEnd), BasisX = x, BasisY = z.CrossProduct(x), BasisZ = z };
			}
		}

		public XYZ Origin => CoordinateSystem.Origin;

		/// <summary>The connectors this one is connected to (those of deleted elements drop out).</summary>
		public ConnectorSet AllRefs => new ConnectorSet(refs.Where(c => c.Owner.IsValidObject));

		public bool IsConnected => AllRefs.Size > 0;

		public void ConnectTo(Connector connector)
		{
			if (connector.Owner == Owner || connector.Domain != Domain || refs.Contains(connector))
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The connectors cannot be connected.");
			Owner.Document?.Changed(Owner, () => { refs.Remove(connector); connector.refs.Remove(this); });
			refs.Add(connector);
			connector.refs.Add(this);
		}

		public void DisconnectFrom(Connector connector)
		{
			if (!refs.Contains(connector))
				throw new Autodesk.Revit.Exceptions.InvalidOperationException("The connectors are not connected.");
			Owner.Document?.Changed(Owner, () => { refs.Add(connector); connector.refs.Add(this); });
			refs.Remove(connector);
			connector.refs.Remove(this);
		}
	}

	public class ConnectorSet : IEnumerable<Connector>
	{
		private readonly List<Connector> connectors;

		public ConnectorSet() : this(Enumerable.Empty<Connector>()) { }

		internal ConnectorSet(IEnumerable<Connector> connectors) { this.connectors = connectors.ToList(); }

		public int Size => connectors.Count;

		public bool Insert(Connector item)
		{
			if (connectors.Contains(item))
				return false;
			connectors.Add(item);
			return true;
		}

		public IEnumerator<Connector> GetEnumerator() => connectors.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class ConnectorManager
	{
		internal readonly List<Connector> connectors = new List<Connector>();

		internal ConnectorManager(Element owner) { Owner = owner; }

		public Element Owner { get; }

		public ConnectorSet Connectors => new ConnectorSet(connectors);

		public ConnectorSet UnusedConnectors => new ConnectorSet(connectors.Where(c => !c.IsConnected));
	}

	public class MEPModel
	{
		internal MEPModel(Element owner) { ConnectorManager = new ConnectorManager(owner); }

		public ConnectorManager ConnectorManager { get; }
	}

	public partial class FamilyInstance
	{
		private MEPModel mepModel;

		public MEPModel MEPModel => mepModel ?? (mepModel = new MEPModel(this));

		public StructuralType StructuralType { get; internal set; }
	}

	public partial class Element
	{
		public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;
	}

	/// <summary>A connector of a family document (its coordinate system in family coordinates).</summary>
	public partial class ConnectorElement : Element
	{
		public ConnectorElement(Transform coordinateSystem) { CoordinateSystem = coordinateSystem; }

		public Transform CoordinateSystem { get; internal set; }
	}

	public class MEPCurveType : ElementType
	{
	}

	/// <summary>A pipe or duct along a line, with an end connector at each end (ids 0 and 1).</summary>
	public class MEPCurve : HostObject
	{
		internal MEPCurve(Line line, ElementId typeId, ElementId levelId, Domain domain, ConnectorProfileType shape, BuiltInCategory category)
		{
			Location = new LocationCurve(line);
			this.typeId = typeId;
			LevelId = levelId;
			Category = Category.Of(category);
			ConnectorManager = new ConnectorManager(this);
			new Connector(this, 0, domain, shape);
			new Connector(this, 1, domain, shape);
		}

		public ConnectorManager ConnectorManager { get; }

		/// <summary>Adds the curve to the document and connects its start (and its end) to the given connectors.</summary>
		internal static T Create<T>(Document document, T curve, Connector startConnector, Connector endConnector) where T : MEPCurve
		{
			document.AddElement(curve);
			curve.ConnectorManager.connectors[0].ConnectTo(startConnector);
			endConnector?.ConnectTo(curve.ConnectorManager.connectors[1]);
			return curve;
		}
	}
}

namespace Autodesk.Revit.DB.Plumbing
{
	public class PipeType : MEPCurveType
	{
		public PipeType(string name) { Name = name; }
	}

	public class Pipe : MEPCurve
	{
		public Pipe(Line line, ElementId pipeTypeId, ElementId levelId)
			: base(line, pipeTypeId, levelId, Domain.DomainPiping, ConnectorProfileType.Round, BuiltInCategory.OST_PipeCurves) { }

		public PipeType PipeType => Document?.GetElement(typeId) as PipeType;

		public static Pipe Create(Document document, ElementId pipeTypeId, ElementId levelId, Connector startConnector, Connector endConnector)
			=> Create(document, new Pipe(Line.CreateBound(startConnector.Origin, endConnector.Origin), pipeTypeId, levelId), startConnector, endConnector);

		public static Pipe Create(Document document, ElementId pipeTypeId, ElementId levelId, Connector startConnector, XYZ endPoint)
			=> Create(document, new Pipe(Line.CreateBound(startConnector.Origin, endPoint), pipeTypeId, levelId), startConnector, null);
	}
}

namespace Autodesk.Revit.DB.Mechanical
{
	public class DuctType : MEPCurveType
	{
		public DuctType(string name) { Name = name; }
	}

	public class Duct : MEPCurve
	{
		public Duct(Line line, ElementId ductTypeId, ElementId levelId, ConnectorProfileType shape = ConnectorProfileType.Round, double width = 0, double height = 0)
			: base(line, ductTypeId, levelId, Domain.DomainHvac, shape, BuiltInCategory.OST_DuctCurves)
		{
			if (shape != ConnectorProfileType.Rectangular)
				return;
			AddParameter(new InternalDefinition("Width", ParameterType.Length, BuiltInParameter.RBS_CURVE_WIDTH_PARAM), StorageType.Double, width);
			AddParameter(new InternalDefinition("Height", ParameterType.Length, BuiltInParameter.RBS_CURVE_HEIGHT_PARAM), StorageType.Double, height);
		}

		public DuctType DuctType => Document?.GetElement(typeId) as DuctType;

		/// <summary>A duct between two connectors; its profile and size are those of the start connector.</summary>
		public static Duct Create(Document document, ElementId ductTypeId, ElementId levelId, Connector startConnector, Connector endConnector)
			=> Create(document, new Duct(Line.CreateBound(startConnector.Origin, endConnector.Origin), ductTypeId, levelId, startConnector.Shape, startConnector.Width, startConnector.Height), startConnector, endConnector);

		public static Duct Create(Document document, ElementId ductTypeId, ElementId levelId, Connector startConnector, XYZ endPoint)
			=> Create(document, new Duct(Line.CreateBound(startConnector.Origin, endPoint), ductTypeId, levelId, startConnector.Shape, startConnector.Width, startConnector.Height), startConnector, null);
	}
}
