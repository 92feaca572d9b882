// Stand-in for Revit (the host): external services with the servers add-ins register, and
// DirectContext3D, through which a server draws its own geometry into Revit's views. The stand-in
// shows no view: it keeps the registered and the active servers, and runs no render pass.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExternalService;

namespace Autodesk.Revit.DB.ExternalService
{
	public interface IExternalServer
	{
		Guid GetServerId();

		ExternalServiceId GetServiceId();

		string GetName();

		string GetVendorId();

		string GetDescription();
	}

	public class ExternalServiceId
	{
		internal ExternalServiceId() { }
	}

	public static class ExternalServices
	{
		public static class BuiltInExternalServices
		{
			public static ExternalServiceId DirectContext3DService { get; } = new ExternalServiceId();
		}
	}

	/// <summary>The services of the Revit session.</summary>
	public static class ExternalServiceRegistry
	{
		private static readonly Dictionary<ExternalServiceId, ExternalService> s_services = new Dictionary<ExternalServiceId, ExternalService>
		{
			{ ExternalServices.BuiltInExternalServices.DirectContext3DService, new MultiServerService() }
		};

		public static ExternalService GetService(ExternalServiceId serviceId) => s_services[serviceId];
	}

	public class ExternalService
	{
		private readonly List<IExternalServer> servers = new List<IExternalServer>();
		internal readonly List<Guid> active = new List<Guid>();

		/// <summary>
		/// A server that is already registered is added again in this stub; Revit rejects a second
		/// registration of the same server.
		/// </summary>
		public void AddServer(IExternalServer server) => servers.Add(server);

		public void RemoveServer(Guid serverId)
		{
			servers.RemoveAll(s => s.GetServerId() == serverId);
			active.Remove(serverId);
		}

		public IList<Guid> GetRegisteredServerIds() => servers.Select(s => s.GetServerId()).ToList();

		public IExternalServer GetServer(Guid serverId) => servers.FirstOrDefault(s => s.GetServerId() == serverId);
	}

	/// <summary>A service that runs all of its active servers.</summary>
	public class MultiServerService : ExternalService
	{
		public IList<Guid> GetActiveServerIds() => active.ToList();

		/// <summary>
		/// This stub does not check that the ids belong to registered servers, which Revit does.
		/// </summary>
		public void SetActiveServers(IList<Guid> serverIds)
		{
			active.Clear();
			active.AddRange(serverIds);
		}
	}
}

namespace Autodesk.Revit.DB
{
	public enum DisplayStyle { Undefined = -1, Wireframe, HLR, Shading, ShadingWithEdges }

	public class Rectangle
	{
		public int Left { get; }

		public int Right { get; }
	}

	public partial class View
	{
		/// <summary>Towards the viewer; the stand-in's views look down.</summary>
		public XYZ ViewDirection => XYZ.BasisZ;
	}
}

namespace Autodesk.Revit.DB.DirectContext3D
{
	public interface IDirectContext3DServer : IExternalServer
	{
		string GetApplicationId();

		string GetSourceId();

		bool UsesHandles();

		bool CanExecute(View view);

		Outline GetBoundingBox(View view);

		bool UseInTransparentPass(View view);

		void RenderScene(View view, DisplayStyle displayStyle);
	}

	public enum VertexFormatBits { Position, PositionNormal, PositionColored, PositionNormalColored }

	public enum PrimitiveType { TriangleList, LineList, PointList }

	public class VertexFormat
	{
		public VertexFormat(VertexFormatBits vertexFormatBits) { }

		public bool IsValid() => true;
	}

	public class EffectInstance
	{
		public EffectInstance(VertexFormatBits vertexFormatBits) { }

		public bool IsValid() => true;
	}

	public class VertexPositionColored
	{
		internal readonly XYZ position;
		internal readonly ColorWithTransparency color;

		public VertexPositionColored(XYZ position, ColorWithTransparency color)
		{
			this.position = position;
			this.color = color;
		}

		/// <summary>x, y, z and the colour.</summary>
		public static int GetSizeInFloats() => 4;
	}

	public class IndexTriangle
	{
		internal readonly int[] indices;

		public IndexTriangle(int index0, int index1, int index2) { indices = new[] { index0, index1, index2 }; }

		public static int GetSizeInShortInts() => 3;
	}

	public class IndexLine
	{
		public static int GetSizeInShortInts() => 2;
	}

	public class VertexBuffer
	{
		internal readonly List<VertexPositionColored> vertices = new List<VertexPositionColored>();

		/// <summary>
		/// The size is ignored. Map and Unmap do nothing, so the streams below write into the list
		/// whether or not the buffer is mapped, and with no limit on the count.
		/// </summary>
		public VertexBuffer(int sizeInFloats) { }

		public void Map(int sizeInFloats) { }

		public void Unmap() { }

		public bool IsValid() => true;

		public VertexStreamPositionColored GetVertexStreamPositionColored() => new VertexStreamPositionColored(this);
	}

	public class VertexStreamPositionColored
	{
		private readonly VertexBuffer buffer;

		internal VertexStreamPositionColored(VertexBuffer buffer) { this.buffer = buffer; }

		public void AddVertex(VertexPositionColored vertex) => buffer.vertices.Add(vertex);
	}

	public class IndexBuffer
	{
		internal readonly List<IndexTriangle> triangles = new List<IndexTriangle>();

		public IndexBuffer(int sizeInShortInts) { }

		public void Map(int sizeInShortInts) { }

		public void Unmap() { }

		public bool IsValid() => true;

		public IndexStreamTriangle GetIndexStreamTriangle() => new IndexStreamTriangle(this);
	}

	public class IndexStreamTriangle
	{
		private readonly IndexBuffer buffer;

		internal IndexStreamTriangle(IndexBuffer buffer) { this.buffer = buffer; }

		public void AddTriangle(IndexTriangle triangle) => buffer.triangles.Add(triangle);
	}

	public class Camera
	{
		public double HorizontalExtent { get; }
	}

	/// <summary>Revit's drawing during a server's RenderScene; the stand-in runs no render pass.</summary>
	public static class DrawContext
	{
		private static Exception NoRenderPass() => new Autodesk.Revit.Exceptions.InvalidOperationException("No render pass: the stand-in draws no view.");

		/// <summary>
		/// Each of these throws on every call in this stub, even when called from within a server's
		/// RenderScene, because nothing here ever calls RenderScene.
		/// </summary>
		public static void FlushBuffer(VertexBuffer vertexBuffer, int vertexCount, IndexBuffer indexBuffer, int indexCount, VertexFormat vertexFormat,
			EffectInstance effectInstance, PrimitiveType primitiveType, int start, int primitiveCount) => throw NoRenderPass();

		public static Rectangle GetClipRectangle() => throw NoRenderPass();

		public static Camera GetCamera() => throw NoRenderPass();

		public static bool IsTransparentPass() => throw NoRenderPass();
	}
}
